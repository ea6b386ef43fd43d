using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners;

public class ControlParameterDto : EntityDto<Guid>
{
    public string Name { get; set; }
    public string Value { get; set; }
}

public class CreateOrUpdateControlDesignerDto
{
    public string Title { get; set; }
    public List<ControlParameterDto> ControlParameters { get; set; } = new();
}

public class ControlDesignerDto : EntityDto<Guid>
{
    public string Title { get; set; }
}

public class OutControlDesignerDto : ControlDesignerDto
{
    public List<ControlParameterDto> ControlParameters { get; set; }
}

public class GetListControlDesignerDto : PagedAndSortedResultRequestDto
{
    public string Title { get; set; }
}

public interface IControlDesignerAppService : IApplicationService
{
    Task<OutControlDesignerDto> GetAsync(Guid id);
    Task<PagedResultDto<ControlDesignerDto>> GetListAsync(GetListControlDesignerDto input);
    Task<OutControlDesignerDto> CreateAsync(CreateOrUpdateControlDesignerDto input);
    Task<OutControlDesignerDto> UpdateAsync(Guid id, CreateOrUpdateControlDesignerDto input);
    Task DeleteAsync(Guid id);
}
