/*
 * Drives the business-data API over freshly defined pages. It covers saving a head row with its
 * line rows, querying, updating and deleting them, and reading control-backed pick lists. It also
 * exports to Excel, imports into another page and fills a print template to xlsx and pdf. All
 * pages share one data-table module whose PostgreSQL database is dropped and recreated once per
 * run, while each page gets its own randomly coded tables. PageAsync must run first, since
 * SaveOrderAsync and QueryAsync take their view ids from the head view node it returns.
 */
using System.Text.Json.Nodes;
using ClosedXML.Excel;
using Npgsql;
using Xunit;

namespace MideMex.MidaLia.Tests;

/// <summary>Business data, Excel and printing.</summary>
[Collection("api")]
public class BusinessDataTests
{
    private const string Url = "/api/app/business-data/", Io = "/api/app/import-and-export-data/", Db = "midalia_business_data";
    /// <summary>
    /// Static, so the database and module are set up once and reused by every test instance, and
    /// later calls await the same task.
    /// </summary>
    private static Task<JsonNode> _module;
    private readonly HttpClient _client;
    public BusinessDataTests(ApiFixture api) => _client = api.Client;

    private Task<JsonNode> PostAsync(string url, object body = null) => _client.SendJsonAsync(HttpMethod.Post, url, body);

    private async Task<JsonNode> ModuleAsync()
    {
        await using var db = new NpgsqlConnection(ApiFixture.ConnectionString);
        await db.OpenAsync();
        // WITH (FORCE) ends other sessions so the drop is not blocked, and recreating the database
        // leaves no tables from earlier runs.
        await new NpgsqlCommand($"DROP DATABASE IF EXISTS {Db} WITH (FORCE); CREATE DATABASE {Db}", db).ExecuteNonQueryAsync();
        var ds = await PostAsync("/api/app/data-source-definition", new { serverAddress = "localhost", port = 5432, dataBaseName = Db, userName = "postgres", password = "postgres" });
        return await PostAsync("/api/app/data-table-module", new { dataSourceDefinitionId = ds["id"] });
    }

    /// <summary>A new page over new tables: its view Head (Id, No, Amount) with sub-view Line (Id, OrderId, Item, Qty).</summary>
    private async Task<JsonNode> PageAsync()
    {
        var module = (string)(await (_module ??= ModuleAsync()))["id"];
        // Creates a table whose code is "biz_" plus a GUID, so no two pages share a table. It then
        // builds a view that binds one data control to each field the server returned.
        async Task<object> View(string title, object[] sub, params (string Code, int Type)[] fields)
        {
            var table = await PostAsync("/api/app/data-table-definition",
                new { code = "biz_" + Guid.NewGuid().ToString("N"), dataTableModuleId = module, dataTableFields = fields.Select(f => new { title = f.Code, code = f.Code, dataType = f.Type }) });
            return new
            {
                code = title.ToLower(), title, layoutControlCode = "main", dataTableDefinitionId = table["id"], associateForeignKeyCode = "OrderId", viewControls = sub,
                dataControls = table["dataTableFields"]!.AsArray().Select(f => new { code = f!["code"], dataFieldId = f["id"] })
            };
        }

        // Type codes follow the column mapping shown in the data-source tests: 5 uuid, 0 character
        // varying, 1 integer, 2 numeric. Line is built first because the head view embeds it as
        // its sub-view.
        var line = await View("Line", new object[0], ("Id", 5), ("OrderId", 5), ("Item", 0), ("Qty", 1));
        var page = await PostAsync("/api/app/page-definition", new { layoutControls = new[] { new { code = "main" } }, viewControls = new[] { await View("Head", new[] { line }, ("Id", 5), ("No", 0), ("Amount", 2)) } });
        var head = page["viewControls"]![0]!;
        // The page id is put on the head node so the export, template and print tests can reach
        // the page from it.
        head["pageId"] = (string)page["id"];
        return head;
    }

    /// <summary>
    /// Appends Id and DataStatus to the given values, and passing either of them again makes
    /// ToDictionary throw on the duplicate key. As the first test shows, status 1 saves new rows, 2
    /// changes an existing row and 3 removes it.
    /// </summary>
    private static object Row(Guid id, int status, params (string, object)[] values) => values.Append(("Id", id)).Append(("DataStatus", status)).ToDictionary(a => a.Item1, a => a.Item2);

    private async Task<Guid> SaveOrderAsync(JsonNode head, string no)
    {
        var id = Guid.NewGuid();
        // Each line row carries the new head Id in OrderId, which ties it to the head through the
        // view's foreign-key code.
        var lines = new[] { ("bolt", 3), ("nut", 4) }.Select(a => Row(Guid.NewGuid(), 1, ("OrderId", id), ("Item", a.Item1), ("Qty", a.Item2)));
        // The sub-view id is the one the server assigned to Line inside the head view.
        var sub = new[] { new { viewId = head["viewControls"]![0]!["id"], businessDataList = lines } };
        await PostAsync(Url + "save-page", new { viewDataList = new[] { new { viewId = head["id"], businessDataList = new[] { Row(id, 1, ("No", no), ("Amount", 12.5)) }, subViewDataList = sub } } });
        return id;
    }

    private static object Filter(string no) => new[] { new { key = "No", value = no } };

    /// <summary>
    /// Filters on the No column and asks for the sub-view rows too.
    /// </summary>
    private Task<JsonNode> QueryAsync(JsonNode view, string no) => PostAsync(Url + "query-view-data", new { viewId = view["id"], includeSubData = true, filterConditions = Filter(no) });

    [Fact]
    public async Task Rows_are_saved_with_sub_rows_read_back_updated_and_deleted()
    {
        var head = await PageAsync();
        var id = await SaveOrderAsync(head, "A1");
        var read = await QueryAsync(head, "A1");
        // One head row is found, with Amount read back as the decimal 12.5.
        Assert.Equal((1, 12.5m), ((int)read["totalCount"], (decimal)read["businessDataList"]![0]!["Amount"]));
        // Sorted, because the order of the line rows is not fixed.
        Assert.Equal(new[] { 3, 4 }, read["subViewDataList"]![0]!["businessDataList"]!.AsArray().Select(a => (int)a!["Qty"]).Order());

        // Saves one row through save-view, then counts the head rows whose No is now A2.
        async Task<int> Save(object row)
        {
            await PostAsync(Url + "save-view", new { viewId = head["id"], businessDataList = new[] { row } });
            return (int)(await QueryAsync(head, "A2"))["totalCount"];
        }

        // Status 2 rewrites No from A1 to A2, so the A2 query finds one row, and status 3 then
        // leaves none.
        Assert.Equal(1, await Save(Row(id, 2, ("No", "A2"))));
        Assert.Equal(0, await Save(Row(id, 3)));
    }

    [Fact]
    public async Task Open_window_and_drop_down_read_the_rows_and_values_behind_a_control()
    {
        var head = await PageAsync();
        await SaveOrderAsync(head, "B2");
        // B2 is saved before B1 so the sorted drop-down result below cannot come from insertion
        // order.
        await SaveOrderAsync(head, "B1");
        var no = (string)head["dataControls"]!.AsArray().First(c => (string)c!["code"] == "No")!["id"];
        // Both pick-list endpoints take the id of the No control and read the table behind its
        // view.
        var rows = await PostAsync(Url + "query-open-windows-data", new { dataControlId = no, filterConditions = Filter("B2") });
        Assert.Equal(12.5m, (decimal)rows.AsArray().Single()!["Amount"]);
        var values = await PostAsync(Url + "query-drop-down-data", new { dataControlId = no, sorting = new[] { new { key = "No" } } });
        // Sorting by No gives B1 then B2, and only these two rows exist because the page's table
        // is new.
        Assert.Equal(new[] { "B1", "B2" }, values.AsArray().Select(a => (string)a));
    }

    /// <summary>
    /// Joins the returned relative filePath to the test's base directory.
    /// </summary>
    private static string Local(JsonNode remote) => AppContext.BaseDirectory + (string)remote["filePath"];

    [Fact]
    public async Task Exported_rows_are_imported_into_an_empty_page()
    {
        var head = await PageAsync();
        await SaveOrderAsync(head, "C1");
        var file = await File.ReadAllBytesAsync(Local(await PostAsync(Io + $"export-data?pageId={head["pageId"]}")));
        // The target page has new tables but the same view codes, which the import matches against
        // the exported workbook.
        var target = await PageAsync();
        var form = new MultipartFormDataContent { { new ByteArrayContent(file), "file", "a.xlsx" } };
        // The body is checked as text for a successful result flag.
        Assert.Contains("\"isSuccess\":true", await (await _client.PostAsync(Io + $"import-data?pageId={target["pageId"]}", form)).Content.ReadAsStringAsync());
        var read = await QueryAsync(target, "C1");
        // Both line rows arrive, linked to the imported head row C1.
        Assert.Equal(new[] { "bolt", "nut" }, read["subViewDataList"]![0]!["businessDataList"]!.AsArray().Select(a => (string)a!["Item"]).Order());
    }

    [Fact]
    public async Task Template_has_a_sheet_per_view_with_its_column_titles()
    {
        using var file = new XLWorkbook(Local(await PostAsync(Io + $"export-template?pageId={(await PageAsync())["pageId"]}")));
        // Sheets are named by view code, and row 1 holds the field titles, which equal the codes
        // here. They are sorted because column order is not asserted.
        Assert.Equal(new[] { "Id", "Item", "OrderId", "Qty" }, file.Worksheet("line").Row(1).CellsUsed().Select(c => c.GetString()).Order());
    }

    [Fact]
    public async Task Print_fills_the_template_with_a_row_and_its_sub_rows_to_xlsx_and_pdf()
    {
        var head = await PageAsync();
        var row = await SaveOrderAsync(head, "D1");
        var print = (string)(await PostAsync("/api/app/print-definition", new { pageId = head["pageId"] }))["id"];
        var path = $"/{print}.xlsx";
        using var template = new XLWorkbook();
        // Placeholders take the form view title then field code. Row 1 reads the head, row 2
        // repeats per line row and row 3 holds a fixed "end" marker.
        template.AddWorksheet("order").Cell("A1").InsertData(new[] { new[] { "No. <Head>.<No>", "<Head>.<Amount>" }, new[] { "<Line>.<Item>", "<Line>.<Qty>" }, new[] { "end" } });
        template.SaveAs(AppContext.BaseDirectory + path);
        // Registering the workbook as an enclosure of the print definition is how the template is
        // found at print time.
        await PostAsync("/api/app/enclosure", new { associatedKey = print, enclosurePath = path });
        // An empty suffix prints to xlsx and "-to-pdf" prints to pdf, and both return a file path.
        Task<JsonNode> Print(string to) => _client.SendJsonAsync(HttpMethod.Get, $"/api/app/template-print/template-print{to}?Id={print}&BusinessDataId={row}");
        using var file = new XLWorkbook(Local(await Print("")));
        var sheet = file.Worksheet("order");
        // The placeholder is replaced inside its surrounding text, giving "No. D1", and the amount
        // lands as a number.
        Assert.Equal(("No. D1", 12.5), (sheet.Cell("A1").GetString(), sheet.Cell("B1").GetDouble()));
        // Rows 2 to 4 together hold both line rows and the "end" row, compared sorted as bolt3,
        // end, nut4, so the row each one lands on is not checked.
        Assert.Equal(new[] { "bolt3", "end", "nut4" }, new[] { 2, 3, 4 }.Select(r => sheet.Cell(r, 1).GetString() + sheet.Cell(r, 2).GetString()).Order());
        // A PDF file starts with the "%PDF" signature.
        Assert.StartsWith("%PDF", await File.ReadAllTextAsync(Local(await Print("-to-pdf"))));
    }
}
