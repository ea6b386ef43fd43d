/*
 * Contract for four operations on a ScheduleJob: schedule it, reschedule it, unschedule it, or
 * trigger it at once.
 */
namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

/// <summary>
/// 作业调度：按作业的 Cron 表达式定时执行，并记下次执行时间
/// </summary>
public interface IJobScheduler
{
    Task ScheduleJobAsync(ScheduleJob job);

    /// <summary>启用的作业按新计划调度，停用的取消调度</summary>
    Task RescheduleJobAsync(ScheduleJob job);

    Task UnScheduleJobAsync(ScheduleJob job);

    Task TriggerJobNowAsync(ScheduleJob job);
}
