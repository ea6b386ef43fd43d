/*
 * Stores one day per tenant with a work-day flag. CalendarWeek groups seven such days, from Monday
 * to Sunday, for the calendar manager's month view.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

/// <summary>
/// 日历中的一天
/// </summary>
public class Calendar : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>日期</summary>
    public DateOnly Date { get; set; }

    /// <summary>是否工作日（否则为休息日）</summary>
    public bool IsWorkDay { get; set; }
}

/// <summary>
/// 日历中的一周（周一至周日）
/// </summary>
public class CalendarWeek
{
    public List<Calendar> Days { get; set; } = new();
}
