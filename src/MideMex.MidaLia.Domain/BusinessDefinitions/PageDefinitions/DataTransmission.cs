/*
 * Defines data transmission for a page. View maps copy source-view fields to target-view fields,
 * and consistency checks pair source and target fields whose values must match. Both are nested
 * first per view pair, then per field pair.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions;

/// <summary>
/// 数据传递：页面视图间的数据映射和一致性校验
/// </summary>
public class DataTransmission : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string Title { get; set; }

    public Guid PageDefinitionId { get; set; }

    /// <summary>
    /// One entry per source-to-target view pair; the field pairs sit in each map's DataMaps.
    /// </summary>
    public List<ViewMap> ViewMaps { get; set; } = new();

    public List<ViewConsistencyCheck> ViewConsistencyChecks { get; set; } = new();
}

/// <summary>视图映射：源视图到目标视图</summary>
public class ViewMap : Entity<Guid>
{
    public Guid SourceViewId { get; set; }

    public Guid TargetViewId { get; set; }

    public List<DataMap> DataMaps { get; set; } = new();
}

/// <summary>字段映射</summary>
public class DataMap : Entity<Guid>
{
    /// <summary>
    /// Field of the source view whose value maps into TargetFieldId.
    /// </summary>
    public Guid SourceFieldId { get; set; }

    public Guid TargetFieldId { get; set; }
}

/// <summary>视图一致性校验</summary>
public class ViewConsistencyCheck : Entity<Guid>
{
    public Guid SourceViewId { get; set; }

    public Guid TargetViewId { get; set; }

    public List<DataConsistencyCheck> DataConsistencyChecks { get; set; } = new();
}

/// <summary>字段一致性校验：源字段与目标字段的值须一致</summary>
public class DataConsistencyCheck : Entity<Guid>
{
    public Guid SourceFieldId { get; set; }

    public Guid TargetFieldId { get; set; }
}
