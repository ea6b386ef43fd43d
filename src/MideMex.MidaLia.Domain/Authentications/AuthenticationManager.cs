/*
 * Decides whether the signed-in user holds a given authorization definition, either directly or
 * through one of their roles. The user's role names are first turned into role ids through the
 * identity role repository. A single existence query over Authorization rows then matches the
 * definition id together with a scope that is the user's own id or one of those role ids.
 */
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessOperations.Authentications;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using Volo.Abp.Identity;
using Volo.Abp.Users;

namespace MideMex.MidaLia.Authentications;

/// <summary>
/// 当前用户是否被授予授权定义（个人或所属角色）
/// </summary>
public class AuthenticationManager : DomainService
{
    private readonly ICurrentUser _currentUser;
    private readonly IReadOnlyRepository<Authorization, Guid> _authorizationRepository;
    private readonly IReadOnlyRepository<IdentityRole, Guid> _roleRepository;

    public AuthenticationManager(ICurrentUser currentUser, IReadOnlyRepository<Authorization, Guid> authorizationRepository,
        IReadOnlyRepository<IdentityRole, Guid> roleRepository)
    {
        _currentUser = currentUser;
        _authorizationRepository = authorizationRepository;
        _roleRepository = roleRepository;
    }

    public async Task<bool> CheckPageUserAuth(AuthorizationDefinition authorization)
    {
        var userId = _currentUser.GetId();
        var roleNames = _currentUser.Roles;
        // Role names with no matching IdentityRole drop out here. If the list ends up empty, only
        // a grant made directly to the user can match.
        var roleIds = (await _roleRepository.GetListAsync(a => roleNames.Contains(a.Name))).Select(a => a.Id).ToList();
        // Only the CurrentUser and Role scope types are matched in this query.
        return await _authorizationRepository.AnyAsync(a => a.AuthorizationDefinitionId == authorization.Id &&
            (a.AuthorizationScopeType == AuthorizationScopeType.CurrentUser && a.AuthorizationScopeId == userId ||
             a.AuthorizationScopeType == AuthorizationScopeType.Role && roleIds.Contains(a.AuthorizationScopeId)));
    }
}
