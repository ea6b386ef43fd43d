/*
 * Run records for scheduled jobs. Each JobHistory row holds one run of the job named by JobId and
 * owns one StepHistory per step run, linked by JobHistoryId. Status fields hold the integer
 * JobStatus constants, and EndTime may be null. StepHistory stores StepName next to StepId.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.History;

/// <summary>
/// 作业执行记录
/// </summary>
public class JobHistory : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public Guid JobId { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    /// <summary>见 JobStatus</summary>
    public int Status { get; set; }

    public string Message { get; set; }

    public List<StepHistory> StepHistories { get; set; } = new();
}

/// <summary>
/// 步骤执行记录
/// </summary>
public class StepHistory : Entity<Guid>
{
    public Guid JobHistoryId { get; set; }

    public Guid StepId { get; set; }

    public string StepName { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    /// <summary>见 JobStatus</summary>
    public int Status { get; set; }

    public string Message { get; set; }
}
