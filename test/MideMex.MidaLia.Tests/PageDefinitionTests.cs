/*
 * Tests page definitions saved as one nested document. A page holds layouts, views with sub-views,
 * data controls, joins and buttons, page buttons, and data linkages with child lists of their own.
 * CreatePageAsync posts the same nested page for every test, and the tests read it back, update it
 * by editing the returned JSON, query its structure endpoints and list it. InsertAsync writes
 * setup rows straight to repositories, such as a menu pointing at the page or a data table with
 * fields. The last test covers data transmissions, which map views and fields between pages.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.BusinessDefinitions.BusinessMenus;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class PageDefinitionTests
{
    private const string Url = "/api/app/page-definition";
    private readonly ApiFixture _api;
    public PageDefinitionTests(ApiFixture api) => _api = api;

    /// <summary>
    /// Inserts an entity through its generic repository in a fresh DI scope. autoSave commits the
    /// entity before the scope is disposed, so later API calls see the row.
    /// </summary>
    private async Task<T> InsertAsync<T>(T entity) where T : class, Volo.Abp.Domain.Entities.IEntity<Guid>
    {
        using var scope = _api.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IRepository<T, Guid>>().InsertAsync(entity, autoSave: true);
    }

    /// <summary>A MES page: layout "main", view "head" (two data controls, a join, a print button) with sub-view "line", a page button and a linkage.</summary>
    private async Task<JsonNode> CreatePageAsync(Guid tableId = default) =>
        await _api.Client.SendJsonAsync(HttpMethod.Post, Url, new
        {
            title = "Order " + Guid.NewGuid(), appModuleId = Guid.NewGuid(), pageType = 1,
            layoutControls = new[] { new { code = "main", sortNo = 1 } },
            viewControls = new[]
            {
                new
                {
                    // The code "main" ties the view to the layout control above by code, not by
                    // id. dataTableDefinitionId links the view to a table whose fields the
                    // structure endpoint appends.
                    code = "head", title = "Head", layoutControlCode = "main", sortNo = 1, dataTableDefinitionId = tableId,
                    dataControls = new[] { new { code = "no", title = "No", sortNo = 2 }, new { code = "name", title = "Name", sortNo = 1 } },
                    viewControls = new[] { new { code = "line", title = "Line", layoutControlCode = "main", sortNo = 1 } },
                    joinConditions = new[] { new { sortNo = 1 } },
                    viewButtons = new[] { new { sortNo = 1, buttonCategory = 1, bindPrintId = Guid.NewGuid() } }
                }
            },
            pageButtons = new[] { new { sortNo = 1 } },
            dataLinkages = new[]
            {
                new
                {
                    // Assignments are posted with sortNo 2 then 1 so the read can show that they
                    // come back sorted by sortNo.
                    sortNo = 1, triggerConditions = new[] { new { sortNo = 1 } }, assignments = new[] { new { sortNo = 2 }, new { sortNo = 1 } },
                    pageEvents = new[] { new { sortNo = 1 } }, pageStateControls = new[] { new { sortNo = 1 } }
                }
            }
        });

    [Fact]
    public async Task Page_is_saved_and_read_back_whole_and_listed()
    {
        var page = await CreatePageAsync();
        var read = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}/{page["id"]}");

        Assert.Equal("main", (string)read["layoutControls"]![0]!["code"]);
        var head = read["viewControls"]!.AsArray().Single()!;
        Assert.Equal("main", (string)head["layoutControlCode"]);
        // Data controls were posted as "no" (sortNo 2) then "name" (sortNo 1), and the read
        // returns them in sortNo order.
        Assert.Equal(new[] { "name", "no" }, head["dataControls"]!.AsArray().Select(a => (string)a!["code"]));
        Assert.Equal("line", (string)head["viewControls"]!.AsArray().Single()!["code"]);
        Assert.Single(head["joinConditions"]!.AsArray());
        Assert.Single(head["viewButtons"]!.AsArray());
        Assert.Single(read["pageButtons"]!.AsArray());
        var linkage = read["dataLinkages"]!.AsArray().Single()!;
        Assert.Equal(new[] { 1, 2 }, linkage["assignments"]!.AsArray().Select(a => (int)a!["sortNo"]));
        Assert.Single(linkage["pageEvents"]!.AsArray());

        // Title=Order matches part of the page's "Order <guid>" title, and the fresh appModuleId
        // keeps other pages out.
        var list = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}?AppModuleId={read["appModuleId"]}&Title=Order&PageType=1");
        Assert.Equal((string)page["id"], (string)list["items"]!.AsArray().Single()!["id"]);
        // An unknown page id answers 404.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _api.Client.GetAsync($"{Url}/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Update_adds_a_view_drops_another_and_syncs_the_linkage()
    {
        var page = await CreatePageAsync();
        // The update starts from the create response, so every child that is kept carries its
        // server id.
        var head = page["viewControls"]![0]!;
        // Replacing head's sub-views with "note", which has no id, adds a new view and drops
        // "line".
        head["viewControls"] = new JsonArray(new JsonObject { ["code"] = "note", ["title"] = "Note", ["layoutControlCode"] = "main" });
        var linkage = page["dataLinkages"]![0]!;
        // Removing one assignment and adding a page event without an id checks that the linkage's
        // child lists are synced rather than merged.
        linkage["assignments"]!.AsArray().RemoveAt(0);
        linkage["pageEvents"]!.AsArray().Add(new JsonObject { ["sortNo"] = 2 });

        await _api.Client.SendJsonAsync(HttpMethod.Put, $"{Url}/{page["id"]}", page);
        var read = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}/{page["id"]}");

        var views = read["viewControls"]!.AsArray().Single()!["viewControls"]!.AsArray();
        Assert.Equal("note", (string)views.Single()!["code"]);
        var structure = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}/page-struct?pageId={page["id"]}");
        // page-struct lists each view once; head and note make 2, so the dropped "line" is gone.
        Assert.Equal(2, structure.AsArray().Count);
        linkage = read["dataLinkages"]![0]!;
        Assert.Single(linkage["assignments"]!.AsArray());
        Assert.Equal(2, linkage["pageEvents"]!.AsArray().Count);
    }

    [Fact]
    public async Task Delete_is_refused_while_a_menu_points_at_the_page()
    {
        var page = await CreatePageAsync();
        var id = Guid.Parse((string)page["id"]);
        // A menu whose AssociateKey is the page id is inserted directly, outside the API.
        await InsertAsync(new BusinessMenu { Title = "Orders", AssociateKey = id });

        var response = await _api.Client.DeleteAsync($"{Url}/{id}");
        Assert.False(response.IsSuccessStatusCode);
        // The refusal names the blocking menu by its title in the response body.
        Assert.Contains("Orders", await response.Content.ReadAsStringAsync());
        // The page still reads back, so the refused delete removed nothing.
        await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}/{id}");
    }

    [Fact]
    public async Task Page_and_view_structure_list_each_view_with_its_fields()
    {
        var table = new DataTableDefinition { Title = "Orders", Code = "orders" };
        // The field joins the table's collection before InsertAsync, so it is inserted together
        // with the table.
        table.DataTableFields.Add(new DataTableField { Title = "Amount", Code = "amount" });
        await InsertAsync(table);
        var page = await CreatePageAsync(table.Id);

        var structure = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}/page-struct?pageId={page["id"]}");
        var head = structure.AsArray().Single(a => (string)a!["code"] == "head")!;
        // A view's fields list its data controls in sortNo order, followed by the fields of its
        // linked data table.
        Assert.Equal(new[] { "name", "no", "amount" }, head["fields"]!.AsArray().Select(a => (string)a!["code"]));

        // The sub-view's id comes from the create response, because view-struct takes a view id.
        var lineId = page["viewControls"]![0]!["viewControls"]![0]!["id"];
        var line = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}/view-struct?viewId={lineId}");
        Assert.Equal("Line", (string)line["title"]);
    }

    [Fact]
    public async Task Mes_pages_come_with_their_prints()
    {
        var page = await CreatePageAsync();
        var mes = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Url}/mes-page");
        // mes-page lists pages together with their prints; this page's single print carries the
        // bindPrintId of head's view button.
        var prints = mes.AsArray().Single(a => (string)a!["id"] == (string)page["id"])!["prints"]!.AsArray();
        Assert.Equal((string)page["viewControls"]![0]!["viewButtons"]![0]!["bindPrintId"], (string)prints.Single()!["bindPrintId"]);
    }

    [Fact]
    public async Task Data_transmission_is_saved_with_its_maps_and_listed_by_page()
    {
        var pageId = Guid.NewGuid();
        var created = await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/data-transmission", new
        {
            title = "To invoice", pageDefinitionId = pageId,
            viewMaps = new[] { new { sourceViewId = Guid.NewGuid(), targetViewId = Guid.NewGuid(), dataMaps = new[] { new { sourceFieldId = Guid.NewGuid() } } } },
            viewConsistencyChecks = new[] { new { dataConsistencyChecks = new[] { new { sourceFieldId = Guid.NewGuid() } } } }
        });
        var read = await _api.Client.SendJsonAsync(HttpMethod.Get, $"/api/app/data-transmission/{created["id"]}");
        Assert.Single(read["viewMaps"]![0]!["dataMaps"]!.AsArray());
        Assert.Single(read["viewConsistencyChecks"]![0]!["dataConsistencyChecks"]!.AsArray());
        // Putting back the unchanged read still leaves one data map, so children sent with their
        // ids are not duplicated.
        await _api.Client.SendJsonAsync(HttpMethod.Put, $"/api/app/data-transmission/{created["id"]}", read);
        read = await _api.Client.SendJsonAsync(HttpMethod.Get, $"/api/app/data-transmission/{created["id"]}");
        Assert.Single(read["viewMaps"]![0]!["dataMaps"]!.AsArray());

        // Title=invoice matches part of "To invoice".
        var list = await _api.Client.SendJsonAsync(HttpMethod.Get, $"/api/app/data-transmission?PageDefinitionId={pageId}&Title=invoice");
        Assert.Equal("To invoice", (string)list["items"]!.AsArray().Single()!["title"]);
    }
}
