using MideMex.MidaLia.SystemDictionaries.BusinessMenus;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus;

public class MenuParameterDto : EntityDto<Guid>
{
    public string Name { get; set; }
    public string Value { get; set; }
}

public class CreateOrUpdateBusinessMenuDto
{
    public Guid AppModuleId { get; set; }
    public Guid? ParentMenuId { get; set; }
    public string Title { get; set; }
    public BusinessMenuType BusinessMenuType { get; set; }
    public string Url { get; set; }
    public string Icon { get; set; }
    public Guid? AssociateKey { get; set; }
    public int SortNo { get; set; }
    public List<MenuParameterDto> MenuParameters { get; set; } = new();
}

public class OutBusinessMenuDto : CreateOrUpdateBusinessMenuDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }

    /// <summary>是否主菜单</summary>
    public bool IsMainMenu { get; set; }
}

/// <summary>菜单树节点</summary>
public class BusinessMenuDto : OutBusinessMenuDto
{
    public List<BusinessMenuDto> SubBusinessMenus { get; set; }
}

public class GetListBusinessMenuDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public BusinessMenuType? BusinessMenuType { get; set; }
}

public interface IBusinessMenuAppService : IApplicationService
{
    Task<OutBusinessMenuDto> GetAsync(Guid id);
    Task<PagedResultDto<BusinessMenuDto>> GetListAsync(GetListBusinessMenuDto input);
    Task<OutBusinessMenuDto> CreateAsync(CreateOrUpdateBusinessMenuDto input);
    Task<OutBusinessMenuDto> UpdateAsync(Guid id, CreateOrUpdateBusinessMenuDto input);
    Task DeleteAsync(Guid id);
}
