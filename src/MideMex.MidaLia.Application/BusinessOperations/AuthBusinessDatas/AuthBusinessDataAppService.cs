/*
 * Serves page data under a per-page authorization definition: every public method loads the
 * AuthorizationDefinition by id and rejects the call when CheckPageUserAuth fails, then works view
 * by view using the definition's read and edit rights. Queries are built by
 * AuthBusinessDataManager and run by IDynamicDataRepository against each view's data source, with
 * sub views fetched recursively through parent ids. Saving walks a ViewDataDto tree, turning each
 * row's DataStatus into insert, update, soft delete or hard delete statements, parents before
 * children. Excel import reshapes workbook rows into that tree before saving, and export and
 * template files are written to a per-authorization folder under the application base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.AuthBusinessDatas;
using MideMex.MidaLia.Authentications;
using MideMex.MidaLia.BusinessBase;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.Authentications;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.BusinessOperations.ImportAndExportDatas;
using MideMex.MidaLia.BusinessOperations.PrintManagers;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;


namespace MideMex.MidaLia.BusinessOperations.AuthBusinessDatas;

/// <summary>
/// Only authenticated callers reach these methods; the finer page-level check is repeated inside
/// each public method against the AuthorizationDefinition it loads.
/// </summary>
[Authorize]
public class AuthBusinessDataAppService : MidaLiaAppService, IAuthBusinessDataAppService
{
    private readonly IReadOnlyRepository<AuthorizationDefinition, Guid> _authorizationDefinitionRepository;
    private readonly IReadOnlyRepository<PageDefinition, Guid> _pageDefinitionRepository;
    private readonly IReadOnlyRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IReadOnlyRepository<DataControl, Guid> _dataControlRepository;
    private readonly IReadOnlyRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    private readonly AuthenticationManager _authenticationManager;
    private readonly IDynamicDataRepository _dynamicDataRepository;
    private readonly AuthBusinessDataManager _authBusinessDataManager;
    private readonly FileStorageOptions _options;
    private readonly AuthImportAndExportDataManger _manger;
    /// <summary>
    /// Root folder for generated Excel files, taken once from the application base directory; files
    /// land under Excel/{authorization id}/{new guid}.xlsx, and the returned FilePath is relative
    /// to this root.
    /// </summary>
    private readonly string _enclosureUrl = AppDomain.CurrentDomain.BaseDirectory;

    public AuthBusinessDataAppService(
        IReadOnlyRepository<AuthorizationDefinition, Guid> authorizationDefinitionRepository,
        IReadOnlyRepository<PageDefinition, Guid> pageDefinitionRepository,
        IReadOnlyRepository<ViewControl, Guid> viewControlRepository,
        IReadOnlyRepository<DataControl, Guid> dataControlRepository,
        IReadOnlyRepository<DataTableDefinition, Guid> dataTableDefinitionRepository,
        AuthenticationManager authenticationManager,
        IDynamicDataRepository dynamicDataRepository,
        AuthBusinessDataManager authBusinessDataManager,
        AuthImportAndExportDataManger manger,
        IOptions<FileStorageOptions> options
    )
    {
        _authorizationDefinitionRepository = authorizationDefinitionRepository;
        _pageDefinitionRepository = pageDefinitionRepository;
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _authenticationManager = authenticationManager;
        _dynamicDataRepository = dynamicDataRepository;
        _authBusinessDataManager = authBusinessDataManager;
        _manger = manger;
        // Options are read once here, so MaxFileSize changes after construction are not seen by
        // this instance.
        _options = options.Value;
    }

    /// <summary>
    /// 保存页面
    /// </summary>
    public async Task SavePage(AuthBusinessDataDto input)
    {
        // GetAsync is used rather than FirstOrDefault, so an unknown AuthId fails here before any
        // permission check or save.
        var authorization = await _authorizationDefinitionRepository.GetAsync(input.AuthId);

        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限保存此页面的数据");
        }

        // Each top-level view is saved in turn; SaveViewDataAsync handles that view's sub views
        // itself, so only roots need to be listed here.
        foreach (var viewData in input.ViewDataList)
        {
            await SaveViewDataAsync(viewData, authorization);
        }
    }

    public async Task SaveView(Guid authId, ViewDataDto input)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(authId);

        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限保存该页面！");
        }


        // Saves one view and its nested sub views; edit rights are checked per view inside
        // SaveViewDataAsync, not here.
        await SaveViewDataAsync(input, authorization);
    }

    /// <summary>
    /// 查询试图数据
    /// </summary>
    public async Task<ViewDataDto> QueryViewData(Guid authId, GetListViewDataDto input)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(authId);

        //判断用户权限是否有查看数据
        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限查看该页面的数据");
        }

        //判断当前试图是否有阅读权限
        if (!authorization.IsViewControlReadAuth(input.ViewId))
        {
            return new ViewDataDto();
        }

        // Filters, sorting and paging from the request are passed through; the manager also
        // receives the authorization so it can shape the query for this user.
        var query =
            await _authBusinessDataManager.BuildViewDataQuery(input.ViewId, input.FilterConditions,
                input.Sorting, input.SkipCount, input.MaxResultCount, authorization);

        var viewControl = await _viewControlRepository.GetAsync(input.ViewId);
        // The query is executed against the data source configured on the view, so different views
        // of one page can read different databases.
        var result = await _dynamicDataRepository.GetAllAsync(query, viewControl.DataSourceId);

        var authData = new ViewDataDto
        {
            ViewId = input.ViewId,
            TotalCount = result.TotalCount,
            BusinessDataList = result.DataItems.ToList()
        };

        // Sub views are only looked up when this page has rows, because GetSubViewDataAsync keys
        // the child query on the first parent row's Id.
        if (input.IncludeSubData && result.DataItems.Any())
        {
            await GetSubViewDataAsync(input.ViewId, authData, authorization);
        }

        return authData;
    }

    /// <summary>
    /// 查询页面数据
    /// </summary>
    public async Task<AuthBusinessDataDto> QueryPageData(GetAuthPageDataDto input)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(input.AuthId);

        //判断用户权限是否有查看数据
        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限查询此页面的数据");
        }

        var queryResultDto = new AuthBusinessDataDto
        {
            AuthId = input.AuthId,
            ViewDataList = new List<ViewDataDto>()
        };

        // Views the user cannot read are dropped from the response entirely, unlike QueryViewData,
        // which returns an empty entry for them.
        foreach (var viewData in input.GetListViewDatas.Where(a => authorization.IsViewControlReadAuth(a.ViewId)))
        {
            // Unlike QueryViewData, this path returns an empty entry for data-shared views instead
            // of querying them.
            var viewDataDto = await QueryViewDataByViewControlId(viewData, authorization);
            queryResultDto.ViewDataList.Add(viewDataDto);
        }

        return queryResultDto;
    }

    public async Task<List<DynamicData>> QueryOpenWindowsData(Guid authId, GetListOpenWindowsDataDto input)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(authId);

        //判断用户权限是否有查看数据
        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限查询此开窗数据");
        }

        // The data control leads to its owning view, whose data source is where the lookup query
        // runs.
        var dataControl = await _dataControlRepository.GetAsync(input.DataControlId);

        var viewControl = await _viewControlRepository.GetAsync(dataControl.ViewControlId);

        var query = await _authBusinessDataManager.BuildOpenWindowsDataQuery(input.DataControlId,
            input.FilterConditions, input.Sorting, input.SkipCount, input.MaxResultCount, authorization);

        var result = await _dynamicDataRepository.GetAllAsync(query, viewControl.DataSourceId);

        return result.DataItems.ToList();
    }

    /// <summary>
    /// Returns one string per row for a drop-down list, built from the same kind of filtered, paged
    /// query as the open-window lookup.
    /// </summary>
    public async Task<List<string>> QueryDropDownData(Guid authId, GetListDropDownDataDto input)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(authId);

        //判断用户权限是否有查看数据
        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限查询此下拉数据");
        }


        var dataControl = await _dataControlRepository.GetAsync(input.DataControlId);

        var viewControl = await _viewControlRepository.GetAsync(dataControl.ViewControlId);

        var query = await _authBusinessDataManager.BuildDropDownDataQuery(input.DataControlId,
            input.FilterConditions, input.Sorting, input.SkipCount, input.MaxResultCount, authorization);

        var result = await _dynamicDataRepository.GetAllAsync(query, viewControl.DataSourceId);

        // Each row contributes only the first entry of its Values; a null value becomes an empty
        // string, so the list length always equals the row count.
        return result.DataItems.Select(item => item.Values.FirstOrDefault()?.ToString() ?? string.Empty)
            .ToList();
    }

    public async Task<RemoteDto> ExportDataAsync(GetAuthPageDataDto input)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(input.AuthId);

        //判断用户权限是否有查看数据
        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限!");
        }


        // Only readable views are considered, and among them only root views that are not
        // participant views are exported.
        foreach (var viewData in input.GetListViewDatas.Where(a => authorization.IsViewControlReadAuth(a.ViewId)))
        {
            var viewControl = await _viewControlRepository.GetAsync(viewData.ViewId);

            if (!viewControl.ParentViewControlId.HasValue && !viewControl.IsParticipantView)
            {
                // Fetches this view's rows and, when IncludeSubData is set, nests every child row
                // under its parent so the workbook can hold the whole tree.
                var viewDataList = await GetExportViewData(viewData, authorization);

                var excelFile = await _manger.ExportDataAsync(authorization, viewDataList);

                // The return inside this block ends the loop, so only the first qualifying root
                // view produces a file; later views in the request are not exported.
                try
                {
                    //如果附件子文件夹未创建，则自动创建
                    if (!Directory.Exists(_enclosureUrl + "/Excel/" + authorization.Id.ToString()))
                    {
                        Directory.CreateDirectory(_enclosureUrl + "/Excel/" + authorization.Id.ToString());
                    }

                    //文件名使用 guid 保存
                    var fileName = Guid.NewGuid();

                    excelFile.SaveAs(_enclosureUrl + "/Excel/" + authorization.Id.ToString() + "/" +
                                     $"{fileName}.xlsx");

                    return new RemoteDto
                    {
                        FileName = $"{fileName}.xlsx",
                        FilePath = "/Excel/" + authorization.Id.ToString() + "/" + $"{fileName}.xlsx"
                    };
                }
                finally
                {
                    // The workbook is disposed whether saving succeeds or throws.
                    excelFile?.Dispose();
                }
            }
        }

        // Reached when no requested view is a readable root, non-participant view; the empty
        // RemoteDto carries no file name or path.
        return new RemoteDto();
    }

    /// <summary>
    /// 导入数据
    /// </summary>
    public async Task<ExecuteResponse> ImportDataAsync(IFormFile file, Guid authId)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(authId);

        //判断用户权限是否有查看数据
        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限!");
        }

        // Validation order sets the error codes: 1 for a missing or empty file, 2 for an oversized
        // file, 3 for a non-xlsx extension, and 9 for any exception while reading or saving.
        if (file == null || file.Length == 0)
        {
            return new ExecuteResponse
            {
                IsSuccess = false, ErrorCode = 1, ErrorMessage = "请选择要上传的文件"
            };
        }

        if (file.Length > _options.MaxFileSize)
        {
            return new ExecuteResponse
            {
                IsSuccess = false, ErrorCode = 2,
                ErrorMessage = $"文件大小不能超过 {_options.MaxFileSize / 1024 / 1024}MB"
            };
        }

        // The extension is lower-cased first, so "Data.XLSX" is accepted while ".xls" or ".csv" is
        // rejected.
        var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
        if (extension != ".xlsx")
        {
            return new ExecuteResponse { IsSuccess = false, ErrorCode = 3, ErrorMessage = "不支持的文件类型" };
        }

        try
        {
            await using var fileStream = new MemoryStream();
            // The upload is buffered fully in memory before ClosedXML opens it as a workbook.
            await file.CopyToAsync(fileStream);

            using var excelFile = new XLWorkbook(fileStream);

            var dataList = await _manger.ImportDataAsync(authorization, excelFile);

            // Imported rows go to the page's single main view: the first view with no parent that
            // is neither data-shared nor a participant view.
            var viewControl = await _viewControlRepository.FirstOrDefaultAsync(a =>
                a.PageDefinitionId == authorization.PageId &&
                a.ParentViewControlId == null &&
                a.IsDataSharedView == false &&
                a.IsParticipantView == false);

            var viewData = new ViewDataDto
            {
                ViewId = viewControl.Id,
                TotalCount = 0,
                BusinessDataList = dataList,
                SubViewDataList = new List<ViewDataDto>()
            };

            // Must run before saving: it assigns Ids to new parent rows and copies them into the
            // child rows' foreign keys, building SubViewDataList so SaveViewDataAsync can then
            // write parents and children together.
            await SaveImportDataAsync(viewData);

            //保存数据
            await SaveViewDataAsync(viewData, authorization);


        }
        catch (Exception ex)
        {
            // Any failure in parsing, mapping or saving is turned into ErrorCode 9 with the
            // exception message instead of propagating to the caller.
            return new ExecuteResponse { IsSuccess = false, ErrorCode = 9, ErrorMessage = ex.Message };
        }

        // A default ExecuteResponse signals success.
        return new ExecuteResponse();
    }

    /// <summary>
    /// 导出Excel模板
    /// </summary>
    public async Task<RemoteDto> ExportTemplateAsync(Guid authId)
    {
        var authorization = await _authorizationDefinitionRepository.GetAsync(authId);


        //判断用户权限是否有查看数据
        if (await _authenticationManager.CheckPageUserAuth(authorization) == false)
        {
            throw new UnauthorizedAccessException("用户没有权限!");
        }

        // The template comes from the import/export manager for this authorization and is saved
        // the same way as a data export.
        var excelFile = await _manger.ExportTemplateAsync(authorization);

        try
        {
            //如果附件子文件夹未创建，则自动创建
            if (!Directory.Exists(_enclosureUrl + "/Excel/" + authorization.Id.ToString()))
            {
                Directory.CreateDirectory(_enclosureUrl + "/Excel/" + authorization.Id.ToString());
            }

            //文件名使用 guid 保存
            var fileName = Guid.NewGuid();

            excelFile.SaveAs(_enclosureUrl + "/Excel/" + authorization.Id.ToString() + "/" +
                             $"{fileName}.xlsx");

            return new RemoteDto
            {
                FileName = $"{fileName}.xlsx",
                FilePath = "/Excel/" + authorization.Id.ToString() + "/" + $"{fileName}.xlsx"
            };
        }
        finally
        {
            excelFile?.Dispose();
        }
    }

    /// <summary>
    /// Converts nested child lists held inside each row (under the sub view's Code) into separate
    /// ViewDataDto entries, recursing so grandchildren are split out the same way.
    /// </summary>
    private async Task SaveImportDataAsync(ViewDataDto viewData)
    {
        var view = await _viewControlRepository.GetAsync(viewData.ViewId);

        // Data-shared sub views are skipped, so nested lists stored under their codes are not
        // turned into saves.
        var subViews = await _viewControlRepository.GetListAsync(a => a.ParentViewControlId == view.Id &&
                                                                     a.IsDataSharedView == false);

        foreach (var item in subViews)
        {
            var subDataList = new List<DynamicData>();

            // Unchanged rows are ignored; only rows that will be inserted, updated or deleted pass
            // their children on.
            var changedDataList = viewData.BusinessDataList.Where(a => a.GetDataStatus() != DataStatus.Unchanged);

            foreach (var data in changedDataList)
            {
                var id = data.GetId();

                // A row without an Id (null or empty guid) gets a fresh one here, so the parent's
                // insert and its children's foreign keys use the same value.
                if (id.GetValueOrDefault() == Guid.Empty)
                {
                    id = Guid.NewGuid();

                    data.SetValue("Id", id);
                }

                // Each changed row is expected to carry its children as a List<DynamicData> under
                // the sub view's Code, the same key GetAllSubViewDataAsync uses when exporting.
                var value = data.GetValue<List<DynamicData>>(item.Code);
                foreach (var sub in value)
                {
                    // Links each child to its parent, e.g. a child in sub view "Lines" with
                    // foreign key "OrderId" receives the parent's Id in that field.
                    sub.SetValue(item.AssociateForeignKeyCode, id);

                    subDataList.Add(sub);
                }
            }

            var subViewData = new ViewDataDto
            {
                ViewId = item.Id,
                BusinessDataList = subDataList,
                SubViewDataList = new List<ViewDataDto>(),
            };

            // Recursion first fills this sub view's own SubViewDataList, so the whole tree is
            // built before it is attached to the parent.
            await SaveImportDataAsync(subViewData);

            viewData.SubViewDataList.Add(subViewData);
        }
    }
    
    /// <summary>
    /// Writes one view's changed rows and then recurses into its sub views, so parent rows are
    /// always written before their children.
    /// </summary>
    private async Task SaveViewDataAsync(ViewDataDto viewData, AuthorizationDefinition authorization)
    {
        // An empty row list, or missing edit rights, skips writing this view but still falls
        // through to its sub views below.
        if (viewData.BusinessDataList.Any())
        {
            if (authorization.IsViewControlEditAuth(viewData.ViewId))
            {
                //更新了数据区域 父试图的编辑权限
                var viewControl = await _viewControlRepository.GetAsync(viewData.ViewId);

                // Data-shared views are not written, and the early return below also skips all of
                // their sub views.
                if (!viewControl.IsDataSharedView)
                {
                    // The table definition and the view's data controls are loaded once and reused
                    // for every row's insert or update.
                    var dataTable = await _dataTableDefinitionRepository.GetAsync(viewControl.DataTableDefinitionId);

                    var dataControls =
                        await _dataControlRepository.GetListAsync(a => a.ViewControlId == viewControl.Id);

                    foreach (var dynamicData in viewData.BusinessDataList)
                    {
                        // Rows in any status other than New, Updated or Delete, such as Unchanged,
                        // are left untouched.
                        switch (dynamicData.GetDataStatus())
                        {
                            case DataStatus.New:
                                var insert = await _authBusinessDataManager.BuildDataInsert(dynamicData, viewControl,
                                    dataTable, dataControls, authorization);

                                await _dynamicDataRepository.InsertData(insert, viewControl.DataSourceId);

                                break;
                            case DataStatus.Updated:

                                var update = await _authBusinessDataManager.BuildDataUpdate(dynamicData, viewControl,
                                    dataTable, dataControls, authorization);

                                await _dynamicDataRepository.UpdateData(update, viewControl.DataSourceId);

                                break;
                            case DataStatus.Delete:
                                // Before deleting a parent row, matching child rows in the sub
                                // view lists are marked Delete; they are then removed when the
                                // recursion below reaches those sub views.
                                if (viewData.SubViewDataList.Any())
                                {
                                    foreach (var subViewData in viewData.SubViewDataList)
                                    {
                                        var subView = await _viewControlRepository.GetAsync(subViewData.ViewId);

                                        // Sub views without a foreign key code cannot be matched
                                        // to this row, so their rows are left as sent.
                                        if (!subView.AssociateForeignKeyCode.IsNullOrEmpty())
                                        {
                                            foreach (var subDynamicData in subViewData.BusinessDataList.Where(a =>
                                                         Guid.Equals(a.GetValue<Guid>(subView.AssociateForeignKeyCode),
                                                             dynamicData.GetId())))
                                            {
                                                subDynamicData.SetDataStatus(DataStatus.Delete);
                                            }
                                        }
                                    }
                                }

                                // Tables that declare a system IsDeleted field get an update
                                // marking the row deleted; other tables get a real DELETE.
                                if (dataTable.DataTableFields.Any(a => a is { Code: "IsDeleted", IsSystemField: true }))
                                {
                                    var softDelete = await _authBusinessDataManager.BuildDataSoftDelete(dynamicData,
                                        viewControl,
                                        dataTable, authorization);

                                    await _dynamicDataRepository.UpdateData(softDelete, viewControl.DataSourceId);
                                }
                                else
                                {
                                    var delete = await _authBusinessDataManager.BuildDataDelete(dynamicData, viewControl,
                                        dataTable, authorization);

                                    await _dynamicDataRepository.DeleteData(delete, viewControl.DataSourceId);
                                }

                                break;
                        }
                    }
                }
                else
                {
                    return;
                }
            }
        }

        // Sub views are processed after this view's rows, including the child rows that a parent
        // delete marked just above.
        if (viewData.SubViewDataList.Any())
        {
            foreach (var subViewData in viewData.SubViewDataList)
            {
                await SaveViewDataAsync(subViewData, authorization);
            }
        }
    }

    /// <summary>
    /// Loads one view's page of rows for QueryPageData and for sub view loading, returning an empty
    /// entry for data-shared views.
    /// </summary>
    private async Task<ViewDataDto> QueryViewDataByViewControlId(GetListViewDataDto input,
        AuthorizationDefinition authorization)
    {
        var viewControl = await _viewControlRepository.GetAsync(input.ViewId);

        if (viewControl.IsDataSharedView)
        {
            return new ViewDataDto { ViewId = viewControl.Id };
        }

        var query = await _authBusinessDataManager.BuildViewDataQuery(input.ViewId, input.FilterConditions,
            input.Sorting, input.SkipCount, input.MaxResultCount, authorization);
        var page = await _dynamicDataRepository.GetAllAsync(query, viewControl.DataSourceId);

        var viewData = new ViewDataDto
        {
            ViewId = viewControl.Id,
            TotalCount = page.TotalCount,
            BusinessDataList = page.DataItems.ToList(),
        };

        // Sub views are only queried when this page has rows, since GetSubViewDataAsync reads the
        // first row's Id.
        if (page.DataItems.Any() && input.IncludeSubData)
        {
            await GetSubViewDataAsync(viewControl.Id, viewData, authorization);
        }

        return viewData;
    }

    /// <summary>
    /// Export counterpart of QueryViewDataByViewControlId: returns the raw rows and, when sub data
    /// is requested, stores child rows inside each parent row instead of in a separate list.
    /// </summary>
    private async Task<List<DynamicData>> GetExportViewData(GetListViewDataDto input,
        AuthorizationDefinition authorization)
    {
        var viewControl = await _viewControlRepository.GetAsync(input.ViewId);

        if (viewControl.IsDataSharedView)
        {
            return new List<DynamicData>();
        }

        var query = await _authBusinessDataManager.BuildViewDataQuery(input.ViewId, input.FilterConditions,
            input.Sorting, input.SkipCount, input.MaxResultCount, authorization);
        var page = await _dynamicDataRepository.GetAllAsync(query, viewControl.DataSourceId);

        if (page.DataItems.Any() && input.IncludeSubData)
        {
            await GetAllSubViewDataAsync(viewControl.Id, page.DataItems, authorization);
        }

        // The same row objects are returned, now carrying any child lists written by
        // GetAllSubViewDataAsync.
        return page.DataItems;
    }

    /// <summary>
    /// For export, fetches every child row of all given parent rows in one query per sub view and
    /// attaches each parent's children to it under the sub view's Code.
    /// </summary>
    private async Task GetAllSubViewDataAsync(Guid parentViewId, List<DynamicData> parentViewData,
        AuthorizationDefinition authorization)
    {
        var subViews =
            await _viewControlRepository.GetListAsync(x =>
                x.ParentViewControlId == parentViewId && x.IsDataSharedView == false);

        foreach (var subView in subViews.Where(x => authorization.IsViewControlReadAuth(x.Id)))
        {
            var subViewDataInput = new GetListViewDataDto
            {
                ViewId = subView.Id,
                IncludeSubData = true,
                MaxResultCount = int.MaxValue,
                SkipCount = 0,
                FilterConditions = new List<FilterCondition>
                {
                    new()
                    {
                        FilterId = subView.Id,
                        JoinConditionMethod = JoinConditionMethod.None,
                        LeftBracket = "",
                        TableFieldType = TableFieldType.Relevance,
                        LeftConditionMethod = JoinConditionMethod.None,
                        Key = $"<{subView.Title}>.<{subView.AssociateForeignKeyTitle}>",
                        JudgmentMethod = JudgmentMethod.ContainedIn,
                        Value = $"({parentViewData.Select(a => $"'{a.GetValue<Guid>("Id")}'").JoinAsString(",")})",
                        RightBracket = "",
                        LinkCondition = LinkCondition.And,
                        SortNo = 1
                    }
                }
            };

            var subViewData = await GetExportViewData(subViewDataInput, authorization);

            await GetAllSubViewDataAsync(subView.Id, subViewData, authorization);

            //赋值给父级视图
            foreach (var dynamicData in parentViewData)
            {
                // Rows are grouped by comparing the foreign key with each parent's Id; a parent
                // with no children gets an empty list rather than no value.
                var dataList = subViewData.Where(a =>
                    Guid.Equals(a.GetValue<Guid>(subView.AssociateForeignKeyCode), dynamicData.GetId())).ToList();

                dynamicData.SetValue(subView.Code, dataList);
            }
        }
    }

    /// <summary>
    /// Adds one ViewDataDto per readable, non-shared sub view to the parent's SubViewDataList, each
    /// limited to the sub view's RowCount and recursing through QueryViewDataByViewControlId.
    /// </summary>
    private async Task GetSubViewDataAsync(Guid parentViewId, ViewDataDto parentViewData,
        AuthorizationDefinition authorization)
    {
        // 关联的试图
        var subViews =
            await _viewControlRepository.GetListAsync(x =>
                x.ParentViewControlId == parentViewId && x.IsDataSharedView == false);

        foreach (var subView in subViews.Where(x => authorization.IsViewControlReadAuth(x.Id)))
        {
            var subViewDataInput = new GetListViewDataDto
            {
                ViewId = subView.Id,
                IncludeSubData = true,
                MaxResultCount = subView.RowCount,
                SkipCount = 0,
                FilterConditions = new List<FilterCondition>
                {
                    new()
                    {
                        FilterId = subView.Id,
                        JoinConditionMethod = JoinConditionMethod.InnerJoin,
                        LeftBracket = "",
                        TableFieldType = TableFieldType.Relevance,
                        LeftConditionMethod = JoinConditionMethod.None,
                        Key = $"<{subView.Title}>.<{subView.AssociateForeignKeyTitle}>",
                        JudgmentMethod = JudgmentMethod.EqualTo,
                        Value = $"{parentViewData.BusinessDataList.First().GetValue<Guid>("Id")}",
                        RightBracket = "",
                        LinkCondition = LinkCondition.And,
                        SortNo = 1
                    }
                }
            };

            var subViewData = await QueryViewDataByViewControlId(subViewDataInput, authorization);
            // Entries are added in the order the repository returns the sub views.
            parentViewData.SubViewDataList.Add(subViewData);
        }
    }
}
