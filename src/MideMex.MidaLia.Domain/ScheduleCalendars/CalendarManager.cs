/*
 * Keeps a table of calendar days that is filled on demand: any request for dates first inserts
 * missing days, marked by the usual rule that Saturday and Sunday are rest days. The month view
 * pads the month to whole Monday-to-Sunday weeks. Applying a holiday arrangement marks its date
 * range as rest days and its make-up days as work days, and reverting puts the same days back
 * under the usual rule. MarkAsync only changes the flags of the loaded entities and makes no
 * update call itself.
 */
namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public interface ICalendarManager
{
    Task<List<CalendarWeek>> GetCalendarWeeksForMonthAsync(int year, int month);

    /// <summary>放假日变为休息日，调休日变为工作日</summary>
    Task ApplyHolidayArrangementAsync(HolidayArrangement arrangement);

    /// <summary>安排涉及的日子恢复为平常（周末休息，其余工作）</summary>
    Task RevertHolidayArrangementAsync(HolidayArrangement arrangement);
}

/// <summary>
/// 日历：按需生成每天的记录，并应用节假日安排
/// </summary>
public class CalendarManager : DomainService, ICalendarManager
{
    private readonly IRepository<Calendar, Guid> _calendarRepository;

    public CalendarManager(IRepository<Calendar, Guid> calendarRepository)
    {
        _calendarRepository = calendarRepository;
    }

    public async Task<List<CalendarWeek>> GetCalendarWeeksForMonthAsync(int year, int month)
    {
        var first = new DateOnly(year, month, 1);
        var last = first.AddMonths(1).AddDays(-1);
        // DayOfWeek counts Sunday as 0, so (d+6)%7 is the number of days since Monday; Wednesday
        // (3) steps back 2.
        var monday = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));
        // Steps forward to Sunday: Sunday (0) stays, Saturday (6) moves 1, Friday (5) moves 2.
        var sunday = last.AddDays((7 - (int)last.DayOfWeek) % 7);
        var days = await GetDaysAsync(Range(monday, sunday));
        // The range is always a whole number of weeks and GetDaysAsync sorts by date, so Chunk(7)
        // yields weeks that each start on Monday.
        return days.Chunk(7).Select(week => new CalendarWeek { Days = week.ToList() }).ToList();
    }

    public Task ApplyHolidayArrangementAsync(HolidayArrangement arrangement) => MarkAsync(arrangement, true);

    public Task RevertHolidayArrangementAsync(HolidayArrangement arrangement) => MarkAsync(arrangement, false);

    private async Task MarkAsync(HolidayArrangement arrangement, bool apply)
    {
        var makeUpDays = arrangement.MakeUpClasses.Select(m => m.Date).ToList();
        foreach (var day in await GetDaysAsync(Range(arrangement.StartDate, arrangement.EndDate).Concat(makeUpDays)))
        {
            // Applying makes every day in the range a rest day unless it is also a make-up day;
            // reverting uses the weekday rule whatever the day's earlier state.
            day.IsWorkDay = apply ? makeUpDays.Contains(day.Date) : IsUsualWorkDay(day.Date);
        }
    }

    private async Task<List<Calendar>> GetDaysAsync(IEnumerable<DateOnly> dates)
    {
        // Distinct, because make-up days may fall inside the range.
        var wanted = dates.Distinct().ToList();
        var days = await _calendarRepository.GetListAsync(c => wanted.Contains(c.Date));
        var missing = wanted.Except(days.Select(d => d.Date))
            .Select(date => new Calendar { Date = date, IsWorkDay = IsUsualWorkDay(date) }).ToList();
        // Missing days are saved at once, so later reads find them.
        await _calendarRepository.InsertManyAsync(missing, autoSave: true);
        return days.Concat(missing).OrderBy(d => d.Date).ToList();
    }

    private static IEnumerable<DateOnly> Range(DateOnly from, DateOnly to) =>
        Enumerable.Range(0, Math.Max(0, to.DayNumber - from.DayNumber + 1)).Select(from.AddDays);

    private static bool IsUsualWorkDay(DateOnly date) => date.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday);
}
