/*
 * Contracts for sending notifications and reading them back. A send request names a template, the
 * receiving user ids, a message, a type and a URL. A stored notification keeps its receivers as
 * one string and records whether it was sent. Per-user read state lives in
 * NotificationRecipientDto, which NotificationReadAsync and GetNotificationRecipientsAsync reach
 * by notification id.
 */
using MideMex.MidaLia.SystemDictionaries.Notifications;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

public class SendNotificationDto
{
    public Guid TemplateId { get; set; }

    /// <summary>接收人Id</summary>
    public List<Guid> Receivers { get; set; }

    public string Message { get; set; }
    public NotificationType NotificationType { get; set; }
    public string Url { get; set; }
}

public class OutNotificationDto : EntityDto<Guid>
{
    public string Subject { get; set; }
    public string SubTitle { get; set; }
    public string Details { get; set; }
    public Guid? SenderId { get; set; }
    /// <summary>
    /// A single string, unlike the Guid list on the send request.
    /// </summary>
    public string Receivers { get; set; }
    public NotificationType NotificationType { get; set; }
    public string Url { get; set; }
    public bool IsSend { get; set; }
    public Guid TemplateId { get; set; }
    public DateTime CreationTime { get; set; }
}

public class GetListNotificationDto : PagedAndSortedResultRequestDto
{
    /// <summary>管理员查看全部</summary>
    public bool? GetAll { get; set; }
    public bool? IsRead { get; set; }
    public string Message { get; set; }
    public NotificationType? NotificationType { get; set; }
    public Guid? NotificationTemplateId { get; set; }
}

public class NotificationRecipientDto : EntityDto<Guid>
{
    public Guid NotificationId { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; }
    public bool IsRead { get; set; }
    /// <summary>
    /// Nullable time, kept next to the IsRead flag.
    /// </summary>
    public DateTime? ReadTime { get; set; }
}

public interface INotificationAppService : IApplicationService
{
    Task SendNotificationAsync(SendNotificationDto input);
    Task NotificationReadAsync(Guid notificationId);
    Task<List<NotificationRecipientDto>> GetNotificationRecipientsAsync(Guid notificationId);
    Task<PagedResultDto<OutNotificationDto>> GetListAsync(GetListNotificationDto input);
}
