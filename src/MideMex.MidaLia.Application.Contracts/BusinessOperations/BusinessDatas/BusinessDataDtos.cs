/*
 * Contracts for reading and saving dynamic business data by page and view. A page's data is a list
 * of view data, each holding rows as DynamicData, a total count and nested sub-view data. Queries
 * extend a paged request with filter conditions and sort items. They target a view, an open-window
 * control or a drop-down control, and the drop-down query returns plain strings.
 */
using MideMex.MidaLia.BusinessDatas;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>页面数据：各视图的数据</summary>
public class BusinessDataDto
{
    public Guid PageId { get; set; }

    public List<ViewDataDto> ViewDataList { get; set; } = new();
}

/// <summary>视图数据：行（DataStatus 标明新增/修改/删除）及子视图的数据</summary>
public class ViewDataDto
{
    public Guid ViewId { get; set; }

    /// <summary>
    /// A long, so counts beyond the int range fit.
    /// </summary>
    public long TotalCount { get; set; }

    public List<DynamicData> BusinessDataList { get; set; } = new();

    public List<ViewDataDto> SubViewDataList { get; set; } = new();
}

/// <summary>按过滤条件、排序分页查询</summary>
public class DynamicDataRequestDto : PagedResultRequestDto
{
    public List<FilterCondition> FilterConditions { get; set; } = new();

    /// <summary>
    /// A list of sort items, separate from ABP's string Sorting, which PagedResultRequestDto does
    /// not have.
    /// </summary>
    public List<SortingItem> Sorting { get; set; } = new();
}

public class GetListViewDataDto : DynamicDataRequestDto
{
    public Guid ViewId { get; set; }

    /// <summary>同时查询首行的子视图数据</summary>
    public bool IncludeSubData { get; set; }
}

public class GetPageDataDto
{
    public Guid PageId { get; set; }

    public List<GetListViewDataDto> GetListViewDatas { get; set; } = new();
}

/// <summary>开窗数据控件的数据</summary>
public class GetListOpenWindowsDataDto : DynamicDataRequestDto
{
    public Guid DataControlId { get; set; }
}

/// <summary>下拉数据控件的值</summary>
public class GetListDropDownDataDto : DynamicDataRequestDto
{
    public Guid DataControlId { get; set; }
}

public interface IBusinessDataAppService : IApplicationService
{
    Task SavePage(BusinessDataDto input);

    Task SaveView(ViewDataDto input);

    Task<ViewDataDto> QueryViewData(GetListViewDataDto input);

    Task<BusinessDataDto> QueryPageData(GetPageDataDto input);

    Task<List<DynamicData>> QueryOpenWindowsData(GetListOpenWindowsDataDto input);

    Task<List<string>> QueryDropDownData(GetListDropDownDataDto input);
}
