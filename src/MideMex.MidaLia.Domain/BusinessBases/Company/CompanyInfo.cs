/*
 * Holds a tenant's company record, whose legal name is its only business field besides the tenant
 * id.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessBase.Company;

/// <summary>
/// 公司信息（每个租户一条）
/// </summary>
public class CompanyInfo : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>公司名称</summary>
    public string LegalName { get; set; }
}
