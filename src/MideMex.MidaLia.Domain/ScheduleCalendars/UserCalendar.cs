/*
 * Named calendars that own schedules through Schedule.UserCalendarId. Each calendar is shared with
 * other users through CalendarParticipant child rows, which link a UserId back to the calendar by
 * UserCalendarId.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

/// <summary>
/// 用户日历
/// </summary>
public class UserCalendar : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string Name { get; set; }

    /// <summary>共享给的用户</summary>
    public List<CalendarParticipant> Participants { get; set; } = new();
}

/// <summary>
/// 日历参与人
/// </summary>
public class CalendarParticipant : Entity<Guid>
{
    public Guid UserCalendarId { get; set; }

    public Guid UserId { get; set; }
}
