using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.UserPortals;

public class CreateOrUpdateUserPortalDto
{
    public string Title { get; set; }
    public string Describe { get; set; }
}

public class UserPortalDto : CreateOrUpdateUserPortalDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class GetListUserPortalDto : PagedAndSortedResultRequestDto
{
    /// <summary>标题或描述</summary>
    public string Title { get; set; }
}

public interface IUserPortalAppService : IApplicationService
{
    Task<UserPortalDto> GetAsync(Guid id);
    Task<PagedResultDto<UserPortalDto>> GetListAsync(GetListUserPortalDto input);
    Task<UserPortalDto> CreateAsync(CreateOrUpdateUserPortalDto input);
    Task<UserPortalDto> UpdateAsync(Guid id, CreateOrUpdateUserPortalDto input);
    Task DeleteAsync(Guid id);
}
