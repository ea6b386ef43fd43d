using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;

namespace MideMex.MidaLia.BusinessOperations.ImportAndExportDatas;

/// <summary>
/// 授权定义所在页面（PageId）的数据与 Excel，工作簿格式同 ImportAndExportDataManger
/// </summary>
public class AuthImportAndExportDataManger : DomainService
{
    private readonly ImportAndExportDataManger _manger;

    public AuthImportAndExportDataManger(ImportAndExportDataManger manger)
    {
        _manger = manger;
    }

    /// <summary>
    /// A missing PageId becomes Guid.Empty and is passed on unchanged. The same applies to the
    /// template and import calls below.
    /// </summary>
    public Task<XLWorkbook> ExportDataAsync(AuthorizationDefinition authorization, List<DynamicData> dataList) =>
        _manger.ExportDataAsync(authorization.PageId.GetValueOrDefault(), dataList);

    public Task<XLWorkbook> ExportTemplateAsync(AuthorizationDefinition authorization) =>
        _manger.ExportTemplateAsync(authorization.PageId.GetValueOrDefault());

    /// <summary>导入的行都是新行：去掉文件中的 Id（保存时取新 Id，子视图的行随上级行取外键）</summary>
    public async Task<List<DynamicData>> ImportDataAsync(AuthorizationDefinition authorization, XLWorkbook excelFile)
    {
        var dataList = await _manger.ImportDataAsync(authorization.PageId.GetValueOrDefault(), excelFile);
        RemoveIds(dataList);
        return dataList;
    }

    /// <summary>
    /// This is recursive. Any value that is a List&lt;DynamicData&gt; holds a sub-view's rows, and
    /// their Ids are removed as well, at every depth.
    /// </summary>
    private static void RemoveIds(List<DynamicData> dataList)
    {
        foreach (var data in dataList)
        {
            data.Remove("Id");
            foreach (var subDataList in data.Values.OfType<List<DynamicData>>()) RemoveIds(subDataList);
        }
    }
}
