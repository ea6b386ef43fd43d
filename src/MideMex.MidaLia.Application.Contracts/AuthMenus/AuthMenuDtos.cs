using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.BusinessMenus;
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.AuthMenus;

public class GetListAuthMenu
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
}

/// <summary>已授权的菜单</summary>
public class AuthMenusDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public BusinessMenuType BusinessMenuType { get; set; }
    public Guid? ParentMenuId { get; set; }
    public string Url { get; set; }
    public string Icon { get; set; }
    public Guid? AssociateKey { get; set; }
    public int SortNo { get; set; }
    public bool IsMainMenu { get; set; }
    public List<MenuParameterDto> MenuParameters { get; set; } = new();
    public List<AuthMenuItem> AuthMenuItems { get; set; } = new();
    public List<AuthMenusDto> SubAuthMenus { get; set; } = new();
}

/// <summary>菜单上已授予的授权定义</summary>
public class AuthMenuItem
{
    public Guid Id { get; set; }
    public string AuthorizationDefinitionTitle { get; set; }
}

public interface IAuthMenusAppService : IApplicationService
{
    Task<List<AuthMenusDto>> GetAuthMenusAsync(GetListAuthMenu input);
    Task<List<ApplicationModuleDto>> GetAuthAppModuleList();
}
