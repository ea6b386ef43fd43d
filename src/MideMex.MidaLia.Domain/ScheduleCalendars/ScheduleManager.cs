/*
 * Creates, edits and deletes schedules whose repetitions are stored as separate rows sharing one
 * BatchId. CreateScheduleAsync expands the date range through Occurrences, fills the shared fields
 * through Change and inserts every row in one call. The modify and delete methods select rows in
 * one of two ways: by a batch id directly, or by loading one row, reading its BatchId and then
 * filtering siblings by StartDate. Change writes only the descriptive fields and leaves dates,
 * BatchId, UserCalendarId and RepetitiveMethod as they are, so an edit never moves an occurrence
 * to another day.
 */
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public interface IScheduleManager
{
    /// <summary>重复日程在开始与结束日期之间每次生成一条，共用一个批次；返回第一条</summary>
    Task<Schedule> CreateScheduleAsync(Guid userCalendarId, string title, DateOnly startDate, TimeOnly? startTime, DateOnly endDate, TimeOnly? endTime,
        RepetitiveMethod repetitiveMethod, bool isFullDay, string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes);

    /// <summary>修改日程所在批次中 targetDate 当天的一条</summary>
    Task<Schedule> ModifySingleDateAsync(Guid id, DateOnly targetDate, string title, TimeOnly? startTime, TimeOnly? endTime, bool isFullDay,
        string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes);

    /// <summary>修改日程所在批次中 targetDate 及以后的各条</summary>
    Task<Schedule> ModifySingleDateAndFutureAsync(Guid id, DateOnly targetDate, string title, TimeOnly? startTime, TimeOnly? endTime, bool isFullDay,
        string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes);

    Task ModifyAllByBatchIdAsync(Guid batchId, string title, TimeOnly? startTime, TimeOnly? endTime, bool isFullDay,
        string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes);

    Task DeleteSingleDateAsync(Guid id, DateOnly targetDate);

    Task DeleteCurrentAndFutureAsync(Guid id, DateOnly targetDate);

    Task DeleteAllByBatchIdAsync(Guid batchId);
}

public class ScheduleManager : DomainService, IScheduleManager
{
    private readonly IRepository<Schedule, Guid> _scheduleRepository;

    public ScheduleManager(IRepository<Schedule, Guid> scheduleRepository)
    {
        _scheduleRepository = scheduleRepository;
    }

    public async Task<Schedule> CreateScheduleAsync(Guid userCalendarId, string title, DateOnly startDate, TimeOnly? startTime, DateOnly endDate, TimeOnly? endTime,
        RepetitiveMethod repetitiveMethod, bool isFullDay, string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes)
    {
        // One fresh batch id per call ties all generated rows together. The batch-wide and
        // date-based edits and deletes select rows by it.
        var batchId = GuidGenerator.Create();
        // For None the single row keeps the given endDate and may span days. Each repeating row
        // lasts only its own date, e.g. Daily from Mar 1 to Mar 3 gives three rows dated Mar 1, 2
        // and 3, each with StartDate equal to EndDate.
        var schedules = Occurrences(startDate, endDate, repetitiveMethod).Select(date => new Schedule
        {
            UserCalendarId = userCalendarId,
            BatchId = batchId,
            StartDate = date,
            EndDate = repetitiveMethod == RepetitiveMethod.None ? endDate : date,
            RepetitiveMethod = repetitiveMethod
        }).ToList();
        Change(schedules, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);
        await _scheduleRepository.InsertManyAsync(schedules, autoSave: true);
        // Needs at least one occurrence. With a repeating method and endDate before startDate,
        // Occurrences yields nothing and the list is empty.
        return schedules[0];
    }

    public async Task<Schedule> ModifySingleDateAsync(Guid id, DateOnly targetDate, string title, TimeOnly? startTime, TimeOnly? endTime, bool isFullDay,
        string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes)
    {
        // The id may name any row of the batch; the row actually changed is the sibling whose
        // StartDate equals targetDate.
        var schedule = await GetOnDateAsync(id, targetDate);
        Change(new[] { schedule }, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);
        return schedule;
    }

    public async Task<Schedule> ModifySingleDateAndFutureAsync(Guid id, DateOnly targetDate, string title, TimeOnly? startTime, TimeOnly? endTime, bool isFullDay,
        string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes)
    {
        var schedule = await _scheduleRepository.GetAsync(id);
        // The >= comparison includes the target day itself. Daily rows Mar 1 to Mar 5 with
        // targetDate Mar 3 select Mar 3, 4 and 5.
        var schedules = await _scheduleRepository.GetListAsync(s => s.BatchId == schedule.BatchId && s.StartDate >= targetDate);
        Change(schedules, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);
        // Returns the row named by id. That row stays unchanged when its StartDate is before
        // targetDate.
        return schedule;
    }

    public async Task ModifyAllByBatchIdAsync(Guid batchId, string title, TimeOnly? startTime, TimeOnly? endTime, bool isFullDay,
        string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes)
    {
        var schedules = await _scheduleRepository.GetListAsync(s => s.BatchId == batchId);
        Change(schedules, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);
    }

    public async Task DeleteSingleDateAsync(Guid id, DateOnly targetDate)
    {
        await _scheduleRepository.DeleteAsync(await GetOnDateAsync(id, targetDate));
    }

    public async Task DeleteCurrentAndFutureAsync(Guid id, DateOnly targetDate)
    {
        var schedule = await _scheduleRepository.GetAsync(id);
        // Uses the same batch and StartDate >= targetDate selection as
        // ModifySingleDateAndFutureAsync, so the target day is deleted too.
        await _scheduleRepository.DeleteAsync(s => s.BatchId == schedule.BatchId && s.StartDate >= targetDate);
    }

    public async Task DeleteAllByBatchIdAsync(Guid batchId)
    {
        await _scheduleRepository.DeleteAsync(s => s.BatchId == batchId);
    }

    private async Task<Schedule> GetOnDateAsync(Guid id, DateOnly date)
    {
        var schedule = await _scheduleRepository.GetAsync(id);
        // Throws EntityNotFoundException, keyed by the date, when the batch has no row starting on
        // that date. The first lookup by id fails before this if the id itself is unknown.
        return await _scheduleRepository.FirstOrDefaultAsync(s => s.BatchId == schedule.BatchId && s.StartDate == date)
               ?? throw new EntityNotFoundException(typeof(Schedule), date);
    }

    private static IEnumerable<DateOnly> Occurrences(DateOnly startDate, DateOnly endDate, RepetitiveMethod method)
    {
        // A non-repeating schedule has exactly one occurrence, at startDate, whatever endDate is.
        if (method == RepetitiveMethod.None)
        {
            yield return startDate;
            yield break;
        }
        for (var i = 0; ; i++)
        {
            // Each date is counted from startDate by i steps, not from the previous date. Monthly
            // from Jan 31 therefore gives Jan 31, then Feb 28 (Feb 29 in a leap year), then Mar
            // 31, instead of staying on the 28th. Yearly works the same way, so a Feb 29 start
            // falls on Feb 28 in other years. The default arm covers Yearly and any value outside
            // the enum, since None has already returned.
            var date = method switch
            {
                RepetitiveMethod.Daily => startDate.AddDays(i),
                RepetitiveMethod.Weekly => startDate.AddDays(7 * i),
                RepetitiveMethod.Monthly => startDate.AddMonths(i),
                _ => startDate.AddYears(i)
            };
            // endDate is inclusive. Dates grow with i, so the open loop always reaches this exit.
            if (date > endDate) yield break;
            yield return date;
        }
    }

    private static void Change(IEnumerable<Schedule> schedules, string title, TimeOnly? startTime, TimeOnly? endTime, bool isFullDay,
        string participants, string description, TimeOnly? remindTime, int? beForeStartMinutes)
    {
        // An empty collection changes nothing. Every row receives the same values, including
        // nulls.
        foreach (var schedule in schedules)
        {
            schedule.Title = title;
            schedule.StartTime = startTime;
            schedule.EndTime = endTime;
            schedule.IsFullDay = isFullDay;
            schedule.Participants = participants;
            schedule.Description = description;
            schedule.RemindTime = remindTime;
            schedule.BeForeStartMinutes = beForeStartMinutes;
        }
    }
}
