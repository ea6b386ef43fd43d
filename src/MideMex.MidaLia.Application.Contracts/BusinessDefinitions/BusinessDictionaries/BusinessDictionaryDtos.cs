using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessDictionaries;

public class BusinessDictionaryItemDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public string Value { get; set; }
}

public class CreateOrUpdateBusinessDictionaryDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public List<BusinessDictionaryItemDto> Items { get; set; } = new();
}

public class BusinessDictionaryDto : CreateOrUpdateBusinessDictionaryDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class OutBusinessDictionaryDto : BusinessDictionaryDto
{
}

public class GetListBusinessDictionaryDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
}

public interface IBusinessDictionaryAppService : IApplicationService
{
    Task<OutBusinessDictionaryDto> GetAsync(Guid id);
    Task<PagedResultDto<BusinessDictionaryDto>> GetListAsync(GetListBusinessDictionaryDto input);
    Task<OutBusinessDictionaryDto> CreateAsync(CreateOrUpdateBusinessDictionaryDto input);
    Task<OutBusinessDictionaryDto> UpdateAsync(Guid id, CreateOrUpdateBusinessDictionaryDto input);
    Task DeleteAsync(Guid id);
}
