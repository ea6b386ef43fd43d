/*
 * Stores a notification with its subject, text, sender, type, link and template. Recipients are
 * kept as a comma-separated string of user ids, which NotificationManager splits into one
 * recipient record per user when it sends. IsSend is set to true at that point.
 */
using MideMex.MidaLia.SystemDictionaries.Notifications;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

/// <summary>
/// 通知
/// </summary>
public class Notification : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>主题</summary>
    public string Subject { get; set; }

    /// <summary>副标题</summary>
    public string SubTitle { get; set; }

    /// <summary>详情</summary>
    public string Details { get; set; }

    /// <summary>发送人Id</summary>
    public Guid? SenderId { get; set; }

    /// <summary>接收人（逗号分隔）</summary>
    public string Receivers { get; set; }

    /// <summary>通知类型</summary>
    public NotificationType NotificationType { get; set; }

    /// <summary>链接</summary>
    public string Url { get; set; }

    /// <summary>是否已发送</summary>
    public bool IsSend { get; set; }

    /// <summary>模板Id</summary>
    public Guid TemplateId { get; set; }
}
