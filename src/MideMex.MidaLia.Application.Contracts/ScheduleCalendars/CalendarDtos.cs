/*
 * A month as calendar weeks of days, each day with a date and a work-day flag; the service builds
 * these weeks for a given year and month.
 */
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class CalendarDto
{
    public DateOnly Date { get; set; }
    public bool IsWorkDay { get; set; }
}

public class CalendarWeekDto
{
    public List<CalendarDto> Days { get; set; }
}

public interface ICalendarAppService : IApplicationService
{
    Task<List<CalendarWeekDto>> GetCalendarWeeksForMonthAsync(int year, int month);
}
