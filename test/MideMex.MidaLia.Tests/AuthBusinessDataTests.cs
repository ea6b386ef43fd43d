using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.Authentications;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Xunit;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class AuthBusinessDataTests(ApiFixture api)
{
    private const string Url = "/api/app/auth-business-data/";
    /// <summary>
    /// Shared by every test in the class. Whichever test awaits it first builds the data, once per
    /// run. The tests of one xUnit collection run one at a time, so the ??= does not race.
    /// </summary>
    private static Task _setup;
    private static Guid _auth, _head, _line, _hidden;

    private Task<JsonNode> Post(string url, object body) => api.Client.SendJsonAsync(HttpMethod.Post, url.StartsWith('/') ? url : Url + url, body);

    private async Task CreateAsync()
    {
        await using var db = new Npgsql.NpgsqlConnection(ApiFixture.ConnectionString);
        await db.OpenAsync();
        // A separate database holds the business tables. It is rebuilt each run so tables from an
        // earlier run never remain.
        await new Npgsql.NpgsqlCommand("DROP DATABASE IF EXISTS midalia_auth_business_data WITH (FORCE); CREATE DATABASE midalia_auth_business_data", db).ExecuteNonQueryAsync();
        var ds = (Guid)(await Post("/api/app/data-source-definition", new { serverAddress = "localhost", port = 5432, dataBaseName = "midalia_auth_business_data", userName = "postgres", password = "postgres" }))["id"];
        var module = (await Post("/api/app/data-table-module", new { dataSourceDefinitionId = ds }))["id"];
        using var scope = api.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // clerk gets no grant. It shares the admin password so LoginAsync can sign it in with the
        // same constant.
        await sp.GetRequiredService<IdentityUserManager>().CreateAsync(new IdentityUser(Guid.NewGuid(), "clerk", "clerk@x.example"), ApiFixture.AdminPassword);
        async Task<Guid> Add<T>(T e) where T : class, Volo.Abp.Domain.Entities.IEntity<Guid> => (await sp.GetRequiredService<IRepository<T, Guid>>().InsertAsync(e, true)).Id;
        async Task<(Guid, Guid)> Table(string code, params (string, int)[] fields)
        {
            var table = await Post("/api/app/data-table-definition", new { code, dataTableModuleId = module, dataTableFields = fields.Select(f => new { title = f.Item1, code = f.Item1, dataType = f.Item2 }) });
            // Index 1 is the second field in request order: Name for "h" and Qty for "l".
            return ((Guid)table["id"], (Guid)table["dataTableFields"]![1]!["id"]);
        }
        // page is a new id with no page definition behind it. Its view and data controls are
        // inserted straight through the repositories.
        var ((h, name), (l, qty), page) = (await Table("h", ("Id", 5), ("Name", 0), ("IsDeleted", 4)), await Table("l", ("Id", 5), ("Qty", 1), ("HeadId", 5)), Guid.NewGuid());
        _head = await Add(new ViewControl { PageDefinitionId = page, Code = "head", DataTableDefinitionId = h, DataSourceId = ds });
        // line is a child of head, and its rows point at their head through HeadId.
        _line = await Add(new ViewControl { PageDefinitionId = page, ParentViewControlId = _head, Code = "line", RowCount = 2, DataTableDefinitionId = l, DataSourceId = ds, AssociateForeignKeyCode = "HeadId", AssociateForeignKeyTitle = "HeadId" });
        // _hidden has no entry in the definition below, so querying it returns no rows.
        _hidden = await Add(new ViewControl { PageDefinitionId = page, ParentViewControlId = _head, Code = "x", DataTableDefinitionId = h, DataSourceId = ds });
        await Add(new DataControl { ViewControlId = _head, Code = "name", Title = "Name", DataFieldId = name });
        await Add(new DataControl { ViewControlId = _line, Code = "qty", Title = "Qty", DataFieldId = qty });
        // Only head and line can be read and edited under this definition.
        _auth = await Add(new AuthorizationDefinition { PageId = page, AuthViewControls = { new() { ViewControlId = _head, IsRead = true, IsEdit = true }, new() { ViewControlId = _line, IsRead = true, IsEdit = true } } });
        // Granting to the admin role is what lets the fixture's client through. clerk has no such
        // grant.
        await Add(new Authorization { AuthorizationScopeType = SystemDictionaries.Authorizations.AuthorizationScopeType.Role, AuthorizationDefinitionId = _auth,
            AuthorizationScopeId = (await sp.GetRequiredService<IdentityRoleManager>().FindByNameAsync("admin")).Id });
    }

    private static object Filter(string key, string value) => new[] { new { key, value } };

    private Task<JsonNode> Query(object body) => Post($"query-view-data?authId={_auth}", body);

    private async Task<int> CountAsync(Guid view, string key, string value) => (int)(await Query(new { viewId = view, filterConditions = Filter(key, value) }))["totalCount"];

    private async Task<Guid> SaveAsync(string name, params int[] qty)
    {
        await (_setup ??= CreateAsync());
        var id = Guid.NewGuid();
        // DataStatus as these tests use it: 1 adds a row, 2 updates it, 3 deletes it.
        await Post("save-page", new { authId = _auth, viewDataList = new[] { new { viewId = _head, businessDataList = new[] { new Row { ["Id"] = id, ["Name"] = name, ["DataStatus"] = 1 } },
            subViewDataList = new[] { new { viewId = _line, businessDataList = qty.Select(q => new Row { ["Qty"] = q, ["HeadId"] = id, ["DataStatus"] = 1 }) } } } } });
        return id;
    }

    private Task Save(Row row) => Post($"save-view?authId={_auth}", new { viewId = _head, businessDataList = new[] { row } });

    [Fact]
    public async Task Saved_rows_are_read_and_deleted_an_unreadable_view_is_empty()
    {
        // A fresh name makes the filters match only this test's rows in the shared database.
        var name = $"{Guid.NewGuid()}";
        var id = await SaveAsync(name, 1, 2);
        var read = await Query(new { viewId = _head, includeSubData = true, filterConditions = Filter("<Head>.<Name>", name) });
        Assert.Equal(new[] { 1, 2 }, read["subViewDataList"]![0]!["businessDataList"]!.AsArray().Select(a => (int)a!["Qty"]).Order());

        await Save(new Row { ["Id"] = id, ["Name"] = name + "x", ["DataStatus"] = 2 });
        var page = await Post("query-page-data", new { authId = _auth, getListViewDatas = new[] { new { viewId = _head, filterConditions = Filter("Name", name + "x") } } });
        Assert.Equal(id, (Guid)page["viewDataList"]![0]!["businessDataList"]![0]!["Id"]);
        Assert.Empty((await Query(new { viewId = _hidden }))["businessDataList"]!.AsArray());

        await Save(new Row { ["Id"] = id, ["DataStatus"] = 3 });
        Assert.Equal(0, await CountAsync(_head, "Name", name + "x"));
    }

    [Fact]
    public async Task A_user_without_the_grant_is_refused()
    {
        await (_setup ??= CreateAsync());
        var response = await (await api.LoginAsync("clerk", ApiFixture.AdminPassword)).PostAsJsonAsync($"{Url}query-view-data?authId={_auth}", new { });
        // The refusal is recognised by the server's message text, not by the status code.
        Assert.Contains("用户没有权限", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Exported_rows_are_imported_with_their_lines()
    {
        // A random Qty makes the line count below include only this test's lines.
        string name = $"{Guid.NewGuid()}", qty = $"{Random.Shared.Next(9, 1 << 30)}";
        await SaveAsync(name, int.Parse(qty), int.Parse(qty));
        await SaveAsync(name, int.Parse(qty), int.Parse(qty));
        var file = await Post("export-data", new { authId = _auth, getListViewDatas = new[] { new { viewId = _head, includeSubData = true, filterConditions = Filter("Name", name) } } });

        var path = AppContext.BaseDirectory + file["filePath"];
        async Task ImportAsync() => Assert.Contains("\"isSuccess\":true", await (await api.Client.PostAsync($"{Url}import-data?authId={_auth}",
            new MultipartFormDataContent { { new ByteArrayContent(await File.ReadAllBytesAsync(path)), "file", "a.xlsx" } })).Content.ReadAsStringAsync());
        await ImportAsync();
        // Before the import there are 2 heads with 2 lines each. The import doubles that: 4 heads
        // and 8 lines.
        Assert.Equal(4, await CountAsync(_head, "Name", name));
        Assert.Equal(8, await CountAsync(_line, "Qty", qty));

        // rows without keys: a line without its head's key joins no head
        using (var book = new ClosedXML.Excel.XLWorkbook(path))
        {
            // Rows 2–9 cover every data row here. Each sheet holds at most 4 rows: 2 heads or 4
            // lines.
            foreach (var sheet in book.Worksheets)
                foreach (var key in sheet.Row(1).CellsUsed().Where(c => c.GetString() is "Id" or "HeadId")) sheet.Range(2, key.Address.ColumnNumber, 9, key.Address.ColumnNumber).Clear();
            // The file is written back to path, which is the file ImportAsync reads.
            book.Save();
        }
        await ImportAsync();
        Assert.Equal(6, await CountAsync(_head, "Name", name));
        // Heads go from 4 to 6, but the keyless lines join no head and leave the line count at 8.
        Assert.Equal(8, await CountAsync(_line, "Qty", qty));
    }
}
