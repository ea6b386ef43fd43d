/*
 * Reads and writes the rows of the data tables behind page views. Each call becomes a DynamicQuery
 * or DynamicCommand that IDynamicDataRepository runs against the table's data source. A view id
 * resolves to its ViewControl and then to its DataTableDefinition, whose Code names the table and
 * whose DataSourceId picks the database. Page reads start at the main view and recurse through
 * sub-views, linking each child row to its parent through the column named by
 * AssociateForeignKeyCode, which holds the parent Id. Saving works row by row on the DataStatus
 * each row carries.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.DynamicDates;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 业务数据：读写页面视图背后数据表中的行（子视图以外键 AssociateForeignKeyCode 指向上级行的 Id）
/// </summary>
public class BusinessDataManager : DomainService
{
    private readonly IRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IRepository<DataControl, Guid> _dataControlRepository;
    private readonly IRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    private readonly IRepository<DataTableField, Guid> _dataTableFieldRepository;
    /// <summary>
    /// Runs every generated query and command; the other repositories here only look up
    /// definitions.
    /// </summary>
    private readonly IDynamicDataRepository _dynamicDataRepository;

    public BusinessDataManager(IRepository<ViewControl, Guid> viewControlRepository, IRepository<DataControl, Guid> dataControlRepository,
        IRepository<DataTableDefinition, Guid> dataTableDefinitionRepository, IRepository<DataTableField, Guid> dataTableFieldRepository,
        IDynamicDataRepository dynamicDataRepository)
    {
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _dataTableFieldRepository = dataTableFieldRepository;
        _dynamicDataRepository = dynamicDataRepository;
    }

    /// <summary>按 DataStatus 新增、修改、删除视图的行；新行没有 Id 时取新 Id</summary>
    public async Task ViewSaveAsync(Guid viewId, List<DynamicData> dataList)
    {
        var table = await GetViewTableAsync(viewId);
        // Only keys that are columns of the table are copied into the command, so the DataStatus
        // key and nested sub-view lists stay out of the written values.
        var columns = table.DataTableFields.Select(a => a.Code).ToHashSet();
        foreach (var data in dataList)
        {
            var status = data.GetDataStatus();
            // A new row with no Id, or with Guid.Empty, gets a generated Id before the command is
            // built. The insert then carries that Id, and the caller can set it as the foreign key
            // of sub-view rows saved afterwards.
            if (status == DataStatus.New && data.GetId().GetValueOrDefault() == Guid.Empty) data.SetValue("Id", GuidGenerator.Create());
            // Every command starts with an Id equality filter, so an update or delete targets only
            // the row with this Id.
            var command = new DynamicCommand { TableName = table.Code, FilterConditions = IdCondition(data.GetId()) };
            foreach (var item in data.Where(a => columns.Contains(a.Key))) command.Values.SetValue(item.Key, item.Value);
            // Unchanged rows match no case, so no command runs for them.
            switch (status)
            {
                case DataStatus.New:
                    // An insert needs no filter, so the Id condition is removed.
                    command.FilterConditions.Clear();
                    await _dynamicDataRepository.InsertData(command, table.DataSourceId);
                    break;
                case DataStatus.Updated:
                    // The Id stays in the filter but leaves the values, so an update does not
                    // rewrite the key column.
                    command.Values.Remove("Id");
                    await _dynamicDataRepository.UpdateData(command, table.DataSourceId);
                    break;
                case DataStatus.Delete:
                    await _dynamicDataRepository.DeleteData(command, table.DataSourceId);
                    break;
            }
        }
    }

    public async Task<List<DynamicData>> GetViewAsync(Guid viewId, List<FilterCondition> filterConditions, List<SortingItem> sorting, int skipCount, int maxResultCount)
    {
        var table = await GetViewTableAsync(viewId);
        return (await QueryAsync(table, null, filterConditions, sorting, skipCount, maxResultCount)).DataItems;
    }

    public async Task<long> GetViewCountAsync(Guid viewId, List<FilterCondition> filterConditions)
    {
        var table = await GetViewTableAsync(viewId);
        // Asks for one row from offset 0 and keeps only TotalCount; the row itself is discarded.
        return (await QueryAsync(table, null, filterConditions, null, 0, 1)).TotalCount;
    }

    /// <summary>子视图中属于上级行的行：外键等于上级行的 Id</summary>
    public async Task<List<FilterCondition>> GetFilterConditions(Guid viewId, DynamicData parentData)
    {
        // The filter compares the sub-view's foreign key column with the parent Id as text. A
        // parent with no Id gives an empty string as the value.
        var view = await _viewControlRepository.GetAsync(viewId);
        return new List<FilterCondition>
        {
            new() { FilterId = viewId, Key = view.AssociateForeignKeyCode, JudgmentMethod = JudgmentMethod.EqualTo, Value = parentData.GetId().ToString(), SortNo = 1 }
        };
    }

    /// <summary>开窗：数据控件所绑字段所在数据表的行</summary>
    public async Task<List<DynamicData>> GetOpenWindowsAsync(Guid dataControlId, List<FilterCondition> filterConditions, List<SortingItem> sorting, int skipCount, int maxResultCount)
    {
        var (table, _) = await GetControlFieldAsync(dataControlId);
        return (await QueryAsync(table, null, filterConditions, sorting, skipCount, maxResultCount)).DataItems;
    }

    /// <summary>下拉：数据控件所绑字段的值</summary>
    public async Task<List<string>> GetDropDownDataAsync(Guid dataControlId, List<FilterCondition> filterConditions, List<SortingItem> sorting, int skipCount, int maxResultCount)
    {
        var (table, field) = await GetControlFieldAsync(dataControlId);
        var page = await QueryAsync(table, field, filterConditions, sorting, skipCount, maxResultCount);
        // Each row is read back by the bound field's code and converted to a string through
        // DynamicData.GetValue.
        return page.DataItems.Select(a => a.GetValue<string>(field)).ToList();
    }

    /// <summary>页面主视图中 Id 为 businessDataId 的行，含子视图的行</summary>
    public async Task<DynamicData> GetAsync(Guid pageId, Guid businessDataId)
    {
        var view = await GetMainViewAsync(pageId);
        var data = await GetViewAsync(view.Id, IdCondition(businessDataId), null, 0, 1);
        // An empty result throws a user-facing error instead of returning null.
        if (data.Count == 0) throw new UserFriendlyException("数据不存在");
        await IncludeSubDataAsync(view.Id, data);
        return data[0];
    }

    /// <summary>页面的主视图：无上级、非共享、非参与者视图</summary>
    public async Task<ViewControl> GetMainViewAsync(Guid pageId) => (await _viewControlRepository.GetListAsync(a =>
        a.PageDefinitionId == pageId && a.ParentViewControlId == null && !a.IsDataSharedView && !a.IsParticipantView)).OrderBy(a => a.SortNo).First();

    /// <summary>
    /// Shared-data views are excluded here, but participant views are not filtered out, unlike in
    /// GetMainViewAsync.
    /// </summary>
    public Task<List<ViewControl>> GetSubViewsAsync(Guid viewId) =>
        _viewControlRepository.GetListAsync(a => a.ParentViewControlId == viewId && !a.IsDataSharedView);

    /// <summary>每行以子视图 Code 为键带上子视图的行（逐级）</summary>
    public async Task IncludeSubDataAsync(Guid viewId, List<DynamicData> dataList)
    {
        // Runs one query per sub-view for each parent row, then recurses. For example, 10 parent
        // rows with 2 sub-views cost 20 child queries at the first level.
        foreach (var subView in await GetSubViewsAsync(viewId))
        {
            foreach (var data in dataList)
            {
                // MaxResultCount 0 means no limit, so every child row of the parent is loaded.
                var subData = await GetViewAsync(subView.Id, await GetFilterConditions(subView.Id, data), null, 0, 0);
                await IncludeSubDataAsync(subView.Id, subData);
                // Child rows are stored under the sub-view Code, the same key DynamicDataManager
                // reads them from when saving.
                data.SetValue(subView.Code, subData);
            }
        }
    }

    /// <summary>视图的数据字段：数据控件所绑的本表字段（含 Id 与外键）</summary>
    public async Task<List<DataTableField>> GetViewFieldsAsync(ViewControl view)
    {
        // Id and the foreign key column come first, then the fields bound by the view's controls
        // in SortNo order. A control whose field is not in this table yields null and is dropped,
        // and Distinct removes fields that appear twice.
        var table = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
        var controls = (await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id)).OrderBy(a => a.SortNo);
        return table.DataTableFields.Where(a => a.Code == "Id" || a.Code == view.AssociateForeignKeyCode)
            .Concat(controls.Select(c => table.DataTableFields.FirstOrDefault(a => a.Id == c.DataFieldId)).Where(a => a != null))
            .Distinct().ToList();
    }

    /// <summary>
    /// Builds the single Id equality filter used for saves and single-row reads. A null id gives an
    /// empty Value string.
    /// </summary>
    private static List<FilterCondition> IdCondition(Guid? id) =>
        new() { new FilterCondition { Key = "Id", JudgmentMethod = JudgmentMethod.EqualTo, Value = id.ToString() } };

    private async Task<DataTableDefinition> GetViewTableAsync(Guid viewId) =>
        await _dataTableDefinitionRepository.GetAsync((await _viewControlRepository.GetAsync(viewId)).DataTableDefinitionId);

    private async Task<(DataTableDefinition, string)> GetControlFieldAsync(Guid dataControlId)
    {
        // Goes from the control to its bound field, then to that field's own table, which need not
        // be the view's table.
        var field = await _dataTableFieldRepository.GetAsync((await _dataControlRepository.GetAsync(dataControlId)).DataFieldId);
        return (await _dataTableDefinitionRepository.GetAsync(field.DataTableDefinitionId), field.Code);
    }

    /// <summary>
    /// A null field leaves Fields empty, which selects all columns. Null filter or sorting lists
    /// are replaced with empty lists, so these reach the repository non-null.
    /// </summary>
    private Task<DynamicDataPage> QueryAsync(DataTableDefinition table, string field, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount) => _dynamicDataRepository.GetAllAsync(new DynamicQuery
    {
        TableName = table.Code,
        Fields = field == null ? new List<DynamicField>() : new List<DynamicField> { new() { Key = field } },
        FilterConditions = filterConditions ?? new List<FilterCondition>(),
        Sorting = sorting ?? new List<SortingItem>(),
        SkipCount = skipCount,
        MaxResultCount = maxResultCount
    }, table.DataSourceId);
}
