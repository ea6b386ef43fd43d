using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.EntityFrameworkCore.PageDefinitions;

/// <summary>
/// A linkage's parts belong to it: removed from its lists they are deleted; new ones come with their ids set
/// (GuidGenerator) when added to a loaded linkage, so EF Core must insert rather than update them.
/// </summary>
public class DataLinkageConfiguration : IEntityTypeConfiguration<DataLinkage>
{
    public void Configure(EntityTypeBuilder<DataLinkage> builder)
    {
        builder.HasMany(a => a.TriggerConditions).WithOne().IsRequired();
        builder.HasMany(a => a.Assignments).WithOne().IsRequired();
        builder.HasMany(a => a.PageEvents).WithOne().IsRequired();
        builder.HasMany(a => a.PageStateControls).WithOne().IsRequired();
        foreach (var part in new[] { typeof(TriggerCondition), typeof(Assignment), typeof(PageEvent), typeof(PageStateControl) })
            builder.Metadata.Model.FindEntityType(part)!.FindProperty("Id")!.ValueGenerated = ValueGenerated.Never;
    }
}
