using MideMex.MidaLia.SystemDictionaries.Notifications;
using Volo.Abp.Application.Dtos;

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
}
