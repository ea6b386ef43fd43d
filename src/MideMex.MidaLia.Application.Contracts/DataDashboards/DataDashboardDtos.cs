/*
 * Transfer objects for data dashboards: a dashboard has a title and, in its input and output
 * forms, a list of controls, each with a type, a sort number, an optional data table and bindings
 * from parameter codes to field codes. Paged requests list dashboards by title and preview chosen
 * fields of one table, and the service interface declares no members.
 */
using MideMex.MidaLia.BusinessDatas;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.DataDashboards;

public class ParameterBindDto : EntityDto<Guid>
{
    public string ParameterCode { get; set; }
    public string FieldCode { get; set; }
}

public class DashboardControlDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public string ControlType { get; set; }
    public Guid? TableId { get; set; }
    public int SortNo { get; set; }
    public List<ParameterBindDto> ParameterBinds { get; set; } = new();
}

public class OutDashboardControlDto : DashboardControlDto
{
}

public class DataDashboardDto : EntityDto<Guid>
{
    public string Title { get; set; }
}

public class OutDataDashboardDto : DataDashboardDto
{
    public List<OutDashboardControlDto> DashboardControls { get; set; } = new();
}

public class CreateOrUpdateDataDashboardDto
{
    public string Title { get; set; }
    public List<DashboardControlDto> DashboardControls { get; set; } = new();
}

public class GetListDataDashboardDto : PagedAndSortedResultRequestDto
{
    public string Title { get; set; }
}

/// <summary>预览数据表（TableId）的字段 Fields，排序并分页</summary>
public class GetPreviewDataDto : PagedResultRequestDto
{
    public Guid TableId { get; set; }
    public List<string> Fields { get; set; } = new();
    /// <summary>
    /// Holds several sort items rather than the single sort string of the ABP paged-and-sorted
    /// base.
    /// </summary>
    public List<SortingItem> Sorting { get; set; } = new();
}

public interface IDataDashboardAppService : IApplicationService
{
}
