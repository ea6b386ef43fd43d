/*
 * Saves and reads page business data view by view, and hands the actual storage and queries to
 * BusinessDataManager. A page save walks each top-level view and recurses into its sub-views,
 * saving children before the parent and skipping views marked as data-shared. A view query fetches
 * one page of rows plus a total count. When sub-data is requested and rows exist, it then loads
 * every non-shared child view, filtered by conditions derived from the first row, and recurses
 * without paging. Pop-up window and drop-down lookups pass straight through to the manager.
 */
using System.Data;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

public class BusinessDataAppService: MidaLiaAppService,IBusinessDataAppService
{
    private readonly BusinessDataManager _businessDataManager;
    private readonly IRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IRepository<DataControl, Guid> _dataControlRepository;
    private readonly IRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    private readonly IExecSqlRepository _execSqlRepository;
    public BusinessDataAppService(BusinessDataManager businessDataManager, IRepository<ViewControl, Guid> viewControlRepository, IRepository<DataControl, Guid> dataControlRepository,
        IRepository<DataTableDefinition, Guid> dataTableDefinitionRepository, IExecSqlRepository execSqlRepository)
    {
        _businessDataManager = businessDataManager;
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _execSqlRepository = execSqlRepository;
    }
    /// <summary>
    /// Views are saved one at a time in the order the input lists them, each through SaveView.
    /// </summary>
    public async Task SavePage(BusinessDataDto input)
    {
        foreach (var item in input.ViewDataList)
        {
            await SaveView(item);
        }
    }

    public async Task SaveView(ViewDataDto input)
    {
        var viewControl = await _viewControlRepository.GetAsync(input.ViewId);
        // A data-shared view returns before its sub-views are visited, so none of its nested data
        // is saved through this path.
        if (viewControl.IsDataSharedView) return;

        // Saving is depth first with children before the parent's own rows, e.g. view A with
        // sub-view B saves B, then A.
        foreach (var item in input.SubViewDataList)
        {
            await SaveView(item);
        }
        await _businessDataManager.ViewSaveAsync(viewControl.Id, input.BusinessDataList);
    }

    public async Task<ViewDataDto> QueryViewData(GetListViewDataDto input)
    {
        // Paging and sorting from the request apply only to this view; the sub-view queries below
        // use their own settings.
        var viewEntities = await _businessDataManager.GetViewAsync(input.ViewId, input.FilterConditions, input.Sorting, input.SkipCount, input.MaxResultCount);

        var viewData = new ViewDataDto() {ViewId=input.ViewId,BusinessDataList=viewEntities,SubViewDataList=new List<ViewDataDto>() };
        viewData.TotalCount = await _businessDataManager.GetViewCountAsync(input.ViewId, input.FilterConditions);
        // Sub-data is loaded only on request and only if this page of rows is non-empty, because
        // the child filters are built from a row.
        if (input.IncludeSubData&& viewEntities.Count> 0)
        {
            var subViews = await _viewControlRepository.GetListAsync(it=>it.ParentViewControlId==input.ViewId&&!it.IsDataSharedView);
            foreach (var viewControl in subViews)
            {
                // Child filters come from the first row of this page only; with rows P1 and P2
                // returned, each sub-view is filtered against P1.
                var subFilterCondition = await _businessDataManager.GetFilterConditions(viewControl.Id, viewEntities.First());
                // Each child query takes all matching rows (skip 0, take int.MaxValue, no sorting)
                // and keeps descending into grandchildren because IncludeSubData stays true.
                var subViewData = await QueryViewData(new GetListViewDataDto()
                {
                    MaxResultCount = int.MaxValue,
                    SkipCount = 0,
                    Sorting = new List<SortingItem>(),
                    ViewId = viewControl.Id,
                    IncludeSubData = true,
                    FilterConditions = subFilterCondition
                });
                viewData.SubViewDataList.Add(subViewData);
            }
        }
        return viewData;
    }

    /// <summary>
    /// Each requested view is queried separately with its own paging, and the results keep the
    /// request order.
    /// </summary>
    public async Task<BusinessDataDto> QueryPageData(GetPageDataDto input)
    {
        var pageDataDto = new BusinessDataDto()
        {
            PageId = input.PageId,
        };
        foreach (var item in input.GetListViewDatas)
        {
             var viewData= await QueryViewData(item);
            pageDataDto.ViewDataList.Add(viewData);
        }

        return pageDataDto;
    }

    /// <summary>
    /// Filters, sorting and paging are passed to the manager unchanged; the drop-down lookup below
    /// works the same way.
    /// </summary>
    public async Task<List<DynamicData>> QueryOpenWindowsData(GetListOpenWindowsDataDto input)
    {
      return await _businessDataManager.GetOpenWindowsAsync(input.DataControlId, input.FilterConditions, input.Sorting, input.SkipCount, input.MaxResultCount);
    }

    public async Task<List<string>> QueryDropDownData(GetListDropDownDataDto input)
    {
        return await _businessDataManager.GetDropDownDataAsync(input.DataControlId, input.FilterConditions, input.Sorting, input.SkipCount, input.MaxResultCount);
    }
    private List<DynamicData> GetListObjData(DataTable dataTable)
    {
        var dataList = new List<DynamicData>();
        foreach (DataRow row in dataTable.Rows)
        {
            DynamicData dynamicData = new DynamicData();
            foreach (DataColumn col in dataTable.Columns)
            {
                var value = row[col.ColumnName];
                if (Convert.IsDBNull(value))
                {
                    dynamicData.SetValue<object>(col.ColumnName, null);
                }
                else
                {
                    dynamicData.SetValue(col.ColumnName, value);
                }
            }
            dataList.Add(dynamicData);
        }

        return dataList;
    }
}
