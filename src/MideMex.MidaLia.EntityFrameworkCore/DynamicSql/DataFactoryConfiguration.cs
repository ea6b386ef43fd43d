/*
 * Stores DataFactory.DataFactoryQuery in a single column as JSON. System.Text.Json with default
 * options serializes it on write and deserializes it back into a DynamicQuery on read.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using MideMex.MidaLia.BusinessDefinitions.DataFactories;
using MideMex.MidaLia.BusinessOperations.DynamicDates;

namespace MideMex.MidaLia.EntityFrameworkCore.DynamicSql;

/// <summary>A data factory's resolved query is kept as JSON.</summary>
public class DataFactoryConfiguration : IEntityTypeConfiguration<DataFactory>
{
    public void Configure(EntityTypeBuilder<DataFactory> builder)
    {
        builder.Property(a => a.DataFactoryQuery).HasConversion(
            a => JsonSerializer.Serialize(a, (JsonSerializerOptions)null),
            a => JsonSerializer.Deserialize<DynamicQuery>(a, (JsonSerializerOptions)null));
    }
}
