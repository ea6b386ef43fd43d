/*
 * Fills a print definition's Excel template with one main-view row and its sub-view rows. The
 * template is the newest attachment whose key is the print definition Id. Views are found by
 * title, and each placeholder's field is matched by title or code in the view's table definition.
 * Worksheet rows are handled bottom-up. A row holding a sub-view placeholder is copied down once
 * per sub-view row, and every placeholder is replaced by the matching value, typed when it fills
 * the whole cell and as text otherwise.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using MideMex.MidaLia.BusinessBase.Enclosures;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PrintDefinitions;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;

namespace MideMex.MidaLia.BusinessOperations.PrintManagers;

/// <summary>
/// 模板打印：打印定义的 Excel 模板是以打印定义 Id 为关联 key 的附件（取最新一个）。
/// 模板单元格以 &lt;视图标题&gt;.&lt;字段标题或编码&gt; 指明字段；含子视图字段的行按子视图的行数逐行展开
/// </summary>
public class PrintManager : DomainService
{
    /// <summary>
    /// Group 1 is the view title and group 2 the field title or code; neither may contain angle
    /// brackets.
    /// </summary>
    private static readonly Regex FieldPattern = new(@"<([^<>]+)>\.<([^<>]+)>");
    private readonly IRepository<PrintDefinition, Guid> _printDefinitionRepository;
    private readonly IRepository<Enclosure, Guid> _enclosureRepository;
    private readonly IRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    private readonly BusinessDataManager _businessDataManager;

    public PrintManager(IRepository<PrintDefinition, Guid> printDefinitionRepository, IRepository<Enclosure, Guid> enclosureRepository,
        IRepository<DataTableDefinition, Guid> dataTableDefinitionRepository, BusinessDataManager businessDataManager)
    {
        _printDefinitionRepository = printDefinitionRepository;
        _enclosureRepository = enclosureRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _businessDataManager = businessDataManager;
    }

    /// <summary>以页面主视图的一行（含子视图的行）填充模板</summary>
    public async Task<XLWorkbook> TemplateParsingAsync(Guid printId, DynamicData data)
    {
        var print = await _printDefinitionRepository.GetAsync(printId);
        // Newest attachment by creation time; with none the user gets an error.
        var template = (await _enclosureRepository.GetListAsync(a => a.AssociatedKey == printId)).MaxBy(a => a.CreationTime)
                       ?? throw new UserFriendlyException("打印模板不存在");
        var main = await _businessDataManager.GetMainViewAsync(print.PageId);
        var views = new Dictionary<string, (Guid ViewId, string Code, List<DataTableField> Fields)>();
        // Keyed by view title with the main view first, so a later view with the same title
        // overwrites an earlier one; only direct sub views of the main view are included.
        foreach (var view in (await _businessDataManager.GetSubViewsAsync(main.Id)).Prepend(main))
            views[view.Title] = (view.Id, view.Code, (await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId)).DataTableFields);

        // Template path is taken as relative to the application base directory.
        var workbook = new XLWorkbook(AppDomain.CurrentDomain.BaseDirectory + template.EnclosurePath);
        // Going bottom-up, and materializing the list first, means rows inserted below a row never
        // shift rows still waiting to be processed, which all lie above it.
        foreach (var row in workbook.Worksheets.SelectMany(a => a.RowsUsed().Reverse()).ToList())
        {
            var cells = row.CellsUsed().Select(c => (c.Address.ColumnNumber, Text: c.GetString())).Where(c => FieldPattern.IsMatch(c.Text)).ToList();
            // The first known sub view referenced in the row drives the expansion; unknown titles
            // give a default tuple whose Code is null and are skipped.
            var subView = cells.SelectMany(c => FieldPattern.Matches(c.Text)).Select(m => views.GetValueOrDefault(m.Groups[1].Value))
                .FirstOrDefault(v => v.Code != null && v.ViewId != main.Id);
            var subDataList = subView.Code == null ? new List<DynamicData>() : data.GetValue<List<DynamicData>>(subView.Code) ?? new();
            // n sub rows need n-1 new rows, e.g. 3 rows insert 2, and the i-th one is written at
            // RowNumber()+i.
            if (subDataList.Count > 1) row.InsertRowsBelow(subDataList.Count - 1);
            // Runs at least once, so rows with main fields only, or an empty sub view, are still
            // filled.
            for (var i = 0; i < Math.Max(subDataList.Count, 1); i++)
            {
                foreach (var (column, text) in cells)
                {
                    object Value(Match m)
                    {
                        var (viewId, _, fields) = views.GetValueOrDefault(m.Groups[1].Value);
                        var field = fields?.FirstOrDefault(f => f.Title == m.Groups[2].Value || f.Code == m.Groups[2].Value);
                        // Main-view fields read from data, sub-view fields from the i-th sub row;
                        // an unknown view or field, or a missing row, gives null.
                        return field == null ? null : (viewId == main.Id ? data : subDataList.ElementAtOrDefault(i))?.GetValueOrDefault(field.Code);
                    }

                    var match = FieldPattern.Match(text);
                    // A placeholder filling the whole cell keeps the value's type; in mixed text
                    // each one is replaced by its invariant-culture string, with null becoming
                    // empty text.
                    row.Worksheet.Cell(row.RowNumber() + i, column).Value = match.Value == text
                        ? XLCellValue.FromObject(Value(match))
                        : FieldPattern.Replace(text, m => Convert.ToString(Value(m), CultureInfo.InvariantCulture));
                }
            }
        }

        return workbook;
    }
}
