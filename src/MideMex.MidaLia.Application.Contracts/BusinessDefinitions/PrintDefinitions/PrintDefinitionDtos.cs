using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions;

public class CreateOrUpdatePrintDefinitionDto
{
    public string Title { get; set; }
    public Guid PageId { get; set; }
}

public class PrintDefinitionDto : CreateOrUpdatePrintDefinitionDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class OutPrintDefinitionDto : PrintDefinitionDto
{
}

public class GetListPrintDefinitionDto : PagedAndSortedResultRequestDto
{
    public string Title { get; set; }
    public Guid? PageId { get; set; }
}

public interface IPrintDefinitionAppService : IApplicationService
{
    Task<OutPrintDefinitionDto> GetAsync(Guid id);
    Task<PagedResultDto<PrintDefinitionDto>> GetListAsync(GetListPrintDefinitionDto input);
    Task<OutPrintDefinitionDto> CreateAsync(CreateOrUpdatePrintDefinitionDto input);
    Task<OutPrintDefinitionDto> UpdateAsync(Guid id, CreateOrUpdatePrintDefinitionDto input);
    Task DeleteAsync(Guid id);
}
