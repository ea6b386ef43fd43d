/*
 * Defines a control design: a titled, tenant-owned aggregate that owns a list of named string
 * parameters, each pointing back to it through ControlDesignerId.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners;

/// <summary>
/// 控件设计
/// </summary>
public class ControlDesigner : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>控件参数</summary>
    public ICollection<ControlParameter> ControlParameters { get; set; } = new List<ControlParameter>();
}

/// <summary>
/// 控件参数
/// </summary>
public class ControlParameter : Entity<Guid>
{
    /// <summary>
    /// Key of the owning ControlDesigner; each parameter belongs to exactly one design.
    /// </summary>
    public Guid ControlDesignerId { get; set; }

    /// <summary>参数名</summary>
    public string Name { get; set; }

    /// <summary>参数值</summary>
    public string Value { get; set; }
}
