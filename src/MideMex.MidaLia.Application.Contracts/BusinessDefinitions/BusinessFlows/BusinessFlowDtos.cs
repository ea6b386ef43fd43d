using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessFlows;

public class CreateOrUpdateBusinessFlowDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public string Describe { get; set; }
}

public class BusinessFlowDto : CreateOrUpdateBusinessFlowDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class GetListBusinessFlowDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }

    /// <summary>标题或描述</summary>
    public string Title { get; set; }
}

public interface IBusinessFlowAppService : IApplicationService
{
    Task<BusinessFlowDto> GetAsync(Guid id);
    Task<PagedResultDto<BusinessFlowDto>> GetListAsync(GetListBusinessFlowDto input);
    Task<BusinessFlowDto> CreateAsync(CreateOrUpdateBusinessFlowDto input);
    Task<BusinessFlowDto> UpdateAsync(Guid id, CreateOrUpdateBusinessFlowDto input);
    Task DeleteAsync(Guid id);
}
