/*
 * Builds and saves a menu-shaped tree of authorizations for one scope, identified by a scope type
 * and scope id. Reading loads every business menu, the authorization definitions whose scope
 * equals some menu's associate key, and the scope's existing Authorization rows. It then groups
 * the menus by app module and nests them recursively, marking a definition as granted when a row
 * exists for that definition and menu. Saving walks the same tree shape from the input, collecting
 * rows to insert and ids to delete in shared lists. It applies deletes before inserts inside one
 * unit of work, then returns a fresh read of the scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.PermissionManagement;
using Volo.Abp.Uow;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.BusinessMenus;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
namespace MideMex.MidaLia.BusinessOperations.Authentications;

public class AuthorizationAppService(
    IRepository<Authorization, Guid> repository,
    IRepository<BusinessMenu, Guid> businessMenuRepository,
    IRepository<AuthorizationDefinition, Guid> authorizationDefinitionRepository,    
    IReadOnlyRepository<BusinessDefinitions.PageDefinitions.Pages.PageDefinition, Guid> pageDefinitionRepository,
    IRepository<ApplicationModule, Guid> appModuleRepository,
    AuthorizationManager authorizationManager) : MidaLiaAppService, IAuthorizationAppService
{
    #region 授权相关
    /// <summary>
    /// 查询原有授权数据
    /// </summary>
    /// <param name="scopeType">授权类型</param>
    /// <param name="scopeId">授权Id</param>
    /// <returns></returns>
    public async Task<AuthorizationDto> GetAuthorizationAsync(AuthorizationScopeType scopeType, Guid scopeId)
    {
        // Step 1: 获取所有相关数据
        var allMenus = await businessMenuRepository.GetListAsync();
        // Menus without an associate key add nothing here, so the definition query below only
        // returns definitions reachable from some menu.
        var associateKeys = allMenus.Where(m => m.AssociateKey.HasValue).Select(m => m.AssociateKey.Value).Distinct().ToList();
        // The definitions are loaded once and filtered in memory for each menu in
        // BuildMenuAuthDto.
        var allAuthDefinitions = await authorizationDefinitionRepository.GetListAsync(a => associateKeys.Contains(a.AuthorizationScope));
        // This also loads page rows stored with an empty menu id, but those never match a real
        // menu id, so they do not show up in the tree.
        var existingAuthorizations = await repository.GetListAsync(a => a.AuthorizationScopeType == scopeType && a.AuthorizationScopeId == scopeId);


        // Step 2: 预计算每个AppModule下的菜单分组
        var menusByAppModule = allMenus.GroupBy(m => m.AppModuleId).ToList();

        // Step 3: 提前查询所有相关的AppModule
        var appModuleIds = menusByAppModule.Select(g => g.Key).Distinct().ToList();
        // Only modules referenced by some menu are fetched, and a module id missing from the
        // repository drops its menus from the result.
        var appModules = await appModuleRepository.GetListAsync(am => appModuleIds.Contains(am.Id));

        // Step 4: 构建结果
        var authorizationDto = new AuthorizationDto
        {
            AuthorizationScopeType = scopeType,
            AuthorizationScopeId = scopeId,
            AppModuleAuthorizations = appModules.OrderBy(am => am.SortNo).Select(am =>
            {
                // A module with no menu group yields an empty list rather than null.
                var menusInScope = menusByAppModule.FirstOrDefault(g => g.Key == am.Id)?.ToList() ?? [];
                // Only roots are picked here; children are attached by recursion, which searches
                // allMenus rather than this module's menus.
                var topLevelMenus = menusInScope.Where(m => !m.ParentMenuId.HasValue).OrderBy(m => m.SortNo).ToList();

                return new AppModuleAuthorization
                {
                    AppModuleId = am.Id,
                    AppModuleTitle = am.Title,
                    MenuAuthorizations = topLevelMenus.Select(menu => BuildMenuAuthDto(menu, allMenus, allAuthDefinitions, existingAuthorizations)).ToList()
                };
            }).ToList()
        };

        return authorizationDto;
    }
    /// <summary>
    /// Fills one node and then recurses over children ordered by SortNo. For example, menu A has
    /// key K, definitions D1 and D2 carry scope K, and a row exists for (D1, A). The result is D1
    /// granted with that row's id, and D2 not granted with a null id.
    /// </summary>
    private MenuAuthorizationDto BuildMenuAuthDto(BusinessMenu menu, List<BusinessMenu> allMenus, List<AuthorizationDefinition> allAuthDefinitions, List<Authorization> existingAuthorizations)
    {
        var menuDto = new MenuAuthorizationDto
        {
            Id = menu.Id,
            Title = menu.Title,
            BusinessMenuType = menu.BusinessMenuType,
            Url = menu.Url,
            Icon = menu.Icon,
            AssociateKey = menu.AssociateKey,
            SortNo = menu.SortNo,
            SubMenuAuthorizations = [],
            AuthorizationScopes = []
        };

        // Construct Authorization scopes for this menu
        if (menu.AssociateKey.HasValue)
        {
            var menuAuthDefinitions = allAuthDefinitions.Where(ad => ad.AuthorizationScope == menu.AssociateKey.Value).ToList();
            foreach (var authDef in menuAuthDefinitions)
            {
                // A match needs both the definition id and this menu's id, so granting the same
                // definition under another menu does not count here.
                var existingAuth = existingAuthorizations.FirstOrDefault(a => a.AuthorizationDefinitionId == authDef.Id && a.BusinessMenuId == menu.Id);
                menuDto.AuthorizationScopes.Add(new AuthorizationScopeDto
                {
                    AuthorizationDefinitionId = authDef.Id,
                    AuthorizationDefinitionTitle = authDef.Name,
                    AuthorizationId = existingAuth?.Id,
                    IsAuthorization = existingAuth != null
                });
            }
        }

        // Recursively build sub-menus
        var subMenus = allMenus.Where(m => m.ParentMenuId == menu.Id).OrderBy(m => m.SortNo).ToList();
        foreach (var subMenu in subMenus)
        {
            menuDto.SubMenuAuthorizations.Add(BuildMenuAuthDto(subMenu, allMenus, allAuthDefinitions, existingAuthorizations));
        }

        return menuDto;
    }

    /// <summary>
    /// 授权操作
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<AuthorizationDto> AuthorizationAsync(AuthorizationDto input)
    {
        // Step 1: Load existing authorizations for the given scope
        var existingAuths = await repository.GetListAsync(a => a.AuthorizationScopeType == input.AuthorizationScopeType && a.AuthorizationScopeId == input.AuthorizationScopeId);

        // Both lists are shared across the whole recursive walk and only written to the database
        // after it finishes.
        var toAdd = new List<Authorization>();
        var toDeleteIds = new List<Guid>();

        foreach (var authModule in input.AppModuleAuthorizations)
        {
            foreach (var menuAuth in authModule.MenuAuthorizations)
            {
                await ProcessMenuAuthorization(menuAuth, existingAuths, toAdd, toDeleteIds, input.AuthorizationScopeType, input.AuthorizationScopeId);
            }
        }
        //数据处理
        //添加去重处理 
        toAdd = toAdd.GroupBy(a => (a.AuthorizationScopeId, a.AuthorizationScopeType, a.AuthorizationDefinitionId, a.AuthorizationDefinitionTitle, a.BusinessMenuId)).Select(a => a.First()).ToList();
        // toAdd was just collapsed on scope, definition, title and menu, so a page opened from
        // several definitions or menus is inserted once; delete ids are deduplicated the same way.
        toDeleteIds = toDeleteIds.Distinct().ToList();

        //以防万一
        if (toDeleteIds.Count > 0)
        {
            // toDeleteIds mixes row ids with page definition ids, so the predicate matches either
            // one. For example, revoking D1 on menu A with row R, where a button opens page P,
            // adds [R, P]. R is deleted by its id, and the page row is deleted through the
            // empty-menu clause within this scope.
            await repository.DeleteAsync(a => toDeleteIds.Contains(a.Id) || a.AuthorizationScopeType == input.AuthorizationScopeType && a.AuthorizationScopeId == input.AuthorizationScopeId && a.BusinessMenuId == Guid.Empty && toDeleteIds.Contains(a.AuthorizationDefinitionId), true);
        }
        if (toAdd.Count > 0)
        {
            // Runs after the delete, so a page row removed for one menu and granted again by
            // another in the same call ends up present.
            await repository.InsertManyAsync(toAdd, true);
        }
        // Re-reading gives the caller the ids of newly inserted rows in the same shape it sent.
        return await GetAuthorizationAsync(input.AuthorizationScopeType, input.AuthorizationScopeId);
    }
    /// <summary>
    /// For each scope, it compares the requested flag with the existing row. If the flag is granted
    /// and no row exists, it queues inserts. If the flag is not granted and a row exists, it queues
    /// deletes. Any other combination changes nothing.
    /// </summary>
    private async Task ProcessMenuAuthorization(
        MenuAuthorizationDto menuAuth,
        List<Authorization> existingAuths,
        List<Authorization> toAdd,
        List<Guid> toDeleteIds,
        AuthorizationScopeType scopeType,
        Guid scopeId)
    {
        foreach (var scope in menuAuth.AuthorizationScopes)
        {
            var existingAuth = existingAuths.FirstOrDefault(a => a.AuthorizationDefinitionId == scope.AuthorizationDefinitionId && a.BusinessMenuId == menuAuth.Id);

            // Both branches load the definition with ABP's GetAsync, which throws when the id is
            // not found, so an unknown definition id fails the whole unit of work.
            if (scope.IsAuthorization)
            {
                // Grant authorization
                var def = await authorizationDefinitionRepository.GetAsync(scope.AuthorizationDefinitionId);
                // A scope that is already granted queues nothing, including its page rows.
                if (existingAuth == null)
                {
                    // The menu row uses the title sent by the caller, not the one stored on the
                    // definition.
                    toAdd.Add(new Authorization
                    {
                        BusinessMenuId = menuAuth.Id,
                        BusinessMenuTitle = menuAuth.Title,
                        AuthorizationScopeType = scopeType,
                        AuthorizationScopeId = scopeId,
                        AuthorizationDefinitionId = scope.AuthorizationDefinitionId,
                        AuthorizationDefinitionTitle = scope.AuthorizationDefinitionTitle
                    });
                    //授权打开页面
                    toAdd.AddRange(def.AuthButtonControls.Where(a => a.OpenPageAuthId.HasValue).Select(authControl => new Authorization
                    {
                        BusinessMenuId = Guid.Empty,
                        BusinessMenuTitle = menuAuth.Title,
                        AuthorizationScopeType = scopeType,
                        AuthorizationScopeId = scopeId,
                        AuthorizationDefinitionId = authControl.OpenPageAuthId!.Value,
                        AuthorizationDefinitionTitle = authControl.OpenPageAuthName
                    }));
                    // Buttons nested inside view controls also open pages, so their pages are
                    // granted too, with an empty menu id.
                    toAdd.AddRange(def.AuthViewControls.SelectMany(a => a.AuthButtonControls).Where(a => a.OpenPageAuthId.HasValue).Select(authControl => new Authorization
                    {
                        BusinessMenuId = Guid.Empty,
                        BusinessMenuTitle = menuAuth.Title,
                        AuthorizationScopeType = scopeType,
                        AuthorizationScopeId = scopeId,
                        AuthorizationDefinitionId = authControl.OpenPageAuthId!.Value,
                        AuthorizationDefinitionTitle = authControl.OpenPageAuthName
                    }));
                }
            }
            else
            {
                // The definition is fetched even when there is no row to revoke.
                var def = await authorizationDefinitionRepository.GetAsync(scope.AuthorizationDefinitionId);
                // Revoke authorization
                if (existingAuth != null)
                {
                    // The row id is queued here, while the two lines below queue page definition
                    // ids that only the second clause of the delete predicate can resolve.
                    toDeleteIds.Add(existingAuth.Id);
                    toDeleteIds.AddRange(def.AuthButtonControls.Where(a => a.OpenPageAuthId.HasValue).Select(authControl => authControl.OpenPageAuthId!.Value));
                    toDeleteIds.AddRange(def.AuthViewControls.SelectMany(a => a.AuthButtonControls).Where(a => a.OpenPageAuthId.HasValue).Select(authControl => authControl.OpenPageAuthId!.Value));
                }
            }
        }

        // Recursively process submenus
        foreach (var subMenuAuth in menuAuth.SubMenuAuthorizations)
        {
            // Submenus share the same accumulators and scope, so grants and revokes at every depth
            // land in one batch.
            await ProcessMenuAuthorization(subMenuAuth, existingAuths, toAdd, toDeleteIds, scopeType, scopeId);
        }
    }
    #endregion
}
