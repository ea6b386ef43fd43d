/*
 * Serves calendar weeks for a given year and month by passing the request to the calendar manager
 * and mapping the returned domain weeks to DTOs with the ABP object mapper.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class CalendarAppService : ApplicationService, ICalendarAppService
{
    private readonly ICalendarManager _calendarManager;

    public CalendarAppService(ICalendarManager calendarManager)
    {
        _calendarManager = calendarManager;
    }

    public async Task<List<CalendarWeekDto>> GetCalendarWeeksForMonthAsync(int year, int month)
    {
        var calendarWeeks = await _calendarManager.GetCalendarWeeksForMonthAsync(year, month);
        // Uses the CalendarWeek map registered in CalendarProfile, and AutoMapper converts the
        // list element by element.
        return ObjectMapper.Map<List<CalendarWeek>, List<CalendarWeekDto>>(calendarWeeks);
    }
}
