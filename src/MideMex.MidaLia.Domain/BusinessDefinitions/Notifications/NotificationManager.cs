/*
 * Sends in-app notifications and marks them as read. Sending stores the notification flagged as
 * sent, then turns its Receivers string into recipient records. Reading finds the single record
 * for one notification and one user and sets its read flag and time.
 */
namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

/// <summary>
/// 通知发送与阅读
/// </summary>
public class NotificationManager : DomainService
{
    private readonly IRepository<Notification, Guid> _notificationRepository;
    private readonly IRepository<NotificationRecipient, Guid> _recipientRepository;

    public NotificationManager(IRepository<Notification, Guid> notificationRepository, IRepository<NotificationRecipient, Guid> recipientRepository)
    {
        _notificationRepository = notificationRepository;
        _recipientRepository = recipientRepository;
    }

    /// <summary>
    /// 发送站内通知：每个接收人一条接收记录
    /// </summary>
    public async Task SendNotification(Notification notification)
    {
        notification.IsSend = true;
        await _notificationRepository.InsertAsync(notification);
        // Empty entries are skipped and duplicates removed, so "a,,a" gives one record. An entry
        // that is not a Guid makes Guid.Parse throw.
        var receivers = (notification.Receivers ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).Distinct();
        await _recipientRepository.InsertManyAsync(receivers.Select(userId => new NotificationRecipient
        {
            NotificationId = notification.Id,
            UserId = userId
        }));
    }

    /// <summary>
    /// 标记用户的通知已读
    /// </summary>
    public async Task ReadNotification(Guid notificationId, Guid userId)
    {
        // GetAsync throws if no recipient record matches the notification and user.
        var recipient = await _recipientRepository.GetAsync(a => a.NotificationId == notificationId && a.UserId == userId);
        recipient.IsRead = true;
        // The read time uses the server's local clock.
        recipient.ReadTime = DateTime.Now;
    }
}
