using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using Volo.Abp.Users;

namespace MideMex.MidaLia.AuthBusinessDatas;

/// <summary>
/// 按授权定义构建视图数据的查询模型与写入模型；行的键为数据控件编码（或表字段编码），软删除的行不再读出
/// </summary>
public class AuthBusinessDataManager : DomainService
{
    private const string IsDeleted = "IsDeleted";
    private readonly IReadOnlyRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IReadOnlyRepository<DataControl, Guid> _dataControlRepository;
    private readonly IReadOnlyRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    private readonly ICurrentUser _currentUser;

    public AuthBusinessDataManager(IReadOnlyRepository<ViewControl, Guid> viewControlRepository,
        IReadOnlyRepository<DataControl, Guid> dataControlRepository,
        IReadOnlyRepository<DataTableDefinition, Guid> dataTableDefinitionRepository, ICurrentUser currentUser)
    {
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _currentUser = currentUser;
    }

    /// <summary>视图的查询：Id、外键及各数据控件的列（以控件编码为名）；条件和排序的键可为 "&lt;视图&gt;.&lt;字段&gt;"、标题或编码</summary>
    public async Task<DynamicQuery> BuildViewDataQuery(Guid viewId, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount, AuthorizationDefinition authorization)
    {
        if (!authorization.IsViewControlReadAuth(viewId)) throw new UserFriendlyException("没有查看该视图数据的权限");
        var view = await _viewControlRepository.GetAsync(viewId);
        var table = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
        var controls = (await _dataControlRepository.GetListAsync(a => a.ViewControlId == viewId)).OrderBy(a => a.SortNo).ToList();
        var source = new DynamicQuery { TableName = table.Code };
        if (HasField(table, IsDeleted)) source.FilterConditions.Add(new FilterCondition { Key = IsDeleted, Value = "false" });
        var fields = new[] { "Id", view.AssociateForeignKeyCode }.Where(a => !a.IsNullOrEmpty() && HasField(table, a))
            .Select(a => new DynamicField { Key = a, Alias = a }).ToList();
        fields.AddRange(controls.Select(a => new DynamicField { Key = Column(a.Code, table, controls), Alias = a.Code })
            .Where(a => HasField(table, a.Key) && fields.All(f => f.Alias != a.Alias)));
        foreach (var condition in filterConditions ?? new List<FilterCondition>())
            condition.Key = Column(condition.Key, table, controls);

        return new DynamicQuery
        {
            SubQuery = source, Alias = table.Code, Fields = fields, FilterConditions = filterConditions ?? new List<FilterCondition>(),
            Sorting = (sorting ?? new List<SortingItem>()).Select(a => new SortingItem { Key = Column(a.Key, table, controls), IsDescending = a.IsDescending }).ToList(),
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

    /// <summary>下拉：数据控件一列的值</summary>
    public async Task<DynamicQuery> BuildDropDownDataQuery(Guid dataControlId, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount, AuthorizationDefinition authorization)
    {
        var dataControl = await _dataControlRepository.GetAsync(dataControlId);
        var query = await BuildViewDataQuery(dataControl.ViewControlId, filterConditions, sorting, skipCount, maxResultCount, authorization);
        query.Fields.RemoveAll(a => a.Alias != dataControl.Code);
        return query;
    }

    public Task<DynamicCommand> BuildDataInsert(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        List<DataControl> dataControls, AuthorizationDefinition authorization)
    {
        var id = dynamicData.GetId() is { } given && given != Guid.Empty ? given : GuidGenerator.Create();
        dynamicData.SetValue("Id", id);
        var command = Command(dynamicData, dataTable, dataControls);
        SetSystemFields(command, dataTable, (IsDeleted, false), ("CreationTime", DateTime.Now), ("CreatorId", _currentUser.Id),
            ("TenantId", CurrentTenant.Id));
        return Task.FromResult(command);
    }

    public Task<DynamicCommand> BuildDataUpdate(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        List<DataControl> dataControls, AuthorizationDefinition authorization)
    {
        var command = Command(dynamicData, dataTable, dataControls);
        command.Values.Remove("Id");
        SetSystemFields(command, dataTable, ("LastModificationTime", DateTime.Now), ("LastModifierId", _currentUser.Id));
        return Task.FromResult(command);
    }

    public Task<DynamicCommand> BuildDataSoftDelete(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        AuthorizationDefinition authorization)
    {
        var command = Command(dynamicData, dataTable, new List<DataControl>());
        command.Values.Clear();
        SetSystemFields(command, dataTable, (IsDeleted, true), ("DeletionTime", DateTime.Now), ("DeleterId", _currentUser.Id));
        return Task.FromResult(command);
    }

    public Task<DynamicCommand> BuildDataDelete(DynamicData dynamicData, ViewControl viewControl, DataTableDefinition dataTable,
        AuthorizationDefinition authorization) => Task.FromResult(new DynamicCommand
    {
        TableName = dataTable.Code, FilterConditions = { IdCondition(dynamicData) }
    });

    /// <summary>行中属于表的列（控件编码换成字段编码），条件为行的 Id</summary>
    private static DynamicCommand Command(DynamicData dynamicData, DataTableDefinition dataTable, List<DataControl> dataControls)
    {
        var command = new DynamicCommand { TableName = dataTable.Code, FilterConditions = { IdCondition(dynamicData) } };
        foreach (var (key, value) in dynamicData)
        {
            var column = Column(key, dataTable, dataControls);
            if (HasField(dataTable, column)) command.Values[column] = value;
        }

        return command;
    }

    private static FilterCondition IdCondition(DynamicData dynamicData) => new() { Key = "Id", Value = dynamicData.GetId()?.ToString() };

    private static void SetSystemFields(DynamicCommand command, DataTableDefinition table, params (string Code, object Value)[] values)
    {
        foreach (var (code, value) in values.Where(a => HasField(table, a.Code)))
            command.Values[code] = value;
    }

    private static bool HasField(DataTableDefinition table, string code) => table.DataTableFields.Any(a => a.Code == code);

    /// <summary>"&lt;视图&gt;.&lt;字段&gt;"、控件或字段的编码或标题 → 表的列名</summary>
    private static string Column(string key, DataTableDefinition table, List<DataControl> controls)
    {
        var name = key.Split('.').Last().Trim('<', '>');
        var control = controls.FirstOrDefault(a => a.Code == name || a.Title == name);
        var field = control != null
            ? table.DataTableFields.FirstOrDefault(a => a.Id == control.DataFieldId)
            : table.DataTableFields.FirstOrDefault(a => a.Code == name) ?? table.DataTableFields.FirstOrDefault(a => a.Title == name);
        return field?.Code ?? name;
    }
}
