/*
 * Maps a DataLinkage's four child collections as one-to-many relations with no navigation back to
 * the linkage.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.EntityFrameworkCore.PageDefinitions;

/// <summary>A linkage's parts belong to it: removed from its lists they are deleted.</summary>
public class DataLinkageConfiguration : IEntityTypeConfiguration<DataLinkage>
{
    public void Configure(EntityTypeBuilder<DataLinkage> builder)
    {
        // IsRequired makes each child's foreign key non-nullable, so a child cannot exist without
        // its linkage.
        builder.HasMany(a => a.TriggerConditions).WithOne().IsRequired();
        builder.HasMany(a => a.Assignments).WithOne().IsRequired();
        builder.HasMany(a => a.PageEvents).WithOne().IsRequired();
        builder.HasMany(a => a.PageStateControls).WithOne().IsRequired();
    }
}
