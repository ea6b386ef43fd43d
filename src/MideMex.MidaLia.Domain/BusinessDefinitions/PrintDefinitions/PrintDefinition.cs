using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions;

/// <summary>
/// 打印定义
/// </summary>
public class PrintDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Null for host records. ABP's multi-tenant filter scopes queries by this value.
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>页面Id</summary>
    public Guid PageId { get; set; }
}
