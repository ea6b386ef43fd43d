/*
 * Describes page functions by name, type and text; the service lists them synchronously,
 * optionally for one function type.
 */
using Volo.Abp.Application.Services;
using MideMex.MidaLia.Functions;

namespace MideMex.MidaLia.BusinessDefinitions.Functions;

public class PageFunctionDto
{
    public string FunctionName { get; set; }
    public FunctionType FunctionType { get; set; }
    public string Describe { get; set; }
}

public interface IFunctionAppService : IApplicationService
{
    List<PageFunctionDto> GetPageFunctions(FunctionType? functionType);
}
