/*
 * Drives the authorization API over HTTP as admin and checks what a grant changes. Definitions tie
 * a page's view controls and buttons to a scope, those definitions are granted to the admin role,
 * and the tests check which menus and modules a user then gets. Each test builds fresh modules,
 * menus and definitions with SetupAsync, and its checks look only at those modules, since all
 * tests share one host and one database. GrantAsync reads the role's whole grant tree, flips one
 * flag in a module's node and posts just that node back. Scope and SubMenus reach nodes by
 * position.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Identity;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class AuthorizationTests
{
    private readonly ApiFixture _api;
    public AuthorizationTests(ApiFixture api) => _api = api;

    private Task<JsonNode> Send(HttpMethod method, string url, object body = null) => _api.Client.SendJsonAsync(method, url, body);

    /// <summary>A module with menu "Sales" > page menu "Orders", a definition on that page with a readable and an editable view
    /// and a button that opens a page of a second module; returns (module, definition, other module).</summary>
    private async Task<(string Module, JsonNode Definition, string OtherModule)> SetupAsync()
    {
        // The second module holds the page that the button of the editable view opens.
        var module = (string)(await Send(HttpMethod.Post, "/api/app/application-module", new { title = "Auth", sortNo = 1 }))["id"];
        var other = (string)(await Send(HttpMethod.Post, "/api/app/application-module", new { title = "Other", sortNo = 2 }))["id"];
        // page is the scope of the definition under test and of the Orders menu; page2 is the
        // scope of the second module's definition and menu.
        Guid page = Guid.NewGuid(), page2 = Guid.NewGuid();
        var parent = (string)(await Send(HttpMethod.Post, "/api/app/business-menu", new { appModuleId = module, title = "Sales" }))["id"];
        // The grant tree later reaches the definition through this menu: the first menu, then its
        // first submenu, then the first scope.
        await Send(HttpMethod.Post, "/api/app/business-menu", new { appModuleId = module, parentMenuId = parent, title = "Orders", businessMenuType = 1, associateKey = page });
        var opened = await Send(HttpMethod.Post, "/api/app/authorization-definition", new { appModuleId = other, name = "Open", authorizationScope = page2 });
        var parent2 = (string)(await Send(HttpMethod.Post, "/api/app/business-menu", new { appModuleId = other, title = "Open" }))["id"];
        await Send(HttpMethod.Post, "/api/app/business-menu", new { appModuleId = other, parentMenuId = parent2, title = "Opened", businessMenuType = 1, associateKey = page2 });
        // The name "Edit orders" is what the list filter Name=orders and the menu item's
        // definition title later match.
        var definition = await Send(HttpMethod.Post, "/api/app/authorization-definition", new
        {
            appModuleId = module, name = "Edit orders", authorizationScope = page, authorizationScopeTitle = "Orders", pageId = page,
            authViewControls = new object[]
            {
                new { viewControlId = Guid.NewGuid(), isRead = true },
                new { viewControlId = Guid.NewGuid(), isEdit = true,
                      authButtonControls = new[] { new { pageButtonId = Guid.NewGuid(), openPageAuthId = (string)opened["id"], openPageAuthName = "Open" } } }
            }
        });
        return (module, definition, other);
    }

    private async Task<Guid> AdminRoleIdAsync()
    {
        using var scope = _api.Services.CreateScope();
        return (await scope.ServiceProvider.GetRequiredService<IdentityRoleManager>().FindByNameAsync("admin")).Id;
    }

    private static JsonNode ModuleNode(JsonNode tree, string module) =>
        tree["appModuleAuthorizations"]!.AsArray().Single(m => (string)m!["appModuleId"] == module);

    /// <summary>
    /// Assumes one menu with one submenu that holds the scope, as SetupAsync builds them; a module
    /// with more menus would give only the first.
    /// </summary>
    private static JsonNode Scope(JsonNode moduleNode) => moduleNode["menuAuthorizations"]![0]!["subMenuAuthorizations"]![0]!["authorizationScopes"]![0];

    /// <summary>Grants (or revokes) the module's one definition to the admin role; returns the module's node of the new state.</summary>
    private async Task<JsonNode> GrantAsync(string module, bool grant)
    {
        var role = await AdminRoleIdAsync();
        // scopeType=2 with the role's id reads the role's tree; the same two values go back as
        // authorizationScopeType and authorizationScopeId.
        var node = ModuleNode(await Send(HttpMethod.Get, $"/api/app/authorization/authorization?scopeType=2&scopeId={role}"), module);
        Scope(node)!["isAuthorization"] = grant;
        // Only the edited module's node is posted, not the whole tree read above.
        var state = await Send(HttpMethod.Post, "/api/app/authorization/authorization",
            new { authorizationScopeType = 2, authorizationScopeId = role, appModuleAuthorizations = new[] { node } });
        return ModuleNode(state, module);
    }

    [Fact]
    public async Task Definition_listed_and_found_by_scope()
    {
        var (module, definition, _) = await SetupAsync();
        // Name=orders matches "Edit orders", and the scope is this test's own page, so exactly one
        // definition is listed, with both of its views.
        var list = await Send(HttpMethod.Get, $"/api/app/authorization-definition?AppModuleId={module}&Name=orders&AuthorizationScope={definition["authorizationScope"]}");
        var item = Assert.Single(list["items"]!.AsArray())!;
        Assert.Equal(2, item["authViewControls"]!.AsArray().Count);
        // scopeType=0 looks the definition up by the page id it was created with.
        var found = await Send(HttpMethod.Get, $"/api/app/authorization-definition/auth-definition-by-scope?scopeId={definition["authorizationScope"]}&scopeType=0&isSysAuth=false");
        Assert.Equal((string)definition["id"], (string)found["id"]);
        Assert.Equal("Open", (string)found["authViewControls"]!.AsArray().Single(v => (bool)v!["isEdit"])!["authButtonControls"]![0]!["openPageAuthName"]);
        // With isSysAuth=true, the same scope is expected to give an object with an empty id
        // rather than a not-found error.
        var none = await Send(HttpMethod.Get, $"/api/app/authorization-definition/auth-definition-by-scope?scopeId={definition["authorizationScope"]}&scopeType=0&isSysAuth=true");
        Assert.Equal(Guid.Empty, (Guid)none["id"]);
    }

    [Fact]
    public async Task Granted_to_admin_role_and_read_back_marked_then_revoked()
    {
        var (module, definition, other) = await SetupAsync();
        // A granted scope carries the definition's id and the id of the stored grant.
        var granted = Scope(await GrantAsync(module, true))!;
        Assert.Equal((string)definition["id"], (string)granted["authorizationDefinitionId"]);
        Assert.True((bool)granted["isAuthorization"]);
        Assert.NotNull((string)granted["authorizationId"]);

        var revoked = Scope(await GrantAsync(module, false))!;
        Assert.False((bool)revoked["isAuthorization"]);
        // After the revoke, the admin has no menus in the module, and the second module, listed
        // while the first is granted, is gone from the module list too.
        Assert.Empty((await Send(HttpMethod.Get, $"/api/app/auth-menus/auth-menus?AppModuleId={module}")).AsArray());
        Assert.DoesNotContain(other, (await Send(HttpMethod.Get, "/api/app/auth-menus/auth-app-module-list")).AsArray().Select(m => (string)m!["id"]));
    }

    [Fact]
    public async Task Two_menus_of_one_page_are_both_granted_in_one_request()
    {
        var (module, definition, _) = await SetupAsync();
        var url = $"/api/app/authorization/authorization?scopeType=2&scopeId={await AdminRoleIdAsync()}";
        var sales = (string)ModuleNode(await Send(HttpMethod.Get, url), module)["menuAuthorizations"]![0]!["id"];
        // A second page menu for the same page makes two submenus in the tree that lead to the one
        // definition.
        await Send(HttpMethod.Post, "/api/app/business-menu", new { appModuleId = module, parentMenuId = sales, title = "Orders 2", businessMenuType = 1, associateKey = (string)definition["authorizationScope"] });
        var node = ModuleNode(await Send(HttpMethod.Get, url), module);
        // Both are flagged and posted once; both are expected back granted, not just one of them.
        SubMenus(node).ForEach(m => m!["authorizationScopes"]![0]!["isAuthorization"] = true);
        var state = await Send(HttpMethod.Post, "/api/app/authorization/authorization",
            new { authorizationScopeType = 2, authorizationScopeId = await AdminRoleIdAsync(), appModuleAuthorizations = new[] { node } });
        Assert.All(SubMenus(ModuleNode(state, module)), m => Assert.True((bool)m!["authorizationScopes"]![0]!["isAuthorization"]));
    }

    private static List<JsonNode> SubMenus(JsonNode moduleNode) => moduleNode["menuAuthorizations"]![0]!["subMenuAuthorizations"]!.AsArray().ToList();

    [Fact]
    public async Task Revoke_keeps_the_menu_grant_of_the_page_a_button_opens()
    {
        var (module, _, other) = await SetupAsync();
        // The second module is granted on its own before the first is granted and revoked; its
        // grant must survive that revoke even though the first module's button opens its page.
        await GrantAsync(other, true);
        await GrantAsync(module, true);
        await GrantAsync(module, false);
        var tree = await Send(HttpMethod.Get, $"/api/app/authorization/authorization?scopeType=2&scopeId={await AdminRoleIdAsync()}");
        Assert.True((bool)Scope(ModuleNode(tree, other))!["isAuthorization"]);
    }

    [Fact]
    public async Task Granted_menus_and_modules_of_admin_and_none_for_another_user()
    {
        var (module, definition, other) = await SetupAsync();
        await GrantAsync(module, true);

        // Title=ord narrows the result to the granted page menu Orders, nested under its parent,
        // with the granted definition as its one item.
        var menus = await Send(HttpMethod.Get, $"/api/app/auth-menus/auth-menus?AppModuleId={module}&Title=ord");
        var orders = Assert.Single(Assert.Single(menus.AsArray())!["subAuthMenus"]!.AsArray())!;
        Assert.Equal("Orders", (string)orders["title"]);
        Assert.Equal("Edit orders", (string)Assert.Single(orders["authMenuItems"]!.AsArray())!["authorizationDefinitionTitle"]);
        Assert.Empty((await Send(HttpMethod.Get, $"/api/app/auth-menus/auth-menus?AppModuleId={module}&Title=nothing")).AsArray());
        // The second module is expected in the list even though only the first was granted: its
        // page is the one that the granted definition's button opens.
        var modules = (await Send(HttpMethod.Get, "/api/app/auth-menus/auth-app-module-list")).AsArray().Select(m => (string)m!["id"]).ToList();
        Assert.Contains(module, modules);
        Assert.Contains(other, modules);

        // A fresh name is used each run because users stay in the shared database; the user is
        // created here with the admin's password and no role.
        var name = "u" + Guid.NewGuid().ToString("N")[..8];
        using (var scope = _api.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IdentityUserManager>().CreateAsync(new IdentityUser(Guid.NewGuid(), name, name + "@x.example"), ApiFixture.AdminPassword);
            // The scope's DbContext is saved so that the user is stored before the login below.
            await scope.ServiceProvider.GetRequiredService<DbContext>().SaveChangesAsync();
        }
        var user = await _api.LoginAsync(name, ApiFixture.AdminPassword);
        Assert.Empty((await user.SendJsonAsync(HttpMethod.Get, $"/api/app/auth-menus/auth-menus?AppModuleId={module}")).AsArray());
        Assert.Empty((await user.SendJsonAsync(HttpMethod.Get, "/api/app/auth-menus/auth-app-module-list")).AsArray());
    }

    [Fact]
    public async Task Unknown_definition_is_not_granted_and_menus_need_sign_in()
    {
        var role = await AdminRoleIdAsync();
        // Both ids are new Guids, so the grant names a definition that does not exist, and the
        // module node has no appModuleId.
        var menu = new { id = Guid.NewGuid(), authorizationScopes = new[] { new { authorizationDefinitionId = Guid.NewGuid(), isAuthorization = true } } };
        var input = new { authorizationScopeType = 2, authorizationScopeId = role, appModuleAuthorizations = new[] { new { menuAuthorizations = new[] { menu } } } };
        // The unknown definition is expected to make the post fail with 404 instead of storing a
        // grant.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.Client.PostAsJsonAsync("/api/app/authorization/authorization", input)).StatusCode);
        // A client from CreateClient has not logged in, so the module list is expected to answer
        // 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().GetAsync("/api/app/auth-menus/auth-app-module-list")).StatusCode);
    }
}
