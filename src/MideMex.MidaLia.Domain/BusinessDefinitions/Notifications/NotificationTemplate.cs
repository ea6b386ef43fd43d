/*
 * Stores a notification template: formulas for the title, subtitle and content, plus the enabled
 * delivery providers kept as one comma-separated string.
 */
using MideMex.MidaLia.SystemDictionaries.Notifications;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

/// <summary>
/// 消息通知模板
/// </summary>
public class NotificationTemplate : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>名称</summary>
    public string Name { get; set; }

    /// <summary>标题公式</summary>
    public string TitleFormula { get; set; }

    /// <summary>副标题公式</summary>
    public string SubTitleFormula { get; set; }

    /// <summary>内容公式</summary>
    public string ContentFormula { get; set; }

    /// <summary>启用的通知方式（逗号分隔）</summary>
    public string EnabledProviders { get; set; }

    /// <summary>
    /// Joins the enum names of the keys whose value is true, comma-separated, in dictionary order;
    /// two true entries and one false entry give two names.
    /// </summary>
    public void SetEnabledProvider(Dictionary<NotificationProviderType, bool> providers)
        => EnabledProviders = providers.Where(a => a.Value).Select(a => a.Key).JoinAsString(",");
}
