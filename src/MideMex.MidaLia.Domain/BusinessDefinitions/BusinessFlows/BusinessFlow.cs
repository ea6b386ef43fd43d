/*
 * Records a business flow within an application module, with a title and a free-text description.
 * This entity holds no steps or behaviour.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessFlows;

/// <summary>
/// 业务流程
/// </summary>
public class BusinessFlow : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块Id</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>描述</summary>
    public string Describe { get; set; }
}
