/*
 * Print contract: both methods take a print definition id and a business row id and return a
 * generated file descriptor. By name, the second method produces a PDF.
 */
using MideMex.MidaLia.BusinessBase;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.PrintManagers;

/// <summary>以打印定义 Id 打印一行业务数据</summary>
public class GetPrintDto
{
    public Guid Id { get; set; }

    public Guid BusinessDataId { get; set; }
}

public interface ITemplatePrintAppService : IApplicationService
{
    Task<RemoteDto> GetTemplatePrintAsync(GetPrintDto input);

    Task<RemoteDto> GetTemplatePrintToPdfAsync(GetPrintDto input);
}
