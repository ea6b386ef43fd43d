/*
 * Exercises the identity side of the API through the shared fixture: the current user,
 * organization units, device bindings, external sign-in bindings, and company registration with
 * tenants. Most checks go through HTTP clients, but login records are read straight from the
 * database through a fresh DI scope. The sign-in binding theory points configuration at a small
 * local web app that is started once and reused by every row. Tests share the admin client and its
 * data, so the organization-unit test puts the admin user into a unit and ends with that unit
 * deleted.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Identity;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class UsersAndTenantsTests
{
    private const string Ou = "/api/app/organization-unit";
    private readonly ApiFixture _api;
    public UsersAndTenantsTests(ApiFixture api) => _api = api;

    /// <summary>
    /// Reads the signed-in user's profile. The tests use its userId, roleId, roleName and
    /// organization unit fields.
    /// </summary>
    private Task<JsonNode> Me(HttpClient client) => client.SendJsonAsync(HttpMethod.Get, "/api/app/sys-function/current-user");

    /// <summary>
    /// Returns the key of the user's login for one provider, or null when there is no such row. It
    /// queries IdentityUserLogin through the DbContext of a new scope, so it sees what the API has
    /// already saved.
    /// </summary>
    private async Task<string> LoginKey(string userId, string provider)
    {
        using var scope = _api.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<DbContext>().Set<IdentityUserLogin>()
            .Where(l => l.UserId == Guid.Parse(userId) && l.LoginProvider == provider).Select(l => l.ProviderKey).FirstOrDefaultAsync();
    }

    [Fact]
    public async Task Current_user_has_its_role_and_login_user_is_the_same()
    {
        var me = await Me(_api.Client);
        Assert.Equal(("admin", "admin"), ((string)me["userName"], (string)me["roleName"]));
        Assert.Equal((string)me["userId"], (string)(await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/sys-function/login-user"))["id"]);
        var now = (DateTime)await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/sys-function/system-date");
        // The server date is only checked to lie within five minutes of the test machine's local
        // clock.
        Assert.True(Math.Abs((now - DateTime.Now).TotalMinutes) < 5);
    }

    [Fact]
    public async Task Organization_unit_tree_moves_holds_a_user_and_a_role_and_deletes_with_children()
    {
        var c = _api.Client;
        var me = await Me(c);
        var a = await c.SendJsonAsync(HttpMethod.Post, Ou, new { displayName = "A" });
        var b = await c.SendJsonAsync(HttpMethod.Post, Ou, new { displayName = "B", parentId = (string)a["id"] });
        var d = await c.SendJsonAsync(HttpMethod.Post, Ou, new { displayName = "D" });
        var (bId, dId) = ((string)b["id"], (string)d["id"]);
        // The first child's code is its parent's code plus .00001.
        Assert.Equal((string)a["code"] + ".00001", (string)b["code"]);

        await c.SendJsonAsync(HttpMethod.Post, $"{Ou}/{bId}/move?parentId={dId}");
        await c.SendJsonAsync(HttpMethod.Put, $"{Ou}/{bId}", new { displayName = "B2", parentId = dId });
        var children = await c.SendJsonAsync(HttpMethod.Get, $"{Ou}?parentId={dId}");
        // After the move, B's code is rebuilt under D as D's code plus .00001, and A is left with
        // no children.
        Assert.Equal(("B2", (string)d["code"] + ".00001"), ((string)children[0]["displayName"], (string)children[0]["code"]));
        Assert.Empty((await c.SendJsonAsync(HttpMethod.Get, $"{Ou}?parentId={a["id"]}")).AsArray());

        await c.SendJsonAsync(HttpMethod.Post, $"{Ou}/{bId}/org-user?userIds={me["userId"]}");
        await c.SendJsonAsync(HttpMethod.Post, $"{Ou}/{bId}/org-role?roleIds={me["roleId"]}");
        Assert.Equal("admin", (string)(await c.SendJsonAsync(HttpMethod.Get, $"{Ou}/{bId}/users-by-org-id"))[0]["userName"]);
        Assert.Equal("admin", (string)(await c.SendJsonAsync(HttpMethod.Get, $"{Ou}/{bId}/role-by-org-id"))[0]["name"]);
        // Adding the admin user to B makes B2 the current user's organization unit name.
        Assert.Equal("B2", (string)(await Me(c))["organizationUnitName"]);

        await c.SendJsonAsync(HttpMethod.Delete, $"{Ou}/{bId}/org-role?roleId={me["roleId"]}");
        Assert.Empty((await c.SendJsonAsync(HttpMethod.Get, $"{Ou}/{bId}/role-by-org-id")).AsArray());
        await c.SendJsonAsync(HttpMethod.Delete, $"{Ou}/{dId}");
        // Deleting D also removes its child B, which then answers 404, and the current user no
        // longer has an organization unit.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"{Ou}/{bId}")).StatusCode);
        Assert.Null((string)(await Me(c))["organizationUnitId"]);
    }

    [Fact]
    public async Task Device_binding_adds_a_device_login_and_its_deletion_removes_it()
    {
        var userId = (string)(await Me(_api.Client))["userId"];
        var device = "dev-" + Guid.NewGuid().ToString("N");
        var bind = await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/device-bind", new { deviceId = device, deviceName = "Tablet", bindUser = userId });
        // DeviceName=Tab finds the Tablet binding, so the name filter is not an exact match.
        Assert.Equal(1, (int)(await _api.Client.SendJsonAsync(HttpMethod.Get, $"/api/app/device-bind?DeviceId={device}&DeviceName=Tab"))["totalCount"]);
        // Binding stores a login under the Device provider, keyed by the device id. Updating the
        // binding rewrites that key, and deleting the binding removes the login.
        Assert.Equal(device, await LoginKey(userId, "Device"));
        await _api.Client.SendJsonAsync(HttpMethod.Put, $"/api/app/device-bind/{bind["id"]}", new { deviceId = device + "b", deviceName = "Tablet", bindUser = userId });
        Assert.Equal(device + "b", await LoginKey(userId, "Device"));
        await _api.Client.SendJsonAsync(HttpMethod.Delete, $"/api/app/device-bind/{bind["id"]}");
        Assert.Null(await LoginKey(userId, "Device"));
    }

    /// <summary>
    /// Built lazily and held in a static, so every theory row reuses one local web app. Port 0 lets
    /// the OS pick a free port, and app.Urls reports the real address only after StartAsync.
    /// </summary>
    private static readonly Lazy<Task<string>> SignInProviders = new(async () =>
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        app.MapSignInProviders();
        await app.StartAsync();
        return app.Urls.First();
    });

    [Theory]
    [InlineData("ding-talk", 0, "DingTalk", "dingtalk-")]
    [InlineData("ding-talk", 1, "DingTalk", "dingtalk-")]
    [InlineData("we-com", 0, "WeCom", "wecom-")]
    public async Task Sign_in_provider_login_is_bound_from_the_code_and_unbound(string service, int type, string provider, string keyPrefix)
    {
        var url = await SignInProviders.Value;
        var config = _api.Services.GetRequiredService<IConfiguration>();
        // The fixture's configuration is changed in place. Base URLs now point at the local app,
        // credentials get placeholder values, and these values stay set for later tests.
        foreach (var key in new[] { "DingTalk:ApiBaseUrl", "DingTalk:OapiBaseUrl", "WeCom:BaseUrl" }) config[key] = url;
        foreach (var key in new[] { "DingTalk:AppKey", "DingTalk:AppSecret", "WeCom:CorpId", "WeCom:CorpSecret" }) config[key] = "test-" + key;
        var userId = (string)(await Me(_api.Client))["userId"];
        var code = "user" + Guid.NewGuid().ToString("N")[..8];

        // The body carries a random userId, yet the login is found on the current user, so the
        // bound user comes from the caller and not from the body. The key is the provider prefix
        // plus the auth code, and it is the same for login types 0 and 1.
        await _api.Client.SendJsonAsync(HttpMethod.Post, $"/api/app/user-login/{service}-login-bind", new { userId = Guid.NewGuid(), authCode = code, thirdPartyLoginType = type });
        Assert.Equal(keyPrefix + code, await LoginKey(userId, provider));
        await _api.Client.SendJsonAsync(HttpMethod.Post, $"/api/app/user-login/{service}-login-un-bind");
        Assert.Null(await LoginKey(userId, provider));
    }

    [Fact]
    public async Task Registered_company_user_signs_in_to_its_own_tenant_and_a_second_registration_is_refused()
    {
        var name = "Co " + Guid.NewGuid().ToString("N")[..8];
        // The phone number is 139 plus eight random digits, so each run registers a fresh user
        // name.
        var phone = "139" + Random.Shared.Next(10_000_000, 99_999_999);
        var register = new { legalName = name, phoneNo = phone, email = phone + "@mail.example", password = "Reg1ster*" };
        await _api.CreateClient().SendJsonAsync(HttpMethod.Post, "/api/app/company/register", register);
        await _api.Client.SendJsonAsync(HttpMethod.Put, "/api/app/company", new { legalName = "Host company" });
        var anonymous = _api.CreateClient();
        // The company endpoints refuse anonymous reads and writes with 401.
        Assert.All(new[] { await anonymous.GetAsync("/api/app/company"), await anonymous.PutAsJsonAsync("/api/app/company", register) },
            r => Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode));

        var tenant = await _api.LoginAsync(phone, "Reg1ster*");
        Assert.Equal((phone, "admin"), ((string)(await Me(tenant))["userName"], (string)(await Me(tenant))["roleName"]));
        // The new tenant's company has no legal name yet. Its edit does not reach the host's
        // company, which keeps Host company.
        Assert.Null((string)(await tenant.SendJsonAsync(HttpMethod.Get, "/api/app/company"))["legalName"]);
        await tenant.SendJsonAsync(HttpMethod.Put, "/api/app/company", new { legalName = name });
        Assert.Equal("Host company", (string)(await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/company"))["legalName"]);
        // The new tenant sees no organization units, even though other tests create units for the
        // host.
        Assert.Empty((await tenant.SendJsonAsync(HttpMethod.Get, Ou)).AsArray());

        var again = await _api.CreateClient().PostAsJsonAsync("/api/app/company/register", register);
        // Registering the same data again fails with a message matched by its text. Reusing only
        // the phone fails with a different message, because the phone became the user name.
        Assert.Contains("已注册", await again.Content.ReadAsStringAsync());
        var samePhone = await _api.CreateClient().PostAsJsonAsync("/api/app/company/register", register with { legalName = "Other " + name });
        Assert.Contains("已被注册为用户名", await samePhone.Content.ReadAsStringAsync());
        var other = register with { legalName = "Other " + name, phoneNo = phone + "1" };
        await _api.CreateClient().SendJsonAsync(HttpMethod.Post, "/api/app/company/register", other);
        var sameTenantName = await _api.CreateClient().PostAsJsonAsync("/api/app/company/register", other with { phoneNo = phone + "2" });
        // A new phone with a tenant name that is already registered is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, sameTenantName.StatusCode);
    }
}
