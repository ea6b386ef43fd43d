/*
 * Calendar schedules: ScheduleTimesDto holds the time-of-day part that every form shares, and the
 * create form adds the owning user calendar, a date range and a repetition method. Each saved
 * schedule carries a BatchId. The service can change or delete one date, one date and the dates
 * after it, or a whole batch, and it lists schedules in a date range for the chosen calendars.
 */
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class ScheduleTimesDto
{
    public string Title { get; set; }
    public TimeOnly? StartTime { get; set; }
    public TimeOnly? EndTime { get; set; }
    public bool IsFullDay { get; set; }
    public string Participants { get; set; }
    public string Description { get; set; }
    public TimeOnly? RemindTime { get; set; }
    public int? BeForeStartMinutes { get; set; }
}

public class CreateUpdateScheduleDto : ScheduleTimesDto
{
    public Guid UserCalendarId { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    public RepetitiveMethod RepetitiveMethod { get; set; }
}

public class ScheduleDto : CreateUpdateScheduleDto
{
    public Guid Id { get; set; }
    public Guid BatchId { get; set; }
}

/// <summary>修改某一天（及以后）的日程</summary>
public class UpdateScheduleDto : ScheduleTimesDto
{
    /// <summary>
    /// The date that the single-date and date-and-future modify calls apply to.
    /// </summary>
    public DateOnly TargetDate { get; set; }
}

public class GetListScheduleDto
{
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    public List<Guid> UserCalendarIds { get; set; } = new();
    /// <summary>标题或描述包含</summary>
    public string Title { get; set; }
}

public interface IScheduleAppService : IApplicationService
{
    Task<ScheduleDto> CreateAsync(CreateUpdateScheduleDto input);
    /// <summary>
    /// Returns a plain list, not a paged result, so only the range and the calendar ids bound its
    /// size.
    /// </summary>
    Task<ListResultDto<ScheduleDto>> GetByDateRangeAsync(GetListScheduleDto input);
    Task<ScheduleDto> GetAsync(Guid id);
    Task<ScheduleDto> UpdateAsync(Guid id, CreateUpdateScheduleDto input);
    Task<ScheduleDto> ModifySingleDateAsync(Guid id, UpdateScheduleDto input);
    Task<ScheduleDto> ModifySingleDateAndFutureAsync(Guid id, UpdateScheduleDto input);
    Task ModifyAllByBatchIdAsync(Guid batchId, CreateUpdateScheduleDto input);
    Task DeleteSingleDateAsync(Guid id, DateOnly targetDate);
    Task DeleteSingleDateAndFutureAsync(Guid id, DateOnly targetDate);
    Task DeleteAllByBatchIdAsync(Guid batchId);
}
