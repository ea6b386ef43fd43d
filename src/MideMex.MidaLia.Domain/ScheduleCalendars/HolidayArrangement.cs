/*
 * Holiday periods for the schedule calendar, as entities. Each holiday runs from StartDate to
 * EndDate and owns a list of make-up workdays. Each MakeUpClass row points back to its holiday
 * through HolidayArrangementId. Nothing here checks that StartDate is on or before EndDate.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

/// <summary>
/// 节假日安排
/// </summary>
public class HolidayArrangement : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>节日名称</summary>
    public string HolidayName { get; set; }

    public string Description { get; set; }

    /// <summary>放假开始日期</summary>
    public DateOnly StartDate { get; set; }

    /// <summary>放假结束日期</summary>
    public DateOnly EndDate { get; set; }

    /// <summary>调休上班日</summary>
    public List<MakeUpClass> MakeUpClasses { get; set; } = new();
}

/// <summary>
/// 调休上班日
/// </summary>
public class MakeUpClass : Entity<Guid>
{
    public Guid HolidayArrangementId { get; set; }

    public DateOnly Date { get; set; }
}
