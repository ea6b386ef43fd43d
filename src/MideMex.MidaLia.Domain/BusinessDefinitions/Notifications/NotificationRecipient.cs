/*
 * Records one user's receipt of one notification and whether and when that user read it, so a
 * notification has one row per recipient.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

/// <summary>
/// 通知接收人
/// </summary>
public class NotificationRecipient : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>通知Id</summary>
    public Guid NotificationId { get; set; }

    /// <summary>接收人Id</summary>
    public Guid UserId { get; set; }

    /// <summary>是否已读</summary>
    public bool IsRead { get; set; }

    /// <summary>阅读时间</summary>
    public DateTime? ReadTime { get; set; }
}
