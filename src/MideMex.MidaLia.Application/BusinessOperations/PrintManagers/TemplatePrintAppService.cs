/*
 * Produces printable documents for one business record from a print definition. The Excel step
 * loads the definition, reads the record from the definition's page, fills the template through
 * PrintManager, and saves the workbook as Excel/{pageId}/{recordId}.xlsx under the base directory.
 * The PDF step first runs the Excel step, then converts that workbook with PdfHelperManager into
 * Pdf/{printId}/{businessDataId}.pdf. Both steps return a file name and a path relative to the
 * base directory.
 */
using MideMex.MidaLia.BusinessBase.PdfHelper;
using MideMex.MidaLia.BusinessDefinitions.PrintDefinitions;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;


namespace MideMex.MidaLia.BusinessOperations.PrintManagers;

public class TemplatePrintAppService : MidaLiaAppService, ITemplatePrintAppService
{
    private readonly PrintManager _printManager;
    private readonly BusinessDataManager _businessDataManager;
    private readonly IRepository<PrintDefinition, Guid> _printDefinitionRepository;
    private readonly FileStorageOptions _options;
    private readonly PdfHelperManager _pdfHelperManager;
    private string enclosureUrl = AppDomain.CurrentDomain.BaseDirectory;
    public TemplatePrintAppService(PrintManager printManager, BusinessDataManager businessDataManager,
        IRepository<PrintDefinition, Guid> printDefinitionRepository, IOptions<FileStorageOptions> options, PdfHelperManager pdfHelperManager)
    {
        _printManager = printManager;
        _businessDataManager = businessDataManager;
        _printDefinitionRepository = printDefinitionRepository;
        _pdfHelperManager = pdfHelperManager;
        _options = options.Value;
    }
    public async Task<RemoteDto> GetTemplatePrintAsync(GetPrintDto input)
    {
        // Any failure in loading, filling or saving is logged with its details and replaced by a
        // UserFriendlyException, so callers never see the underlying exception type.
        try
        {
            var print = await _printDefinitionRepository.GetAsync(input.Id);
            var data = await _businessDataManager.GetAsync(print.PageId, input.BusinessDataId);
            using var excelFile = await _printManager.TemplateParsingAsync(print.Id, data);
            if (!Directory.Exists(enclosureUrl + "/Excel/" + print.PageId.ToString()))
            {
                Directory.CreateDirectory(enclosureUrl + "/Excel/" + print.PageId.ToString());
            }
            // The file is named after the record id, so printing the same record again with any
            // definition of the same page overwrites the earlier file.
            excelFile.SaveAs(enclosureUrl + "/Excel/" + print.PageId.ToString() + "/" + $"{data.GetId()}.xlsx");

            return new RemoteDto()
            {
                FileName = $"{data.GetId()}.xlsx",
                FilePath= "/Excel/" + print.PageId.ToString() + "/" + $"{data.GetId()}.xlsx"
            };
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "模板生成失败");
            throw new UserFriendlyException("文件生成失败，请检查模板配置");
        }
        
        
    }

    public async  Task<RemoteDto>GetTemplatePrintToPdfAsync(GetPrintDto input)
    {
        var fileDto=await GetTemplatePrintAsync(input);

        string outputFilePath = Path.Combine(enclosureUrl,"Pdf", input.Id.ToString());
        // 确保路径以路径分隔符结尾
        if (!outputFilePath.EndsWith(Path.DirectorySeparatorChar))
        {
            outputFilePath += Path.DirectorySeparatorChar;
        }
        // Leading separators are stripped from the relative path so Path.Combine appends it to the
        // base directory instead of treating it as a rooted path.
        var filePath = fileDto.FilePath.TrimStart('/', '\\');
        filePath = Path.Combine(enclosureUrl, filePath);
        if (!Directory.Exists(outputFilePath))
        {
            Directory.CreateDirectory(outputFilePath);
        }
        filePath = Path.GetFullPath(new Uri(filePath).LocalPath);
        outputFilePath = Path.Combine(outputFilePath, $"{input.BusinessDataId}.pdf");
        _pdfHelperManager.GeneratePdf(filePath, outputFilePath);
        return new RemoteDto()
        {
            FileName = $"{input.BusinessDataId}.pdf",
            FilePath = "/Pdf/" + input.Id.ToString() + "/" + $"{input.BusinessDataId}.pdf"
        };
    }
}
