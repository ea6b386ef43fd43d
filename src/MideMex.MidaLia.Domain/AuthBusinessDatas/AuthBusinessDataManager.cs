/*
 * Builds dynamic queries and write commands for a view's data table from ids, caller filters and
 * an authorization definition. Reads go through BuildViewDataQuery; the open-window and drop-down
 * builders reuse it after resolving a data control to its view. Writes share Command and ById, so
 * each command targets one row by Id, and SetSystemFields then adds audit and tenant columns only
 * where the table defines them.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using Volo.Abp.Users;

namespace MideMex.MidaLia.AuthBusinessDatas;

/// <summary>
/// 按授权定义构建视图数据的查询模型与写入模型（行的键为字段编码）：只读可读视图，只写视图的字段，
/// 有 IsDeleted 系统字段的表软删除且不再读出已删除的行
/// </summary>
public class AuthBusinessDataManager : DomainService
{
    private const string IsDeleted = "IsDeleted";
    private readonly IReadOnlyRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IReadOnlyRepository<DataControl, Guid> _dataControlRepository;
    private readonly IReadOnlyRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    private readonly IReadOnlyRepository<DataTableField, Guid> _dataTableFieldRepository;
    private readonly BusinessDataManager _businessDataManager;
    private readonly ICurrentUser _currentUser;

    public AuthBusinessDataManager(IReadOnlyRepository<ViewControl, Guid> viewControlRepository,
        IReadOnlyRepository<DataControl, Guid> dataControlRepository,
        IReadOnlyRepository<DataTableDefinition, Guid> dataTableDefinitionRepository,
        IReadOnlyRepository<DataTableField, Guid> dataTableFieldRepository, BusinessDataManager businessDataManager,
        ICurrentUser currentUser)
    {
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _dataTableFieldRepository = dataTableFieldRepository;
        _businessDataManager = businessDataManager;
        _currentUser = currentUser;
    }

    /// <summary>视图的查询：视图字段（Id、外键、数据控件的字段）；条件和排序的键可为 "&lt;视图&gt;.&lt;字段&gt;"、字段标题或编码</summary>
    public async Task<DynamicQuery> BuildViewDataQuery(Guid viewId, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount, AuthorizationDefinition authorization)
    {
        // The permission check runs before any repository call, so a denied view is never loaded.
        if (!authorization.IsViewControlReadAuth(viewId)) throw new UserFriendlyException("没有查看该视图数据的权限");
        var view = await _viewControlRepository.GetAsync(viewId);
        var table = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
        var source = new DynamicQuery { TableName = table.Code };
        // The deleted-row filter goes on the inner query over the raw table, apart from the
        // caller's conditions on the outer query; its value is the string "false".
        if (HasField(table, IsDeleted)) source.FilterConditions.Add(new FilterCondition { Key = IsDeleted, Value = "false" });
        filterConditions ??= new List<FilterCondition>();
        // Keys are rewritten in place, so the caller's FilterCondition objects keep the resolved
        // column names afterwards.
        foreach (var condition in filterConditions) condition.Key = Column(condition.Key, table);

        // Fields come from the view's field list through BusinessDataManager, not from every table
        // column; sort keys are resolved like filter keys into new SortingItem objects, and null
        // sorting becomes an empty list.
        return new DynamicQuery
        {
            SubQuery = source, Alias = table.Code, FilterConditions = filterConditions,
            Fields = (await _businessDataManager.GetViewFieldsAsync(view)).Select(a => new DynamicField { Key = a.Code }).ToList(),
            Sorting = (sorting ?? new List<SortingItem>()).Select(a => new SortingItem { Key = Column(a.Key, table), IsDescending = a.IsDescending }).ToList(),
            SkipCount = skipCount, MaxResultCount = maxResultCount
        };
    }

    /// <summary>开窗：数据控件所在视图的行</summary>
    public async Task<DynamicQuery> BuildOpenWindowsDataQuery(Guid dataControlId, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount, AuthorizationDefinition authorization)
    {
        var dataControl = await _dataControlRepository.GetAsync(dataControlId);
        return await BuildViewDataQuery(dataControl.ViewControlId, filterConditions, sorting, skipCount, maxResultCount, authorization);
    }

    /// <summary>下拉：数据控件所在视图中该控件字段的值</summary>
    public async Task<DynamicQuery> BuildDropDownDataQuery(Guid dataControlId, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount, AuthorizationDefinition authorization)
    {
        var dataControl = await _dataControlRepository.GetAsync(dataControlId);
        var query = await BuildViewDataQuery(dataControl.ViewControlId, filterConditions, sorting, skipCount, maxResultCount, authorization);
        // Replaces the view's fields with the one column the control is bound to, and keeps the
        // filters, sorting and paging built above.
        query.Fields = new List<DynamicField> { new() { Key = (await _dataTableFieldRepository.GetAsync(dataControl.DataFieldId)).Code } };
        return query;
    }

    /// <summary>新行：没有 Id 时取新 Id（写回行中，子视图的行以它为外键）</summary>
    public Task<DynamicCommand> BuildDataInsert(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        List<DataControl> dataControls, AuthorizationDefinition authorization)
    {
        // Handles both a missing Id and Guid.Empty. Because the new Id is set on dynamicData
        // before Command runs, it goes into the values, the Id condition and the caller's row.
        if (dynamicData.GetId().GetValueOrDefault() == Guid.Empty) dynamicData.SetValue("Id", GuidGenerator.Create());
        var command = Command(dynamicData, viewControl, dataTable, dataControls);
        // Applied after Command, so a system value overwrites any client value for the same
        // column, such as a bound CreatorId. Pairs whose code the table lacks are skipped, and the
        // times are local DateTime.Now.
        SetSystemFields(command, dataTable, (IsDeleted, false), ("CreationTime", DateTime.Now), ("CreatorId", _currentUser.Id),
            ("TenantId", CurrentTenant.Id));
        return Task.FromResult(command);
    }

    public Task<DynamicCommand> BuildDataUpdate(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        List<DataControl> dataControls, AuthorizationDefinition authorization)
    {
        var command = Command(dynamicData, viewControl, dataTable, dataControls);
        // Id stays in the filter condition but is removed from the values, so the update never
        // writes the key column.
        command.Values.Remove("Id");
        SetSystemFields(command, dataTable, ("LastModificationTime", DateTime.Now), ("LastModifierId", _currentUser.Id));
        return Task.FromResult(command);
    }

    public Task<DynamicCommand> BuildDataSoftDelete(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        AuthorizationDefinition authorization)
    {
        var command = ById(dynamicData, dataTable);
        // The row is matched by Id, and IsDeleted true is what the read filter in
        // BuildViewDataQuery later excludes.
        SetSystemFields(command, dataTable, (IsDeleted, true), ("DeletionTime", DateTime.Now), ("DeleterId", _currentUser.Id));
        return Task.FromResult(command);
    }

    public Task<DynamicCommand> BuildDataDelete(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        AuthorizationDefinition authorization) => Task.FromResult(ById(dynamicData, dataTable));

    /// <summary>视图的字段（Id、外键、数据控件的字段）的值，条件为行的 Id</summary>
    private static DynamicCommand Command(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        List<DataControl> dataControls)
    {
        // Allowed columns are Id, the view's AssociateForeignKeyCode column and each field bound
        // to one of the data controls. For example, fields Id, OrderId, Name and Price, a view
        // keyed by OrderId and one control on Name give {Id, OrderId, Name}, so an incoming Price
        // is dropped.
        var columns = dataTable.DataTableFields.Where(a => a.Code == "Id" || a.Code == viewControl.AssociateForeignKeyCode ||
                                                           dataControls.Any(c => c.DataFieldId == a.Id)).Select(a => a.Code).ToHashSet();
        var command = ById(dynamicData, dataTable);
        // Keys match by exact, case-sensitive code, so a key "name" is not written for a Name
        // column.
        foreach (var (key, value) in dynamicData.Where(a => columns.Contains(a.Key))) command.Values[key] = value;
        return command;
    }

    private static DynamicCommand ById(DynamicData dynamicData, DataTableDefinition dataTable) => new()
    {
        TableName = dataTable.Code, FilterConditions = { new FilterCondition { Key = "Id", Value = dynamicData.GetId()?.ToString() } }
    };

    private static void SetSystemFields(DynamicCommand command, DataTableDefinition table, params (string Code, object Value)[] values)
    {
        foreach (var (code, value) in values.Where(a => HasField(table, a.Code))) command.Values[code] = value;
    }

    private static bool HasField(DataTableDefinition table, string code) => table.DataTableFields.Any(a => a.Code == code);

    /// <summary>"&lt;视图&gt;.&lt;字段&gt;"、字段编码或标题 → 列名</summary>
    private static string Column(string key, DataTableDefinition table)
    {
        // Takes the text after the last dot and trims angle brackets from both ends:
        // "<Orders>.<Amount>" gives "Amount", and "Amount" stays as it is.
        var name = key.Split('.').Last().Trim('<', '>');
        // Codes are tried across all fields before titles, and with no match the trimmed name is
        // returned unchanged. For example, "Unit price" matching a title yields that field's code,
        // while "Foo" yields "Foo".
        return (table.DataTableFields.FirstOrDefault(a => a.Code == name) ?? table.DataTableFields.FirstOrDefault(a => a.Title == name))?.Code ?? name;
    }
}
