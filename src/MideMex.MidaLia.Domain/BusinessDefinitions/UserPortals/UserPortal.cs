using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.UserPortals;

/// <summary>
/// 用户门户
/// </summary>
public class UserPortal : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Null for host records. ABP's multi-tenant filter scopes queries by this value.
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>描述</summary>
    public string Describe { get; set; }
}
