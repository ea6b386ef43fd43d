/*
 * Plain CRUD contract for application modules, each holding a title and a sort number. Create and
 * update share one input DTO. Listing uses ABP's paged and sorted request with no extra filters.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

public class ApplicationModuleDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public int SortNo { get; set; }
}

public class CreateOrUpdateApplicationModuleDto
{
    public string Title { get; set; }
    public int SortNo { get; set; }
}

/// <summary>
/// Adds no filters; only the paging and sorting inherited from the ABP base apply.
/// </summary>
public class GetListApplicationModuleDto : PagedAndSortedResultRequestDto
{
}

public interface IApplicationModuleAppService : IApplicationService
{
    Task<ApplicationModuleDto> GetAsync(Guid id);
    Task<PagedResultDto<ApplicationModuleDto>> GetListAsync(GetListApplicationModuleDto input);
    Task<ApplicationModuleDto> CreateAsync(CreateOrUpdateApplicationModuleDto input);
    Task<ApplicationModuleDto> UpdateAsync(Guid id, CreateOrUpdateApplicationModuleDto input);
    Task DeleteAsync(Guid id);
}
