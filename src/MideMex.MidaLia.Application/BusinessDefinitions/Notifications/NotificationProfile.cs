/*
 * Registers AutoMapper maps between notification entities and their DTOs, and ReverseMap makes the
 * send and template maps work in both directions.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications
{
    public class NotificationProfile : Profile
    {
        public NotificationProfile()
        {
            CreateMap<Notification, SendNotificationDto>()
                .ReverseMap();
            CreateMap<NotificationTemplate, NotificationTemplateDto>()
              .ReverseMap();
            CreateMap<NotificationTemplate, CreateOrUpdateNotificationTemplateDto>()
              .ReverseMap();
            // This output map goes one way only.
            CreateMap<Notification, OutNotificationDto>();
        }
    }
}
