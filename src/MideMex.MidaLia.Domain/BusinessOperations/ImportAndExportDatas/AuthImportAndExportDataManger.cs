using System.Globalization;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.BusinessOperations.ImportAndExportDatas;

/// <summary>
/// 授权页面数据的 Excel：主视图与各子视图各一个工作表（以视图编码命名），首行为列标题；
/// 列为 Id、子视图的外键（上级行的 Id）及数据控件。导出只含可读的子视图
/// </summary>
public class AuthImportAndExportDataManger : DomainService
{
    private readonly IReadOnlyRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IReadOnlyRepository<DataControl, Guid> _dataControlRepository;

    public AuthImportAndExportDataManger(IReadOnlyRepository<ViewControl, Guid> viewControlRepository,
        IReadOnlyRepository<DataControl, Guid> dataControlRepository)
    {
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
    }

    /// <summary>主视图的行（子视图的行在行中以子视图编码为键）写入工作簿</summary>
    public async Task<XLWorkbook> ExportDataAsync(AuthorizationDefinition authorization, List<DynamicData> dates)
    {
        var workbook = new XLWorkbook();
        await WriteAsync(workbook, await MainViewAsync(authorization), dates, authorization);
        return workbook;
    }

    public Task<XLWorkbook> ExportTemplateAsync(AuthorizationDefinition authorization) =>
        ExportDataAsync(authorization, new List<DynamicData>());

    /// <summary>读出主视图的新行，子视图的行挂在上级行的子视图编码下</summary>
    public async Task<List<DynamicData>> ImportDataAsync(AuthorizationDefinition authorization, XLWorkbook excelFile) =>
        (await ReadAsync(excelFile, await MainViewAsync(authorization))).Values.SelectMany(a => a).ToList();

    private async Task WriteAsync(XLWorkbook workbook, ViewControl view, List<DynamicData> dates, AuthorizationDefinition authorization)
    {
        var columns = await ColumnsAsync(view);
        var sheet = workbook.AddWorksheet(view.Code);
        for (var c = 0; c < columns.Count; c++)
        {
            sheet.Cell(1, c + 1).Value = columns[c].Title;
            for (var r = 0; r < dates.Count; r++)
            {
                var value = dates[r].GetValueOrDefault(columns[c].Code);
                sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(value is Guid ? value.ToString() : value, CultureInfo.InvariantCulture);
            }
        }

        foreach (var subView in (await SubViewsAsync(view)).Where(a => authorization.IsViewControlReadAuth(a.Id)))
            await WriteAsync(workbook, subView, dates.SelectMany(a => a.GetValue<List<DynamicData>>(subView.Code) ?? new()).ToList(), authorization);
    }

    /// <summary>按上级行的 Id 分组的行</summary>
    private async Task<Dictionary<string, List<DynamicData>>> ReadAsync(XLWorkbook workbook, ViewControl view)
    {
        var columns = await ColumnsAsync(view);
        var rows = new List<(string Id, string ParentId, DynamicData Data)>();
        if (workbook.TryGetWorksheet(view.Code, out var sheet))
        {
            var headers = sheet.Row(1).CellsUsed().Select(a => (a.Address.ColumnNumber, columns.FirstOrDefault(c => c.Title == a.GetString()).Code))
                .Where(a => a.Code != null).ToList();
            foreach (var row in sheet.RowsUsed().Skip(1))
            {
                var data = new DynamicData();
                foreach (var (column, code) in headers.Where(a => !row.Cell(a.ColumnNumber).IsEmpty()))
                    data[code] = row.Cell(column).Value.ToString(CultureInfo.InvariantCulture);
                data.Remove("Id", out var id);
                data.Remove(view.AssociateForeignKeyCode ?? "", out var parentId);
                data.SetDataStatus(DataStatus.New);
                rows.Add((id?.ToString(), parentId?.ToString(), data));
            }
        }

        foreach (var subView in await SubViewsAsync(view))
        {
            var subRows = await ReadAsync(workbook, subView);
            foreach (var row in rows)
                row.Data.SetValue(subView.Code, row.Id != null && subRows.TryGetValue(row.Id, out var list) ? list : new List<DynamicData>());
        }

        return rows.GroupBy(a => a.ParentId ?? "").ToDictionary(a => a.Key, a => a.Select(r => r.Data).ToList());
    }

    private async Task<ViewControl> MainViewAsync(AuthorizationDefinition authorization) =>
        (await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == authorization.PageId && a.ParentViewControlId == null &&
                                                        !a.IsDataSharedView && !a.IsParticipantView)).OrderBy(a => a.SortNo).First();

    private async Task<List<ViewControl>> SubViewsAsync(ViewControl view) =>
        (await _viewControlRepository.GetListAsync(a => a.ParentViewControlId == view.Id && !a.IsDataSharedView)).OrderBy(a => a.SortNo).ToList();

    private async Task<List<(string Code, string Title)>> ColumnsAsync(ViewControl view)
    {
        var columns = new List<(string Code, string Title)> { ("Id", "Id") };
        if (view.ParentViewControlId.HasValue && !view.AssociateForeignKeyCode.IsNullOrEmpty())
            columns.Add((view.AssociateForeignKeyCode, view.AssociateForeignKeyTitle ?? view.AssociateForeignKeyCode));
        columns.AddRange((await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id)).OrderBy(a => a.SortNo)
            .Select(a => (a.Code, a.Title)).Where(a => columns.All(c => c.Code != a.Code)));
        return columns;
    }
}
