/*
 * Builds the menu tree and the list of application modules that the signed-in user may see, based
 * on authorization records granted to the user's own id, department ids or role ids. Both public
 * methods start from GetCurrentUserScopeIdsAsync, which resolves those ids through the identity
 * managers. The menu path loads the matching authorizations once, widens the authorized menus with
 * all their ancestors, builds DTOs recursively from a parent-to-children map, and can then prune
 * the tree by title. The module path joins authorizations to their definitions to find distinct
 * module ids and returns those modules sorted by SortNo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.BusinessMenus;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessOperations.Authentications;
using MideMex.MidaLia.SystemDictionaries.Authorizations;

namespace MideMex.MidaLia.BusinessOperations.AuthMenus;

public class AuthMenusAppService : MidaLiaAppService, IAuthMenusAppService
{
    private readonly IRepository<BusinessMenu, System.Guid> _businessMenuRepository;
    private readonly IRepository<Authorization, System.Guid> _authorizationRepository;
    private readonly ICurrentUser _currentUser;
    private readonly IdentityUserManager _identityUserManager;
    private readonly IdentityRoleManager _identityRoleManager;
    private readonly IReadOnlyRepository<AuthorizationDefinition, System.Guid> _authorizationDefinitionRepository;
    private readonly IReadOnlyRepository<ApplicationModule, System.Guid> _applicationModuleRepository;

    public AuthMenusAppService(
        IRepository<BusinessMenu, System.Guid> businessMenuRepository,
        IRepository<Authorization, System.Guid> authorizationRepository,
        ICurrentUser currentUser,
        IdentityUserManager identityUserManager,
        IdentityRoleManager identityRoleManager,
        IReadOnlyRepository<AuthorizationDefinition, System.Guid> authorizationDefinitionRepository,
        IReadOnlyRepository<ApplicationModule, System.Guid> applicationModuleRepository)
    {
        _businessMenuRepository = businessMenuRepository;
        _authorizationRepository = authorizationRepository;
        _currentUser = currentUser;
        _identityUserManager = identityUserManager;
        _identityRoleManager = identityRoleManager;
        _authorizationDefinitionRepository = authorizationDefinitionRepository;
        _applicationModuleRepository = applicationModuleRepository;
    }

    /// <summary>
    /// Only menus of input.AppModuleId are loaded, so authorized menus belonging to other modules
    /// drop out because they are never in menuDict or filteredMenusList.
    /// </summary>
    public async Task<List<AuthMenusDto>> GetAuthMenusAsync(GetListAuthMenu input)
    {
        // 获取当前用户的所有授权范围ID
        var userScopeIds = await GetCurrentUserScopeIdsAsync();

        // 优化权限查询：使用单次查询获取所有授权和授权项
        var (authorizedMenuIds, authorizationDict) = await GetAuthorizedMenuIdsAndAuthItemsAsync(userScopeIds);

        // 获取菜单数据（根据AppModuleId过滤）
        var allMenus = await _businessMenuRepository.GetQueryableAsync();
        var filteredMenusList = allMenus
            .Where(m => m.AppModuleId == input.AppModuleId)
            .ToList();

        // 一次性构建菜单字典和层级关系
        var menuDict = filteredMenusList.ToDictionary(m => m.Id);
        // Maps each parent id to its direct children; root menus appear only as keys, never in a
        // child list.
        var parentChildMap = filteredMenusList
            .Where(m => m.ParentMenuId != null)
            .GroupBy(m => m.ParentMenuId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        // 计算可见菜单集合（包括授权菜单及其父菜单）
        var visibleMenuIds = GetVisibleMenuIds(menuDict, authorizedMenuIds);

        // 获取主菜单并构建菜单树
        var mainMenus = filteredMenusList
            .Where(m => m.ParentMenuId == null && visibleMenuIds.Contains(m.Id))
            .OrderBy(m => m.SortNo)
            .ToList();

        // Example: if only C is authorized and its chain is C→B→A, then visibleMenuIds is {C, B,
        // A}, A is the single main menu, and the tree A→B→C is built with auth items only on C.
        var menuDtos = BuildMenuDtos(mainMenus, parentChildMap, visibleMenuIds, authorizationDict);

        // 标题过滤功能
        if (!string.IsNullOrWhiteSpace(input.Title))
        {
            // Both the key and each title are lowercased, so the match ignores case; surrounding
            // spaces in the input are dropped.
            var searchKey = input.Title.Trim().ToLower();
            menuDtos = FilterMenusByTitle(menuDtos, searchKey);
        }

        return menuDtos;
    }

    public async Task<List<ApplicationModuleDto>> GetAuthAppModuleList()
    {
        // 获取当前用户的所有授权范围ID
        var userScopeIds = await GetCurrentUserScopeIdsAsync();

        // 优化：使用JOIN查询直接获取模块，减少多次数据库查询
        var authorizations = (await _authorizationRepository.GetQueryableAsync())
            .Where(a =>
                (a.AuthorizationScopeType == AuthorizationScopeType.CurrentUser && userScopeIds[AuthorizationScopeType.CurrentUser].Contains(a.AuthorizationScopeId)) ||
                (a.AuthorizationScopeType == AuthorizationScopeType.Department && userScopeIds[AuthorizationScopeType.Department].Contains(a.AuthorizationScopeId)) ||
                (a.AuthorizationScopeType == AuthorizationScopeType.Role && userScopeIds[AuthorizationScopeType.Role].Contains(a.AuthorizationScopeId))
            );

        var authorizationDefinitions = await _authorizationDefinitionRepository.GetQueryableAsync();
        
        // The join keeps only authorizations whose definition exists, and Distinct makes a module
        // appear once however many of its definitions are granted.
        var moduleIds = authorizations
            .Join(
                authorizationDefinitions,
                a => a.AuthorizationDefinitionId,
                b => b.Id,
                (a, b) => b.AppModuleId)
            .Distinct()
            .ToList();

        // 批量查询模块
        var applicationModules = await _applicationModuleRepository.GetListAsync(a => moduleIds.Contains(a.Id));
        
        // Sorting happens after mapping, so it uses the DTO's SortNo.
        return ObjectMapper.Map<List<ApplicationModule>, List<ApplicationModuleDto>>(applicationModules)
            .OrderBy(a => a.SortNo)
            .ToList();
    }

    /// <summary>
    /// The result always holds all three scope keys, which the query predicates index directly; a
    /// missing key would throw KeyNotFoundException.
    /// </summary>
    private async Task<Dictionary<AuthorizationScopeType, List<System.Guid>>> GetCurrentUserScopeIdsAsync()
    {
        var scopeIds = new Dictionary<AuthorizationScopeType, List<System.Guid>>();

        // 个人授权范围（当前用户ID）
        var userId = _currentUser.GetId();
        scopeIds[AuthorizationScopeType.CurrentUser] = new List<System.Guid> { userId };

        // 部门授权范围
        var departmentIds = await GetUserDepartmentIdsAsync(userId);
        scopeIds[AuthorizationScopeType.Department] = departmentIds;

        // 角色授权范围
        var roleIds = await GetUserRoleIdsAsync(userId);
        scopeIds[AuthorizationScopeType.Role] = roleIds;

        return scopeIds;
    }

    /// <summary>
    /// 获取用户所属的部门ID列表
    /// </summary>
    /// <param name="userId">用户ID</param>
    /// <returns>部门ID列表</returns>
    private async Task<List<System.Guid>> GetUserDepartmentIdsAsync(System.Guid userId)
    {
        // 暂时返回空列表
        var user = await _identityUserManager.GetByIdAsync(userId);
        
        return new List<System.Guid>();
    }

    /// <summary>
    /// 获取用户的角色ID列表
    /// </summary>
    /// <param name="userId">用户ID</param>
    /// <returns>角色ID列表</returns>
    private async Task<List<System.Guid>> GetUserRoleIdsAsync(System.Guid userId)
    {
        var user = await _identityUserManager.GetByIdAsync(userId);
        var roles = await _identityUserManager.GetRolesAsync(user);
        
        var roleIds = new List<System.Guid>();
        // Role names are resolved one at a time; a name with no matching role is skipped instead
        // of failing the call.
        foreach (var roleName in roles)
        {
            var role = await _identityRoleManager.FindByNameAsync(roleName);
            if (role != null)
            {
                roleIds.Add(role.Id);
            }
        }

        return roleIds;
    }

    // 优化权限查询：一次性获取所有授权菜单ID和授权项信息
    private async Task<(HashSet<System.Guid> authorizedMenuIds, Dictionary<System.Guid, List<AuthMenuItem>> authItemsDict)> GetAuthorizedMenuIdsAndAuthItemsAsync(Dictionary<AuthorizationScopeType, List<System.Guid>> userScopeIds)
    {
        var authorizedMenuIds = new HashSet<System.Guid>();
        var authItemsDict = new Dictionary<System.Guid, List<AuthMenuItem>>();
        
        // An authorization matches only when its scope type and its scope id agree, so a role id
        // stored under the CurrentUser type does not match.
        var authorizations = await _authorizationRepository.GetListAsync(a =>
            (a.AuthorizationScopeType == AuthorizationScopeType.CurrentUser && userScopeIds[AuthorizationScopeType.CurrentUser].Contains(a.AuthorizationScopeId)) ||
            (a.AuthorizationScopeType == AuthorizationScopeType.Department && userScopeIds[AuthorizationScopeType.Department].Contains(a.AuthorizationScopeId)) ||
            (a.AuthorizationScopeType == AuthorizationScopeType.Role && userScopeIds[AuthorizationScopeType.Role].Contains(a.AuthorizationScopeId))
        );

        // 一次遍历处理所有授权数据
        foreach (var auth in authorizations)
        {
            // The HashSet absorbs repeats when the same menu is granted through several scopes or
            // definitions.
            authorizedMenuIds.Add(auth.BusinessMenuId);
            
            // 构建授权项信息
            if (!authItemsDict.TryGetValue(auth.BusinessMenuId, out var authItems))
            {
                authItems = new List<AuthMenuItem>();
                authItemsDict[auth.BusinessMenuId] = authItems;
            }
            
            // 避免重复添加相同的授权定义
            if (!authItems.Any(a => a.Id == auth.AuthorizationDefinitionId))
            {
                authItems.Add(new AuthMenuItem
                {
                    Id = auth.AuthorizationDefinitionId,
                    AuthorizationDefinitionTitle = auth.AuthorizationDefinitionTitle
                });
            }
        }

        return (authorizedMenuIds, authItemsDict);
    }

    // 高效计算可见菜单集合（包括授权菜单及其父菜单）
    private HashSet<System.Guid> GetVisibleMenuIds(Dictionary<System.Guid, BusinessMenu> menuDict, HashSet<System.Guid> authorizedMenuIds)
    {
        // Starts as a copy, so ancestors are added without changing the caller's authorized set.
        var visibleMenuIds = new HashSet<System.Guid>(authorizedMenuIds);
        
        // 从每个授权菜单向上追溯到根节点
        foreach (var menuId in authorizedMenuIds.ToList())
        {
            var currentMenuId = menuId;
            // The walk stops at a root menu or at an id not in menuDict, such as a menu from
            // another module.
            while (menuDict.TryGetValue(currentMenuId, out var menu) && menu.ParentMenuId != null)
            {
                var parentId = menu.ParentMenuId.Value;
                // Add returning false means this ancestor was already reached; if it came from an
                // earlier walk its chain is already in the set, and if it is itself authorized its
                // own walk in this loop covers the chain.
                if (!visibleMenuIds.Add(parentId))
                    break; // 如果已经添加过，说明后续父级也已添加
                currentMenuId = parentId;
            }
        }

        return visibleMenuIds;
    }

    // 构建菜单DTO树形结构，使用预先构建的授权项字典
    private List<AuthMenusDto> BuildMenuDtos(List<BusinessMenu> menus, Dictionary<System.Guid, List<BusinessMenu>> parentChildMap, 
        HashSet<System.Guid> visibleMenuIds, Dictionary<System.Guid, List<AuthMenuItem>> authItemsDict)
    {
        // Called first with the main menus and then recursively with each menu's visible children,
        // so the output mirrors the menu hierarchy restricted to visibleMenuIds.
        var resultList = new List<AuthMenusDto>();

        foreach (var menu in menus)
        {
            var menuDto = ObjectMapper.Map<BusinessMenu, AuthMenusDto>(menu);
            
            // 使用预先构建的授权项字典（避免重复查询）
            if (authItemsDict.TryGetValue(menu.Id, out var authItems))
            {
                // The dictionary's list is shared with the DTO, not copied.
                menuDto.AuthMenuItems = authItems;
            }
            else
            {
                menuDto.AuthMenuItems = new List<AuthMenuItem>();
            }

            // 查找并构建子菜单
            if (parentChildMap.TryGetValue(menu.Id, out var childMenus))
            {
                // Children outside visibleMenuIds are dropped along with their whole subtree, and
                // siblings are ordered by SortNo.
                var filteredChildMenus = childMenus
                    .Where(c => visibleMenuIds.Contains(c.Id))
                    .OrderBy(c => c.SortNo)
                    .ToList();

                menuDto.SubAuthMenus = BuildMenuDtos(filteredChildMenus, parentChildMap, visibleMenuIds, authItemsDict);
            }

            resultList.Add(menuDto);
        }

        return resultList;
    }

    // 菜单迭代过滤方法
    private List<AuthMenusDto> FilterMenusByTitle(List<AuthMenusDto> menus, string searchKey)
    {
        var result = new List<AuthMenusDto>();

        foreach (var menu in menus)
        {
            // A new DTO is built with copied lists, so pruning never alters the tree passed in.
            var filteredMenu = new AuthMenusDto
            {
                Id = menu.Id,
                Title = menu.Title,
                BusinessMenuType = menu.BusinessMenuType,
                ParentMenuId = menu.ParentMenuId,
                Url = menu.Url,
                Icon = menu.Icon,
                AssociateKey = menu.AssociateKey,
                SortNo = menu.SortNo,
                IsMainMenu = menu.IsMainMenu,
                MenuParameters = menu.MenuParameters?.ToList(),
                AuthMenuItems = menu.AuthMenuItems?.ToList()
            };

            // 递归过滤子菜单
            filteredMenu.SubAuthMenus = FilterMenusByTitle(menu.SubAuthMenus, searchKey);

            // 如果当前菜单标题匹配或子菜单有匹配项，则包含该菜单
            if (filteredMenu.Title.ToLower().Contains(searchKey) ||
                 filteredMenu.SubAuthMenus != null && filteredMenu.SubAuthMenus.Any())
            {
                result.Add(filteredMenu);
            }
        }

        // Returns an empty list when no menu at this level matches, which lets the caller's Any()
        // test treat the parent as having no matching children.
        return result;
    }
}
