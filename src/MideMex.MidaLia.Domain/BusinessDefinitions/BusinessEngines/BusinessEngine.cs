/*
 * Records a business engine that belongs to an application module, with a display title and a
 * separate name. It holds no behaviour of its own.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessEngines;

/// <summary>
/// 业务引擎
/// </summary>
public class BusinessEngine : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块Id</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>名称</summary>
    public string Name { get; set; }
}
