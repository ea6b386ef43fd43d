/*
 * Carries, for one authorization scope, its application modules, each module's menu tree, and
 * under each menu the authorization definitions with a granted flag. GetAuthorizationAsync reads
 * this structure by scope type and scope id. AuthorizationAsync accepts the same shape and returns
 * it.
 */
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.Authentications;

/// <summary>授权对象（用户、部门或角色）在各应用模块菜单上的授权</summary>
public class AuthorizationDto
{
    public AuthorizationScopeType AuthorizationScopeType { get; set; }
    public Guid AuthorizationScopeId { get; set; }
    /// <summary>
    /// The scope type and scope id at the top identify the grantee; module entries nest menus, and
    /// menus nest scope entries.
    /// </summary>
    public List<AppModuleAuthorization> AppModuleAuthorizations { get; set; } = new();
}

public class AppModuleAuthorization
{
    public Guid AppModuleId { get; set; }
    public string AppModuleTitle { get; set; }
    public List<MenuAuthorizationDto> MenuAuthorizations { get; set; } = new();
}

/// <summary>菜单树节点及其对象上的授权定义</summary>
public class MenuAuthorizationDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public BusinessMenuType BusinessMenuType { get; set; }
    public string Url { get; set; }
    public string Icon { get; set; }
    public Guid? AssociateKey { get; set; }
    public int SortNo { get; set; }
    /// <summary>
    /// Nested menus repeat this type, so each module's menus form a tree; both lists start empty.
    /// </summary>
    public List<MenuAuthorizationDto> SubMenuAuthorizations { get; set; } = new();
    public List<AuthorizationScopeDto> AuthorizationScopes { get; set; } = new();
}

public class AuthorizationScopeDto
{
    public Guid AuthorizationDefinitionId { get; set; }
    public string AuthorizationDefinitionTitle { get; set; }
    /// <summary>
    /// Nullable, unlike AuthorizationDefinitionId, so an entry can be listed without an
    /// authorization record id.
    /// </summary>
    public Guid? AuthorizationId { get; set; }

    /// <summary>是否已授权</summary>
    public bool IsAuthorization { get; set; }
}

public interface IAuthorizationAppService : IApplicationService
{
    Task<AuthorizationDto> GetAuthorizationAsync(AuthorizationScopeType scopeType, Guid scopeId);
    Task<AuthorizationDto> AuthorizationAsync(AuthorizationDto input);
}
