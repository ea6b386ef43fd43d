/*
 * Registers AutoMapper maps between calendar and schedule types and their DTOs: calendars and
 * weeks map both ways, while schedules map out to ScheduleDto and come in only from create/update
 * input.
 */
using AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class CalendarProfile : Profile
{
    public CalendarProfile()
    {
        CreateMap<Calendar, CalendarDto>().ReverseMap();
        CreateMap<CalendarWeek, CalendarWeekDto>().ReverseMap();
        CreateMap<Schedule, ScheduleDto>();
        // BatchId is not taken from the input, so the destination schedule keeps whatever batch id
        // it already has.
        CreateMap<CreateUpdateScheduleDto, Schedule>()
            .ForMember(dest => dest.BatchId, opt => opt.Ignore());
    }
}
