/*
 * Contracts for reading authorized menus within an application module. GetListAuthMenu filters by
 * module id and title. AuthMenusDto returns a menu tree in which each menu carries the
 * authorization definitions granted on it. GetAuthAppModuleList returns the modules to choose
 * from.
 */
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.BusinessMenus;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.AuthMenus;

public class GetListAuthMenu
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
}

/// <summary>已授权的菜单</summary>
public class AuthMenusDto : OutBusinessMenuDto
{
    public List<AuthMenuItem> AuthMenuItems { get; set; } = new();
    /// <summary>
    /// Child menus use this same type, so the result is a tree of any depth; both lists start empty
    /// rather than null.
    /// </summary>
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
