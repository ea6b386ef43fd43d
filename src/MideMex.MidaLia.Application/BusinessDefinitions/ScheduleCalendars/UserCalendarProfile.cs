/*
 * AutoMapper maps calendars and participants both ways, while create/update input never overwrites
 * the entity's full-audit properties such as creation or deletion data.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars {
    public class UserCalendarProfile : Profile {
        public UserCalendarProfile() {
            CreateMap<UserCalendar, UserCalendarDto>().ReverseMap();
            CreateMap<CreateOrUpdateUserCalendarDto, UserCalendar>().IgnoreFullAuditedObjectProperties();
            CreateMap<CalendarParticipant, CalendarParticipantDto>().ReverseMap();
        }
    }
}
