/*
 * Tests the data-source side of the API against a real PostgreSQL database. It covers source and
 * module definitions, tables whose columns follow field changes, and stored procedures with their
 * execution. It also covers data factories that preview a join and submit it as a view, and
 * dashboard previews. The database and one source with a "Sales" module are created on first use
 * and shared by every test through a cached task. SqlAsync writes raw SQL straight into the
 * database, and SchemaAsync reads back what the platform built there as JSON text, so tests can
 * compare exact column names and types.
 */
using System.Text.Json.Nodes;
using Npgsql;
using Xunit;

namespace MideMex.MidaLia.Tests;

/// <summary>Data sources, table modules, tables, schema, procedures, data factories and dashboards, on the database midalia_datasources.</summary>
[Collection("api")]
public class DataSourceTests
{
    private const string Db = "midalia_datasources";
    /// <summary>
    /// A per-run module id used by the list filters, so rows without it stay out of the results.
    /// </summary>
    private static readonly string AppModule = Guid.NewGuid().ToString();
    /// <summary>
    /// Cached task, so the drop, create and source set-up happen once per run whichever test comes
    /// first.
    /// </summary>
    private static Task<(string Ds, string Module)> _source;
    private readonly HttpClient _client;
    private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put;

    public DataSourceTests(ApiFixture api) => _client = api.Client;

    private Task<(string Ds, string Module)> SourceAsync() => _source ??= CreateSourceAsync();

    private async Task<(string, string)> CreateSourceAsync()
    {
        // Runs against the postgres database because PostgreSQL will not drop a database that the
        // session is connected to.
        await SqlAsync($"DROP DATABASE IF EXISTS {Db} WITH (FORCE)", "postgres");
        await SqlAsync($"CREATE DATABASE {Db}", "postgres");
        var ds = (string)(await PostDataSourceAsync("demo source"))["id"];
        // Prefix "s_" is what Table_module_is_listed_by_source_and_prefix filters on.
        var module = await _client.SendJsonAsync(Post, "/api/app/data-table-module", new { appModuleId = AppModule, dataSourceDefinitionId = ds, title = "Sales", prefix = "s_" });
        return (ds, (string)module["id"]);
    }

    private Task<JsonNode> PostDataSourceAsync(string title) => _client.SendJsonAsync(Post, "/api/app/data-source-definition",
        new { appModuleId = AppModule, title, serverAddress = "localhost", port = 5432, dataBaseName = Db, userName = "postgres", password = "postgres" });

    private static async Task SqlAsync(string sql, string db = Db)
    {
        // Copies the fixture's connection string and replaces only the database name.
        await using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ApiFixture.ConnectionString) { Database = db }.ConnectionString);
        await connection.OpenAsync();
        await new NpgsqlCommand(sql, connection).ExecuteNonQueryAsync();
    }

    private static object Fields(params (string Code, int Type, int Length)[] fields) =>
        fields.Select((f, i) => new { title = f.Code + " title", code = f.Code, dataType = f.Type, length = f.Length, sortNo = i }).ToArray();

    private async Task<JsonNode> DefineTableAsync(string code, params (string, int, int)[] fields) =>
        await _client.SendJsonAsync(Post, "/api/app/data-table-definition",
            new { title = code, code, dataTableModuleId = (await SourceAsync()).Module, dataTableFields = Fields(fields) });

    /// <summary>
    /// Returns the response as raw JSON text, and the name matches in part, so "item" finds
    /// demo_item.
    /// </summary>
    private async Task<string> SchemaAsync(string what, string name) =>
        (await _client.SendJsonAsync(Get, $"/api/app/data-schema/{what}?name={name}&dataSourceId={(await SourceAsync()).Ds}")).ToJsonString();

    [Fact]
    public async Task Data_source_is_created_listed_by_filter_updated_and_deleted()
    {
        var id = (string)(await PostDataSourceAsync("demo crm"))["id"];
        await PostDataSourceAsync("demo erp");
        // title=crm matches "demo crm" but not "demo erp".
        var list = await _client.SendJsonAsync(Get, $"/api/app/data-source-definition?appModuleId={AppModule}&title=crm");
        Assert.Equal(id, (string)list["items"]!.AsArray().Single()!["id"]);
        // Only some fields are sent, and the port read back shows the update took.
        await _client.SendJsonAsync(Put, $"/api/app/data-source-definition/{id}", new { appModuleId = AppModule, title = "demo crm2", port = 5433 });
        Assert.Equal(5433, (int)(await _client.SendJsonAsync(Get, $"/api/app/data-source-definition/{id}"))["port"]);
        await _client.SendJsonAsync(HttpMethod.Delete, $"/api/app/data-source-definition/{id}");
        // After the delete, the get no longer succeeds.
        Assert.False((await _client.GetAsync($"/api/app/data-source-definition/{id}")).IsSuccessStatusCode);
    }

    [Fact]
    public async Task Table_module_is_listed_by_source_and_prefix()
    {
        var (ds, module) = await SourceAsync();
        await _client.SendJsonAsync(Post, "/api/app/data-table-module", new { appModuleId = AppModule, dataSourceDefinitionId = ds, title = "Stock", prefix = "k_" });
        // This module has no appModuleId, and Stock has prefix k_, so only the shared Sales module
        // passes all three filters.
        await _client.SendJsonAsync(Post, "/api/app/data-table-module", new { dataSourceDefinitionId = ds, title = "Other module's", prefix = "s_" });
        var list = await _client.SendJsonAsync(Get, $"/api/app/data-table-module?appModuleId={AppModule}&dataSourceDefinitionId={ds}&prefix=s_");
        Assert.Equal(module, (string)list["items"]!.AsArray().Single()!["id"]);
    }

    [Fact]
    public async Task Stored_procedure_is_defined_with_parameters_and_listed_by_name()
    {
        var module = (await SourceAsync()).Module;
        var created = await _client.SendJsonAsync(Post, "/api/app/stored-procedure", new
        {
            appModuleId = AppModule, dataModuleId = module, title = "Add", name = "demo_add",
            parameters = new[] { new { code = "a", parameterType = 1, sortNo = 1, isOutPut = false }, new { code = "b", parameterType = 1, sortNo = 2, isOutPut = true }, new { code = "total", parameterType = 1, sortNo = 3, isOutPut = true } }
        });
        await _client.SendJsonAsync(Post, "/api/app/stored-procedure", new { appModuleId = AppModule, dataModuleId = module, title = "Other", name = "demo_other" });
        // name=add matches demo_add but not demo_other.
        var list = await _client.SendJsonAsync(Get, $"/api/app/stored-procedure?appModuleId={AppModule}&dataModuleId={module}&name=add");
        Assert.Equal((string)created["id"], (string)list["items"]!.AsArray().Single()!["id"]);
        created["title"] = "Sum";
        // The whole read node goes back with its changed title, and the parameter list still has
        // three entries afterwards.
        await _client.SendJsonAsync(Put, $"/api/app/stored-procedure/{created["id"]}", created);
        var read = await _client.SendJsonAsync(Get, $"/api/app/stored-procedure/{created["id"]}");
        Assert.Equal(("Sum", 3), ((string)read["title"], read["parameters"]!.AsArray().Count));

        // The procedure is created only now, because defining it in the platform above did not
        // need it to exist in the database.
        await SqlAsync("CREATE OR REPLACE PROCEDURE demo_add(a integer, INOUT b integer, OUT total integer) LANGUAGE plpgsql AS $$ BEGIN total := a + b; END $$");
        var result = await _client.SendJsonAsync(Post, "/api/app/exec-stored-procedure/execution-stored-procedure",
            new { id = (string)created["id"], parameters = new { a = 2, b = "3" } });
        Assert.Equal(5, (int)result["total"]);
        Assert.Contains("demo_add", await SchemaAsync("system-procedures", "demo_"));
        var parameters = JsonNode.Parse(await SchemaAsync("procedure-parameters", "demo_add"))!.AsArray();
        // Both the INOUT and the OUT arguments are reported as output, in argument order.
        Assert.Equal(new[] { false, true, true }, parameters.Select(p => (bool)p!["isOutPut"]));
    }

    [Fact]
    public async Task Table_is_created_in_the_source_and_its_columns_follow_the_fields()
    {
        // Types 5, 0 and 1 become uuid, character varying of the given length, and integer.
        var table = await DefineTableAsync("demo_item", ("Id", 5, 0), ("Name", 0, 20), ("Qty", 1, 0));
        // The first field, Id, comes back flagged as a system field.
        Assert.True((bool)table["dataTableFields"]![0]!["isSystemField"]);
        Assert.Contains("demo_item", await SchemaAsync("system-table", "item"));
        Assert.Equal("""[{"name":"Id","dataType":"uuid"},{"name":"Name","dataType":"character varying(20)"},{"name":"Qty","dataType":"integer"}]""",
            await SchemaAsync("table-fields", "demo_item"));

        var fields = table["dataTableFields"]!.AsArray();
        // Widens Name from 20 to 50 in place.
        fields[1]!["length"] = 50;
        var price = Guid.NewGuid();
        // Price is put first in the array, but with sortNo 9 and an id chosen by the test.
        fields.Insert(0, JsonNode.Parse($$"""{"id":"{{price}}","title":"Price","code":"Price","dataType":2,"sortNo":9}"""));
        await _client.SendJsonAsync(Put, $"/api/app/data-table-definition/{table["id"]}",
            new { title = "demo_item", code = "demo_item", dataTableModuleId = table["dataTableModuleId"], dataTableFields = fields });
        // Name is altered to length 50, and Price is added as a numeric column after the existing
        // ones.
        Assert.Contains("""{"name":"Name","dataType":"character varying(50)"},{"name":"Qty","dataType":"integer"},{"name":"Price","dataType":"numeric"}""",
            await SchemaAsync("table-fields", "demo_item"));
        var read = await _client.SendJsonAsync(Get, $"/api/app/data-table-definition/{table["id"]}");
        // Fields are read back in sortNo order, so Price is last although it was sent first, and
        // it keeps the id the test gave it.
        Assert.Equal(new[] { "Id", "Name", "Qty", "Price" }, read["dataTableFields"]!.AsArray().Select(f => (string)f!["code"]));
        Assert.Equal(price, (Guid)read["dataTableFields"]![3]!["id"]);
        // Only needs to succeed on the new table.
        await _client.SendJsonAsync(Get, $"/api/app/dynamic-data-test/{table["id"]}");
        var list = await _client.SendJsonAsync(Get, "/api/app/data-table-definition/data-table-list?title=demo_item");
        // The list joins each table to its source and module titles.
        Assert.Equal(("demo source", "Sales"), ((string)list["items"]![0]!["dataBaseTitle"], (string)list["items"]![0]!["dataModelTitle"]));
        // With an empty id, the check answers false for the code demo_item, which this table
        // already uses.
        Assert.False((bool)await _client.SendJsonAsync(Post, $"/api/app/data-table-definition/{Guid.Empty}/check-table-code?tableCode=demo_item"));
    }

    [Fact]
    public async Task Duplicate_field_codes_are_refused()
    {
        var response = await _client.PostAsync("/api/app/data-table-definition", System.Net.Http.Json.JsonContent.Create(new
        { title = "demo_dup", code = "demo_dup", dataTableModuleId = (await SourceAsync()).Module, dataTableFields = Fields(("Name", 0, 10), ("Name", 1, 0)) }));
        Assert.False(response.IsSuccessStatusCode);
        // The error text names the repeated Code.
        Assert.Contains("Code重复", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Data_factory_previews_a_join_and_submits_its_view()
    {
        var ds = (await SourceAsync()).Ds;
        await DefineTableAsync("demo_customer", ("Id", 5, 0), ("Name", 0, 20));
        await DefineTableAsync("demo_order", ("Id", 5, 0), ("CustomerId", 5, 0), ("Amount", 1, 0));
        // Ann gets two orders (5 and 7) and Bob one (1), so the join yields three rows.
        await SqlAsync("""
            INSERT INTO demo_customer VALUES ('00000000-0000-0000-0000-000000000001', 'Ann'), ('00000000-0000-0000-0000-000000000002', 'Bob');
            INSERT INTO demo_order VALUES (gen_random_uuid(), '00000000-0000-0000-0000-000000000001', 5), (gen_random_uuid(), '00000000-0000-0000-0000-000000000001', 7), (gen_random_uuid(), '00000000-0000-0000-0000-000000000002', 1);
            """);
        string c = Guid.NewGuid().ToString(), o = Guid.NewGuid().ToString(), j = Guid.NewGuid().ToString(), v = Guid.NewGuid().ToString();
        // Counter behind sortNo: each Map call takes the next value, so maps are ordered as
        // written.
        var n = 0;
        // sourceNodeId is null for table nodes and names the child node for the join and the view.
        // A null targetField keeps the source field's name, as the view columns checked below
        // show.
        object Map(string node, string source, string field, string target) => new { dataNodeId = node, sourceNodeId = source, sourceField = field, targetField = target, sortNo = n++ };
        // Node types as used here: 0 reads a table, 1 joins customer Id to order CustomerId, and 2
        // takes the join as the output view named by code.
        var factory = new
        {
            appModuleId = AppModule, title = "Sales", code = "demo_sales", dataSourceId = ds,
            dataNodes = new object[]
            {
                new { id = c, dataNodeType = 0, tableName = "demo_customer" }, new { id = o, dataNodeType = 0, tableName = "demo_order" },
                new { id = j, dataNodeType = 1, joinConditionMethod = 1, leftNodeId = c, leftField = "Id", rightNodeId = o, rightField = "CustomerId" },
                new { id = v, dataNodeType = 2, leftNodeId = j }
            },
            dataNodeMaps = new[] { Map(c, null, "Id", "Id"), Map(c, null, "Name", "Customer"), Map(o, null, "CustomerId", null), Map(o, null, "Amount", null), Map(j, c, "Customer", null), Map(j, o, "Amount", null), Map(v, j, "Customer", null), Map(v, j, "Amount", "Total") }
        };
        // Previewing the join node with skip 1 and take 2 reports all three joined rows in
        // totalCount but returns only two.
        var preview = await _client.SendJsonAsync(Post, "/api/app/data-factory/preview-data", new { dataFactory = factory, previewNodeId = j, skipCount = 1, maxResultCount = 2 });
        Assert.Equal(3, (int)preview["totalCount"]);
        Assert.Equal(2, preview["items"]!.AsArray().Count);
        // The renamed Customer field is present in the preview rows.
        Assert.NotNull(preview["items"]![0]!["Customer"]);

        var created = await _client.SendJsonAsync(Post, "/api/app/data-factory", factory);
        // The saved query nests the join's sub-queries down to the customer table node.
        Assert.Equal("demo_customer", (string)created["dataFactoryQuery"]!["subQuery"]!["subQuery"]!["tableName"]);
        created["title"] = "Sales 2";
        var id = (string)created["id"];
        // The id goes only in the URL of the update.
        created.AsObject().Remove("id");
        Assert.Equal("Sales 2", (string)(await _client.SendJsonAsync(HttpMethod.Put, $"/api/app/data-factory/{id}", created))["title"]);
        // Submitting creates the view demo_sales in the database.
        await _client.SendJsonAsync(Post, $"/api/app/data-factory/submit-data-factory?input={id}");
        // View columns keep the renamed targets and carry the source column types: Name's
        // character varying(20) as Customer, and Amount's integer as Total.
        Assert.Equal("""[{"name":"Customer","dataType":"character varying(20)"},{"name":"Total","dataType":"integer"}]""", await SchemaAsync("view-fields", "demo_sales"));
        Assert.Contains("demo_sales", await SchemaAsync("system-view", "sales"));
    }

    [Fact]
    public async Task Dashboard_previews_table_data_sorted_and_paged()
    {
        var table = await DefineTableAsync("demo_dash", ("Id", 5, 0), ("Name", 0, 20), ("Qty", 1, 0));
        await SqlAsync("INSERT INTO demo_dash VALUES (gen_random_uuid(), 'a', 2), (gen_random_uuid(), 'b', 9), (gen_random_uuid(), 'c', 5)");
        var dashboard = await _client.SendJsonAsync(Post, "/api/app/data-dashboard", new
        {
            title = "demo board",
            dashboardControls = new[] { new { title = "Top", tableId = table["id"]!.ToString(), parameterBinds = new[] { new { parameterCode = "x", fieldCode = "Qty" } } } }
        });
        var read = await _client.SendJsonAsync(Get, $"/api/app/data-dashboard/{dashboard["id"]}");
        // Parameter binds survive the round trip.
        Assert.Equal("Qty", (string)read["dashboardControls"]![0]!["parameterBinds"]![0]!["fieldCode"]);

        var rows = await _client.SendJsonAsync(Post, "/api/app/data-dashboard/query-preview-data", new
        { tableId = table["id"]!.ToString(), fields = new[] { "Name", "Qty" }, sorting = new[] { new { key = "Qty", isDescending = true } }, skipCount = 0, maxResultCount = 2 });
        // Sorted by Qty descending and cut to two rows, giving 9 then 5, with only the requested
        // Name and Qty columns and no Id.
        Assert.Equal("""[{"Name":"b","Qty":9},{"Name":"c","Qty":5}]""", rows.ToJsonString());
    }
}
