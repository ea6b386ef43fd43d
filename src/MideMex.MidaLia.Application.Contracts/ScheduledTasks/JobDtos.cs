/*
 * Scheduled job definitions. JobScheduleDto holds the name, the enabled flag and the schedule
 * settings: an int frequency, day, weekday, month-day and hour-interval options, a start time and
 * custom cron text. The input form adds steps; the output form adds the Id, a CronExpression, the
 * last status, the planned next run and the saved steps. JobStatusDto reduces a job to its status
 * and next run.
 */
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Step;
using Volo.Abp.Application.Dtos;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Jobs;

/// <summary>作业及其计划</summary>
public class JobScheduleDto
{
    public string Name { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>见 ScheduleFrequency</summary>
    public int Frequency { get; set; }
    public int? DayInterval { get; set; }
    public List<DayOfWeek> WeekDays { get; set; } = new();
    public int? MonthDay { get; set; }
    public int? HourInterval { get; set; }
    public TimeOnly? PlanStartTime { get; set; }
    public string CustomCron { get; set; }
}

public class CreateUpdateJobDto : JobScheduleDto
{
    public List<CreateUpdateStepDto> Steps { get; set; } = new();
}

public class JobDto : JobScheduleDto
{
    public Guid Id { get; set; }
    public string CronExpression { get; set; }
    public int? LastStatus { get; set; }
    public DateTime? PlanNextRunTime { get; set; }
    public List<StepDto> Steps { get; set; }
}

public class JobQueryDto : PagedAndSortedResultRequestDto
{
    public int? Frequency { get; set; }
    public int? LastStatus { get; set; }
    public bool? IsEnabled { get; set; }
    public string Name { get; set; }
}

public class JobStatusDto
{
    public Guid JobId { get; set; }
    public string JobName { get; set; }
    /// <summary>上次执行状态，见 JobStatus</summary>
    public int? Status { get; set; }
    public DateTime? NextRunTime { get; set; }
}
