/*
 * A single calendar entry belonging to a UserCalendar. A repeating entry is stored as one row per
 * occurrence, and all rows of one creation share a BatchId. Time parts are optional, so a full-day
 * entry can leave StartTime and EndTime null.
 */
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

/// <summary>
/// 日程（重复日程每次一条，同一批次共用 BatchId）
/// </summary>
public class Schedule : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// Id of the UserCalendar this entry belongs to.
    /// </summary>
    public Guid UserCalendarId { get; set; }

    /// <summary>批次</summary>
    public Guid BatchId { get; set; }

    public string Title { get; set; }

    public DateOnly StartDate { get; set; }

    public TimeOnly? StartTime { get; set; }

    /// <summary>
    /// ScheduleManager sets EndDate equal to StartDate on every repeating row, so IsCrossDay is
    /// false for those rows. Only a non-repeating row can span days.
    /// </summary>
    public DateOnly EndDate { get; set; }

    public TimeOnly? EndTime { get; set; }

    /// <summary>全天</summary>
    public bool IsFullDay { get; set; }

    /// <summary>重复方式</summary>
    public RepetitiveMethod RepetitiveMethod { get; set; }

    /// <summary>参与人</summary>
    public string Participants { get; set; }

    public string Description { get; set; }

    /// <summary>提醒时间（全天日程当天几点提醒）</summary>
    public TimeOnly? RemindTime { get; set; }

    /// <summary>开始前几分钟提醒</summary>
    public int? BeForeStartMinutes { get; set; }

    /// <summary>跨天</summary>
    public bool IsCrossDay() => StartDate != EndDate;
}
