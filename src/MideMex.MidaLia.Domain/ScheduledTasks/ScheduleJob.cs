/*
 * Definition of a scheduled job as an aggregate. Frequency picks which plan fields apply:
 * DayInterval for daily, WeekDays for weekly, MonthDay for monthly, HourInterval for hourly, or
 * CustomCron for custom. PlanStartTime gives the time of day. CronExpression, LastStatus and
 * PlanNextRunTime hold the computed schedule and the last outcome.
 */
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Step;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

/// <summary>
/// 计划作业：按计划依次执行各步骤
/// </summary>
public class ScheduleJob : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string Name { get; set; }

    public bool IsEnabled { get; set; }

    /// <summary>频率，见 ScheduleFrequency</summary>
    public int Frequency { get; set; }

    /// <summary>每隔几天（每日）</summary>
    public int? DayInterval { get; set; }

    /// <summary>星期几（每周）</summary>
    public List<DayOfWeek> WeekDays { get; set; } = new();

    /// <summary>几号（每月）</summary>
    public int? MonthDay { get; set; }

    /// <summary>每隔几小时（每小时）</summary>
    public int? HourInterval { get; set; }

    /// <summary>计划开始时间</summary>
    public TimeOnly? PlanStartTime { get; set; }

    /// <summary>自定义 Cron 表达式</summary>
    public string CustomCron { get; set; }

    /// <summary>由计划生成的 Cron 表达式</summary>
    public string CronExpression { get; set; }

    /// <summary>上次执行状态，见 JobStatus；未执行过为空</summary>
    public int? LastStatus { get; set; }

    /// <summary>下次计划执行时间</summary>
    public DateTime? PlanNextRunTime { get; set; }

    /// <summary>
    /// Child steps; JobStep.SortNo gives their run order.
    /// </summary>
    public List<JobStep> Steps { get; set; } = new();
}
