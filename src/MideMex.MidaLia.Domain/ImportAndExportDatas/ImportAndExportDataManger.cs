/*
 * Moves page data between DynamicData rows and Excel workbooks, recursing from the page's main
 * view into each sub view and then into their sub views. Export writes one sheet per view, named
 * after the view's Code: field titles go in row 1 and values start at row 2. Sub-view rows of all
 * parents are flattened into one sheet. Import reads the sheets back in the same order and
 * re-nests each sub-view row under the parent whose Id equals the row's foreign-key value.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;

namespace MideMex.MidaLia.BusinessOperations.ImportAndExportDatas;

/// <summary>
/// 页面数据与 Excel：主视图及各子视图各一个工作表（名为视图 Code），首行为字段标题，
/// 子视图的行以外键列对应上级行的 Id 列
/// </summary>
public class ImportAndExportDataManger : DomainService
{
    private readonly BusinessDataManager _businessDataManager;

    public ImportAndExportDataManger(BusinessDataManager businessDataManager)
    {
        _businessDataManager = businessDataManager;
    }

    /// <summary>
    /// A template is an export with no rows, so every sheet gets only its header row.
    /// </summary>
    public Task<XLWorkbook> ExportTemplateAsync(Guid pageId) => ExportDataAsync(pageId, new List<DynamicData>());

    public async Task<XLWorkbook> ExportDataAsync(Guid pageId, List<DynamicData> dataList)
    {
        var workbook = new XLWorkbook();
        await WriteSheetAsync(workbook, await _businessDataManager.GetMainViewAsync(pageId), dataList);
        return workbook;
    }

    /// <summary>读出的行均为新增（DataStatus.New），子视图的行以子视图 Code 为键挂在上级行上</summary>
    public async Task<List<DynamicData>> ImportDataAsync(Guid pageId, XLWorkbook workbook) =>
        await ReadSheetAsync(workbook, await _businessDataManager.GetMainViewAsync(pageId));

    private async Task WriteSheetAsync(XLWorkbook workbook, ViewControl view, List<DynamicData> dataList)
    {
        var fields = await _businessDataManager.GetViewFieldsAsync(view);
        var sheet = workbook.Worksheets.Add(view.Code);
        for (var column = 0; column < fields.Count; column++)
        {
            // Column order follows GetViewFieldsAsync; each value is looked up by field Code, and
            // the title goes in the header.
            sheet.Cell(1, column + 1).Value = fields[column].Title;
            for (var row = 0; row < dataList.Count; row++)
                sheet.Cell(row + 2, column + 1).Value = XLCellValue.FromObject(dataList[row].GetValueOrDefault(fields[column].Code));
        }

        foreach (var subView in await _businessDataManager.GetSubViewsAsync(view.Id))
            await WriteSheetAsync(workbook, subView, dataList.SelectMany(a => a.GetValue<List<DynamicData>>(subView.Code) ?? new()).ToList());
    }

    private async Task<List<DynamicData>> ReadSheetAsync(XLWorkbook workbook, ViewControl view)
    {
        var fields = await _businessDataManager.GetViewFieldsAsync(view);
        var sheet = workbook.Worksheet(view.Code);
        // Header cells map to fields by exact title; a header title matching no field makes First
        // throw, and if titles repeat the first matching field wins.
        var columns = sheet.Row(1).CellsUsed().Select(c => (c.Address.ColumnNumber, fields.First(f => f.Title == c.GetString()).Code)).ToList();
        // Skip(1) drops the first used row, the header.
        var dataList = sheet.RowsUsed().Skip(1).Select(row =>
        {
            var data = new DynamicData();
            foreach (var (column, code) in columns)
                data.SetValue<object>(code, row.Cell(column).IsEmpty() ? null : row.Cell(column).Value.IsNumber ? row.Cell(column).Value.GetNumber() : row.Cell(column).GetString());
            // Every imported row is marked new, including rows that carry an Id.
            data.SetDataStatus(DataStatus.New);
            return data;
        }).ToList();

        foreach (var subView in await _businessDataManager.GetSubViewsAsync(view.Id))
        {
            var subDataList = await ReadSheetAsync(workbook, subView);
            foreach (var data in dataList)
                data.SetValue(subView.Code, subDataList.Where(a => data.GetValue<string>("Id") != null && Equals(a.GetValue<string>(subView.AssociateForeignKeyCode), data.GetValue<string>("Id"))).ToList());
        }

        return dataList;
    }
}
