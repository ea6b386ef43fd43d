/*
 * Exercises the CRUD endpoints of several definition resources through one shared round trip,
 * CrudAsync. Each test feeds it a matching row, a non-matching row, a query string and an update
 * builder, and picks its filter so only the first row can match. Each test then checks a field
 * that the update changed. The parameter-list tests also check that an update replaces child rows
 * by id: kept rows change, omitted rows vanish and new rows keep the id the client sent. The menu
 * tree test builds three levels by hand and checks nesting and cascading delete.
 */
using System.Net;
using System.Text.Json.Nodes;
using Xunit;

namespace MideMex.MidaLia.Tests;

/// <summary>
/// The "api" collection makes these tests share one ApiFixture with the other classes in it and
/// keeps them from running in parallel with those classes. Data left by any test stays visible, so
/// the filters below rely on fresh Guids or tags to isolate rows.
/// </summary>
[Collection("api")]
public class DefinitionTests
{
    private readonly ApiFixture _api;
    public DefinitionTests(ApiFixture api) => _api = api;

    /// <summary>
    /// Format "N" gives 32 hex digits with no hyphens, so the tag fits inside titles and query
    /// strings without escaping and is unique to one run.
    /// </summary>
    private static string Tag() => Guid.NewGuid().ToString("N");

    /// <summary>Creates row and other, lists with a filter that keeps only row, updates row, reads it, deletes it; returns (created, read).</summary>
    private async Task<(JsonNode Created, JsonNode Read)> CrudAsync(string url, object row, object other, string filter, Func<JsonNode, object> update)
    {
        var client = _api.Client;
        var created = await client.SendJsonAsync(HttpMethod.Post, url, row);
        // The id from the create response addresses every later call.
        var id = (string)created["id"];
        // The second row exists only to prove the filter excludes it, so its response is not kept.
        await client.SendJsonAsync(HttpMethod.Post, url, other);
        var list = await client.SendJsonAsync(HttpMethod.Get, $"{url}?{filter}");
        // Assert.Single fails if the filter lets the other row through or drops the first one.
        Assert.Equal(id, (string)Assert.Single(list["items"]!.AsArray())!["id"]);
        // The update builder receives the create response so it can echo child ids back, which
        // decides whether children are updated in place or replaced.
        await client.SendJsonAsync(HttpMethod.Put, $"{url}/{id}", update(created));
        var read = await client.SendJsonAsync(HttpMethod.Get, $"{url}/{id}");
        await client.SendJsonAsync(HttpMethod.Delete, $"{url}/{id}");
        // A raw GetAsync is used here so the 404 status can be read directly.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{url}/{id}")).StatusCode);
        return (created, read);
    }

    [Fact]
    public async Task Business_dictionary_with_items()
    {
        var m = Guid.NewGuid();
        // The other row shares the title "Colors" but has its own module, so only AppModuleId
        // separates the two; Title=Col shows that title filtering matches part of a value.
        var (created, read) = await CrudAsync("/api/app/business-dictionary",
            new { appModuleId = m, title = "Colors", items = new[] { new { title = "Red", value = "1" } } },
            new { appModuleId = Guid.NewGuid(), title = "Colors" }, $"AppModuleId={m}&Title=Col",
            c => new { appModuleId = m, title = "Colours", items = new[] { new { id = (string)c["items"]![0]!["id"], title = "Red", value = "2" } } });
        Assert.Equal("Colours", (string)read["title"]);
        // The update carried the item's existing id, so the read holds one item whose value
        // changed from "1" to "2" rather than a second item.
        Assert.Equal("2", (string)Assert.Single(read["items"]!.AsArray())!["value"]);
    }

    [Fact]
    public async Task Business_engine_filtered_by_name()
    {
        var m = Guid.NewGuid();
        // Both rows share module m; Name=price matches "price_calc" but not "tax", so the Name
        // filter matches part of a name.
        var (_, read) = await CrudAsync("/api/app/business-engine",
            new { appModuleId = m, title = "Pricing", name = "price_calc" }, new { appModuleId = m, title = "Pricing", name = "tax" }, $"AppModuleId={m}&Name=price",
            _ => new { appModuleId = m, title = "Pricing 2", name = "price_calc" });
        Assert.Equal("Pricing 2", (string)read["title"]);
    }

    [Fact]
    public async Task Business_flow_filtered_by_describe()
    {
        var m = Guid.NewGuid();
        var tag = Tag();
        // The tag appears only in the first row's describe, yet it is passed as Title; the single
        // match shows that the Title filter also searches describe.
        var (_, read) = await CrudAsync("/api/app/business-flow",
            new { appModuleId = m, title = "Approve", describe = tag }, new { appModuleId = m, title = "Reject" }, $"AppModuleId={m}&Title={tag}",
            _ => new { appModuleId = m, title = "Approve 2", describe = tag });
        Assert.Equal("Approve 2", (string)read["title"]);
    }

    [Fact]
    public async Task User_portal()
    {
        var tag = Tag();
        // Prefixing the tag with "A" makes the filter match the first title only, while the "B"
        // row carries the same tag.
        var (_, read) = await CrudAsync("/api/app/user-portal",
            new { title = "A" + tag }, new { title = "B" + tag }, $"Title=A{tag}", _ => new { title = "A" + tag, describe = "home" });
        Assert.Equal("home", (string)read["describe"]);
    }

    [Fact]
    public async Task Print_definition_filtered_by_page()
    {
        var page = Guid.NewGuid();
        // Both rows are titled "Invoice", so only PageId tells them apart.
        var (_, read) = await CrudAsync("/api/app/print-definition",
            new { title = "Invoice", pageId = page }, new { title = "Invoice", pageId = Guid.NewGuid() }, $"PageId={page}",
            _ => new { title = "Receipt", pageId = page });
        Assert.Equal("Receipt", (string)read["title"]);
    }

    [Fact]
    public async Task Notification_template_filtered_by_its_formulas()
    {
        var tag = Tag();
        // The other row has T+tag in its name and title formula but S+tag only in its content
        // formula. It therefore passes the TitleFormula filter but fails SubTitleFormula, and the
        // single match shows that each filter checks its own field and both must hold.
        var (_, read) = await CrudAsync("/api/app/notification-template",
            new { name = "N", titleFormula = "T" + tag, subTitleFormula = "S" + tag, contentFormula = "C" },
            new { name = "T" + tag, titleFormula = "T" + tag, subTitleFormula = "X", contentFormula = "S" + tag },
            $"TitleFormula=T{tag}&SubTitleFormula=S{tag}",
            _ => new { name = "N", titleFormula = "T" + tag, subTitleFormula = "S" + tag, contentFormula = "C2" });
        Assert.Equal("C2", (string)read["contentFormula"]);
    }

    [Fact]
    public async Task External_system_filtered_by_auth_type()
    {
        var tag = Tag();
        // Both rows share the name tag; AuthType=1 excludes the second row, which sends 0. The
        // update changes authType to 2, which reads back as a number.
        var (_, read) = await CrudAsync("/api/app/external-system",
            new { name = tag, baseUrl = "http://localhost:5000", authType = 1 }, new { name = tag, authType = 0 }, $"Name={tag}&AuthType=1",
            _ => new { name = tag, baseUrl = "http://localhost:5001", authType = 2 });
        Assert.Equal(2, (int)read["authType"]);
    }

    [Fact]
    public async Task External_api_filtered_by_system()
    {
        var system = Guid.NewGuid();
        // Name, method and path are the same in both rows, so only ExternalSystemId tells them
        // apart.
        var (_, read) = await CrudAsync("/api/app/external-api",
            new { externalSystemId = system, name = "Orders", httpMethod = 0, path = "/orders" },
            new { externalSystemId = Guid.NewGuid(), name = "Orders", httpMethod = 0, path = "/orders" }, $"ExternalSystemId={system}",
            _ => new { externalSystemId = system, name = "Orders", httpMethod = 1, path = "/orders/add" });
        Assert.Equal("/orders/add", (string)read["path"]);
    }

    /// <summary>
    /// Builds the update list for a parameter collection from the create response. The row named
    /// keep goes back with its server id and value "changed", and a row named "added" arrives with
    /// the client-chosen Added id. Every other row, such as "dropped", is left out.
    /// </summary>
    private static object Parameters(JsonNode created, string keep) => new object[]
    {
        new { id = (string)created!.AsArray().First(p => (string)p!["name"] == keep)!["id"], name = keep, value = "changed" },
        new { id = Added, name = "added", value = "new" }
    };

    /// <summary>A new parameter that arrives with its own id (the designer gives one).</summary>
    private static readonly Guid Added = Guid.NewGuid();

    private static void AssertSynced(JsonNode parameters)
    {
        // Order sorts the name:value pairs so the check ignores server order. Exactly "added:new"
        // and "kept:changed" must remain, which shows the omitted row was deleted and the kept one
        // updated.
        Assert.Equal(new[] { "added:new", "kept:changed" }, parameters!.AsArray().Select(p => $"{p!["name"]}:{p["value"]}").Order());
        // The new row must keep the id sent in the update rather than get one made by the server.
        Assert.Contains(parameters.AsArray(), p => (Guid)p!["id"] == Added);
    }

    [Fact]
    public async Task Control_designer_parameters_are_synced_on_update()
    {
        var tag = Tag();
        // The create response's parameters carry server ids, which Parameters reads to address
        // "kept".
        var (_, read) = await CrudAsync("/api/app/control-designer",
            new { title = "A" + tag, controlParameters = new[] { new { name = "kept", value = "1" }, new { name = "dropped", value = "2" } } },
            new { title = "B" + tag }, $"Title=A{tag}",
            c => new { title = "A" + tag, controlParameters = Parameters(c["controlParameters"], "kept") });
        AssertSynced(read["controlParameters"]);
    }

    [Fact]
    public async Task Business_menu_parameters_are_synced_on_update()
    {
        var m = Guid.NewGuid();
        var (_, read) = await CrudAsync("/api/app/business-menu",
            new { appModuleId = m, title = "Orders", businessMenuType = 1, menuParameters = new[] { new { name = "kept", value = "1" }, new { name = "dropped", value = "2" } } },
            new { appModuleId = m, title = "Stock" }, $"AppModuleId={m}&Title=Ord",
            c => new { appModuleId = m, title = "Orders", menuParameters = Parameters(c["menuParameters"], "kept") });
        // A menu posted without parentMenuId reads back with isMainMenu true; the tree test below
        // shows that a child reads false.
        Assert.True((bool)read["isMainMenu"]);
        AssertSynced(read["menuParameters"]);
    }

    [Fact]
    public async Task Business_menus_are_listed_as_a_tree_and_deleted_with_their_children()
    {
        var client = _api.Client;
        var m = Guid.NewGuid();
        // Local helper that posts a menu in module m under parent (null for a top-level menu) and
        // returns the new id.
        async Task<string> Create(string title, string parent) =>
            (string)(await client.SendJsonAsync(HttpMethod.Post, "/api/app/business-menu", new { appModuleId = m, title, parentMenuId = parent }))["id"];
        var root = await Create("Sales", null);
        var child = await Create("Orders", root);
        var grandchild = await Create("Returns", child);

        var tree = await client.SendJsonAsync(HttpMethod.Get, $"/api/app/business-menu?AppModuleId={m}");
        // The list returns only top-level menus, with children nested under subBusinessMenus, so
        // the module's three menus come back as one item.
        var node = Assert.Single(tree["items"]!.AsArray())!;
        Assert.Equal(root, (string)node["id"]);
        node = Assert.Single(node["subBusinessMenus"]!.AsArray())!;
        Assert.False((bool)node["isMainMenu"]);
        Assert.Equal(grandchild, (string)Assert.Single(node["subBusinessMenus"]!.AsArray())!["id"]);

        // Deleting only the root must also remove the child and grandchild, which the 404 on each
        // id checks.
        await client.SendJsonAsync(HttpMethod.Delete, $"/api/app/business-menu/{root}");
        foreach (var id in new[] { root, child, grandchild })
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/app/business-menu/{id}")).StatusCode);
    }
}
