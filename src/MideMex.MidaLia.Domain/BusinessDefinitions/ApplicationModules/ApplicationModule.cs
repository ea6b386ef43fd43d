/*
 * Top-level grouping for a tenant. Dictionaries, engines, flows, menus and authorization
 * definitions point to it through AppModuleId.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

/// <summary>
/// 应用模块
/// </summary>
public class ApplicationModule : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>排序号</summary>
    public int SortNo { get; set; }
}
