/*
 * Checks the application-module CRUD cycle, including list paging and sorting, and checks that the
 * API refuses a call without a login and a login with a wrong password.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class FoundationTests
{
    private readonly ApiFixture _api;
    public FoundationTests(ApiFixture api) => _api = api;

    [Fact]
    public async Task Application_module_is_created_listed_updated_read_and_deleted()
    {
        var client = _api.Client;
        // The totalCount before creating is recorded because the shared database may already hold
        // modules from other tests.
        var before = (int)(await client.SendJsonAsync(HttpMethod.Get, "/api/app/application-module"))["totalCount"];
        var created = await client.SendJsonAsync(HttpMethod.Post, "/api/app/application-module", new { title = "CRM", sortNo = 2 });
        var id = (string)created["id"];
        await client.SendJsonAsync(HttpMethod.Post, "/api/app/application-module", new { title = "ERP", sortNo = -1000 });

        // MaxResultCount=1 limits the page to one item while totalCount still counts every module.
        // Sorting by SortNo ascending puts ERP, at -1000, first, provided no other module sorts
        // lower.
        var list = await client.SendJsonAsync(HttpMethod.Get, "/api/app/application-module?Sorting=SortNo&MaxResultCount=1");
        Assert.Equal(before + 2, (int)list["totalCount"]);
        Assert.Equal("ERP", (string)list["items"]![0]!["title"]);

        await client.SendJsonAsync(HttpMethod.Put, $"/api/app/application-module/{id}", new { title = "CRM 2", sortNo = 3 });
        var read = await client.SendJsonAsync(HttpMethod.Get, $"/api/app/application-module/{id}");
        Assert.Equal("CRM 2", (string)read["title"]);
        Assert.Equal(3, (int)read["sortNo"]);

        await client.SendJsonAsync(HttpMethod.Delete, $"/api/app/application-module/{id}");
        var missing = await client.GetAsync($"/api/app/application-module/{id}");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        // A missing module answers with a JSON body holding error.message, not just the status.
        Assert.NotNull((await missing.Content.ReadFromJsonAsync<JsonNode>())!["error"]!["message"]);
    }

    [Fact]
    public async Task Unauthenticated_call_is_refused()
    {
        // The test relies on CreateClient returning a client without the login that Client
        // carries.
        var response = await _api.CreateClient().GetAsync("/api/app/application-module");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task Wrong_password_is_refused()
    {
        var response = await _api.CreateClient().PostAsJsonAsync("/api/account/login", new { userNameOrEmailAddress = "admin", password = "wrong" });
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
