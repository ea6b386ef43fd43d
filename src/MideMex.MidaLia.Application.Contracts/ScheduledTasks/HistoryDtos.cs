/*
 * Run history of scheduled jobs: one record per job run with a start time, an optional end time,
 * an int status and a message, plus per-step records in the same shape. The query pages runs by
 * job, status and optional start and end dates.
 */
using Volo.Abp.Application.Dtos;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.History;

public class StepHistoryDto : EntityDto<Guid>
{
    public Guid StepId { get; set; }
    public string StepName { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public int Status { get; set; }
    public string Message { get; set; }
}

public class HistoryDto : EntityDto<Guid>
{
    public Guid JobId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>见 JobStatus</summary>
    public int Status { get; set; }
    public string Message { get; set; }
    public List<StepHistoryDto> StepHistories { get; set; }
}

public class HistoryQueryDto : PagedAndSortedResultRequestDto
{
    public Guid? JobId { get; set; }
    public int? Status { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}
