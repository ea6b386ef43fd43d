/*
 * Page-level export, import and template download. Exports return a descriptor of the generated
 * file. Import takes an uploaded file and returns success or error details.
 */
using Microsoft.AspNetCore.Http;
using MideMex.MidaLia.BusinessBase;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.ImportAndExportDatas;

public interface IImportAndExportDataAppService : IApplicationService
{
    Task<RemoteDto> ExportDataAsync(Guid pageId);

    Task<ExecuteResponse> ImportDataAsync(IFormFile file, Guid pageId);

    Task<RemoteDto> ExportTemplateAsync(Guid pageId);
}
