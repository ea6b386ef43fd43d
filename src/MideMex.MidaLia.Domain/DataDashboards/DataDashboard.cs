/*
 * Models a tenant-scoped dashboard whose controls each read one data table and bind their chart
 * parameters to that table's fields. The repository contract fetches those rows by table name. A
 * dashboard owns its controls, and each control owns its parameter binds, through the parent-Id
 * fields.
 */
using MideMex.MidaLia.BusinessDatas;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.DataDashboards;

/// <summary>
/// 数据看板
/// </summary>
public class DataDashboard : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public string Title { get; set; }

    public List<DashboardControl> DashboardControls { get; set; } = new();
}

/// <summary>
/// 看板上的控件：显示数据表 TableId 的数据
/// </summary>
public class DashboardControl : Entity<Guid>
{
    public Guid DataDashboardId { get; set; }

    public string Title { get; set; }

    /// <summary>控件类型（前端图表类型）</summary>
    public string ControlType { get; set; }

    /// <summary>
    /// Nullable, so a control can exist before any table is chosen.
    /// </summary>
    public Guid? TableId { get; set; }

    /// <summary>
    /// Orders the controls on the dashboard.
    /// </summary>
    public int SortNo { get; set; }

    public List<ParameterBind> ParameterBinds { get; set; } = new();
}

/// <summary>
/// 控件参数与字段的绑定
/// </summary>
public class ParameterBind : Entity<Guid>
{
    public Guid DashboardControlId { get; set; }

    public string ParameterCode { get; set; }

    public string FieldCode { get; set; }
}

/// <summary>
/// 看板读取数据表（按表名）的数据
/// </summary>
public interface IDashboardDataRepository
{
    /// <summary>
    /// Returns rows of the table named tableCode, limited to the listed fields, ordered by sorting,
    /// then paged by skipCount and maxResultCount.
    /// </summary>
    List<DynamicData> GetList(string tableCode, List<string> fields, List<SortingItem> sorting, int skipCount, int maxResultCount);
}
