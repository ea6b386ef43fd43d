/*
 * Moves page data between the database and Excel workbooks stored under the application base
 * directory. Export reads all rows of a page, has ImportAndExportDataManger build the workbook,
 * and writes it to Excel/{pageId}/{new guid}.xlsx. Template export uses the same file layout
 * without reading data. Import checks the upload, opens it as a workbook, converts it to rows and
 * saves them for the page, reporting failures through an ExecuteResponse error code rather than an
 * exception.
 */
using Microsoft.AspNetCore.Http;
using MideMex.MidaLia.BusinessBase;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.PrintManagers;


namespace MideMex.MidaLia.BusinessOperations.ImportAndExportDatas;

public class ImportAndExportDataAppService:MidaLiaAppService,IImportAndExportDataAppService
{

    private readonly FileStorageOptions _options;
    private readonly ImportAndExportDataManger _manger;
    private readonly DynamicDataManager _dynamicDataManager;
    /// <summary>
    /// Root for generated files; the returned FilePath leaves it out, so callers get a path
    /// relative to the base directory.
    /// </summary>
    private string enclosureUrl = AppDomain.CurrentDomain.BaseDirectory;
    public ImportAndExportDataAppService(ImportAndExportDataManger manger, DynamicDataManager dynamicDataManager, IOptions<FileStorageOptions> options)
    {
        _manger = manger;
        _dynamicDataManager = dynamicDataManager;
        _options = options.Value;
    }
    public async Task<RemoteDto> ExportDataAsync(Guid pageId)
    {
        // Empty filters and sorting with skip 0 and take int.MaxValue export every row of the
        // page.
        var dynamicDatas = await _dynamicDataManager.GetPageListAsync(pageId, new List<FilterCondition>(), new List<SortingItem>(), 0, int.MaxValue);
        using var workbook = await _manger.ExportDataAsync(pageId, dynamicDatas);
        
        if (!Directory.Exists(enclosureUrl + "/Excel/" + pageId.ToString()))
        {
            Directory.CreateDirectory(enclosureUrl + "/Excel/" + pageId.ToString());
        }
        // A fresh guid per export keeps repeated exports of one page from overwriting each other.
        var guid = Guid.NewGuid();
        workbook.SaveAs(enclosureUrl + "/Excel/" + pageId.ToString() + "/" + $"{guid}.xlsx");

        return new RemoteDto()
        {
            FileName = $"{guid}.xlsx",
            FilePath = "/Excel/" + pageId.ToString() + "/" + $"{guid}.xlsx"
        };
    }

    public async Task<ExecuteResponse> ImportDataAsync(IFormFile file,Guid pageId)
    {
        // Checks run in order and return code 1 for a missing or empty file, 2 for a file over
        // MaxFileSize, 3 for any extension other than .xlsx, and 9 for any exception while parsing
        // or saving; success is a default ExecuteResponse.
        if (file == null || file.Length == 0)
        {
            return new ExecuteResponse() { IsSuccess = false, ErrorCode = 1, ErrorMessage = "请选择要上传的文件" };
        }
        if (file.Length > _options.MaxFileSize)
        {
            // The limit is shown in whole megabytes through integer division, e.g. 10485760 bytes
            // shows as 10.
            return new ExecuteResponse() { IsSuccess = false, ErrorCode = 2, ErrorMessage = $"文件大小不能超过 {_options.MaxFileSize / 1024 / 1024}MB" };
        }
        var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
        if (extension!= ".xlsx")
        {
            return new ExecuteResponse() { IsSuccess = false, ErrorCode = 3, ErrorMessage = "不支持的文件类型" };
        }
        try
        {
            using (var fileStream = new MemoryStream())
            {
                await file.CopyToAsync(fileStream);
                using (var excelFile = new XLWorkbook(fileStream))
                {
                    var list = await _manger.ImportDataAsync(pageId, excelFile);
                    // Rows are saved only after the whole workbook has been converted, so a
                    // conversion error stores nothing.
                    await _dynamicDataManager.SavePageAsync(pageId, list);
                }
            }
        }
        catch (Exception ex)
        {
            return new ExecuteResponse() { IsSuccess = false,ErrorCode=9, ErrorMessage =ex.Message};
        }
          
        return new ExecuteResponse();
    }

    public async Task<RemoteDto> ExportTemplateAsync(Guid pageId)
    {
        using (var workbook = await _manger.ExportTemplateAsync(pageId))
        {
            if (!Directory.Exists(enclosureUrl + "/Excel/" + pageId.ToString()))
            {
                Directory.CreateDirectory(enclosureUrl + "/Excel/" + pageId.ToString());
            }
            var guid = Guid.NewGuid();
            workbook.SaveAs(enclosureUrl + "/Excel/" + pageId.ToString() + "/" + $"{guid}.xlsx");

            return new RemoteDto()
            {
                FileName = $"{guid}.xlsx",
                FilePath = "/Excel/" + pageId.ToString() + "/" + $"{guid}.xlsx"
            };
        }
    }
}
