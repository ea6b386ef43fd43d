using System.Text.Json.Nodes;
using ClosedXML.Excel;
using Npgsql;
using Xunit;

namespace MideMex.MidaLia.Tests;

/// <summary>Business data, Excel import/export and template printing on pages over tables in the database midalia_issue8_ds.</summary>
[Collection("api")]
public class BusinessDataTests
{
    private const string Url = "/api/app/business-data/";
    private static Task<string> _module;
    private readonly HttpClient _client;
    private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post;
    public BusinessDataTests(ApiFixture api) => _client = api.Client;

    private async Task<string> CreateModuleAsync()
    {
        await using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ApiFixture.ConnectionString) { Database = "postgres" }.ConnectionString);
        await connection.OpenAsync();
        await new NpgsqlCommand("DROP DATABASE IF EXISTS midalia_issue8_ds WITH (FORCE); CREATE DATABASE midalia_issue8_ds", connection).ExecuteNonQueryAsync();
        var ds = await _client.SendJsonAsync(Post, "/api/app/data-source-definition",
            new { title = "issue8", serverAddress = "localhost", port = 5432, dataBaseName = "midalia_issue8_ds", userName = "postgres", password = "postgres" });
        return (string)(await _client.SendJsonAsync(Post, "/api/app/data-table-module", new { dataSourceDefinitionId = ds["id"], title = "issue8" }))["id"];
    }

    /// <summary>A page over two new tables: view Head (Id, No, Amount) with sub-view Line (Id, OrderId, Item, Qty).</summary>
    private async Task<(string Page, string Head, string Line, string NoControl)> PageAsync()
    {
        var module = await (_module ??= CreateModuleAsync());
        Task<JsonNode> Table(params (string Code, int Type)[] fields) => _client.SendJsonAsync(Post, "/api/app/data-table-definition", new
        {
            title = "t", code = "issue8_" + Guid.NewGuid().ToString("N"), dataTableModuleId = module,
            dataTableFields = fields.Select((f, i) => new { title = f.Code, code = f.Code, dataType = f.Type, sortNo = i })
        });
        var head = await Table(("Id", 5), ("No", 0), ("Amount", 2));
        var line = await Table(("Id", 5), ("OrderId", 5), ("Item", 0), ("Qty", 1));
        object Controls(JsonNode table) => table["dataTableFields"]!.AsArray().Skip(1).Where(f => (string)f!["code"] != "OrderId").Select(f => new { code = (string)f!["code"], title = (string)f["code"], dataFieldId = f["id"] });
        var page = await _client.SendJsonAsync(Post, "/api/app/page-definition", new
        {
            title = "issue8", layoutControls = new[] { new { code = "main" } },
            viewControls = new[]
            {
                new
                {
                    code = "head", title = "Head", layoutControlCode = "main", dataTableDefinitionId = head["id"], dataControls = Controls(head),
                    viewControls = new[] { new { code = "line", title = "Line", layoutControlCode = "main", dataTableDefinitionId = line["id"], associateForeignKeyCode = "OrderId", dataControls = Controls(line) } }
                }
            }
        });
        var view = page["viewControls"]![0]!;
        return ((string)page["id"], (string)view["id"], (string)view["viewControls"]![0]!["id"], (string)view["dataControls"]!.AsArray().First(c => (string)c!["code"] == "No")!["id"]);
    }

    private static object Row(Guid id, int status, params (string, object)[] values) =>
        values.Append(("Id", id)).Append(("DataStatus", status)).ToDictionary(a => a.Item1, a => a.Item2);

    private async Task<Guid> SaveOrderAsync(string page, string head, string line, string no)
    {
        var id = Guid.NewGuid();
        await _client.SendJsonAsync(Post, Url + "save-page", new
        {
            pageId = page,
            viewDataList = new[]
            {
                new
                {
                    viewId = head, businessDataList = new[] { Row(id, 1, ("No", no), ("Amount", 12.5)) },
                    subViewDataList = new[] { new { viewId = line, businessDataList = new[] { Row(Guid.NewGuid(), 1, ("OrderId", id), ("Item", "bolt"), ("Qty", 3)), Row(Guid.NewGuid(), 1, ("OrderId", id), ("Item", "nut"), ("Qty", 4)) } } }
                }
            }
        });
        return id;
    }

    private Task<JsonNode> QueryAsync(string view, string no) => _client.SendJsonAsync(Post, Url + "query-view-data",
        new { viewId = view, includeSubData = true, filterConditions = new[] { new { key = "No", value = no } } });

    [Fact]
    public async Task Rows_are_saved_with_sub_rows_read_back_updated_and_deleted()
    {
        var (page, head, line, _) = await PageAsync();
        var id = await SaveOrderAsync(page, head, line, "A1");
        await SaveOrderAsync(page, head, line, "A9");
        var read = await QueryAsync(head, "A1");
        Assert.Equal((1, 12.5m), ((int)read["totalCount"], (decimal)read["businessDataList"]![0]!["Amount"]));
        Assert.Equal(new[] { 3, 4 }, read["subViewDataList"]![0]!["businessDataList"]!.AsArray().Select(a => (int)a!["Qty"]).Order());

        await _client.SendJsonAsync(Post, Url + "save-view", new { viewId = head, businessDataList = new[] { Row(id, 2, ("No", "A2")) } });
        Assert.Equal(1, (int)(await QueryAsync(head, "A2"))["totalCount"]);
        await _client.SendJsonAsync(Post, Url + "save-view", new { viewId = head, businessDataList = new[] { Row(id, 3) } });
        Assert.Equal(0, (int)(await QueryAsync(head, "A2"))["totalCount"]);
    }

    [Fact]
    public async Task Open_window_and_drop_down_read_the_rows_and_values_of_a_data_control()
    {
        var (page, head, line, no) = await PageAsync();
        await SaveOrderAsync(page, head, line, "B2");
        await SaveOrderAsync(page, head, line, "B1");
        var rows = await _client.SendJsonAsync(Post, Url + "query-open-windows-data", new { dataControlId = no, filterConditions = new[] { new { key = "No", value = "B2" } } });
        Assert.Equal(12.5m, (decimal)rows.AsArray().Single()!["Amount"]);
        var values = await _client.SendJsonAsync(Post, Url + "query-drop-down-data", new { dataControlId = no, sorting = new[] { new { key = "No" } } });
        Assert.Equal(new[] { "B1", "B2" }, values.AsArray().Select(a => (string)a));
    }

    private async Task<XLWorkbook> FileAsync(JsonNode remote) => new(Path.Combine(AppContext.BaseDirectory, ((string)remote["filePath"])!.TrimStart('/')));

    private async Task<JsonNode> ImportAsync(string page, byte[] file, string name)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(file), "file", name } };
        return JsonNode.Parse(await (await _client.PostAsync($"/api/app/import-and-export-data/import-data?pageId={page}", form)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Exported_rows_are_imported_into_an_empty_page()
    {
        var (page, head, line, _) = await PageAsync();
        await SaveOrderAsync(page, head, line, "C1");
        var remote = await _client.SendJsonAsync(Post, $"/api/app/import-and-export-data/export-data?pageId={page}");
        var target = await PageAsync();

        Assert.True((bool)(await ImportAsync(target.Page, await File.ReadAllBytesAsync(Path.Combine(AppContext.BaseDirectory, ((string)remote["filePath"])!.TrimStart('/'))), "a.xlsx"))["isSuccess"]);
        var read = await QueryAsync(target.Head, "C1");
        Assert.Equal(new[] { "bolt", "nut" }, read["subViewDataList"]![0]!["businessDataList"]!.AsArray().Select(a => (string)a!["Item"]).Order());
    }

    [Fact]
    public async Task Import_refuses_an_empty_file_and_a_non_excel_one()
    {
        var (page, _, _, _) = await PageAsync();
        Assert.Equal(1, (int)(await ImportAsync(page, Array.Empty<byte>(), "a.xlsx"))["errorCode"]);
        Assert.Equal(3, (int)(await ImportAsync(page, new byte[] { 1 }, "a.txt"))["errorCode"]);
    }

    [Fact]
    public async Task Template_has_a_sheet_per_view_with_the_column_titles()
    {
        var (page, _, _, _) = await PageAsync();
        using var file = await FileAsync(await _client.SendJsonAsync(Post, $"/api/app/import-and-export-data/export-template?pageId={page}"));
        Assert.Equal(new[] { "Id", "OrderId", "Item", "Qty" }, file.Worksheet("line").Row(1).CellsUsed().Select(c => c.GetString()));
        Assert.Equal(1, file.Worksheet("head").RowsUsed().Count());
    }

    private async Task<(string Print, Guid Row)> PrintAsync()
    {
        var (page, head, line, _) = await PageAsync();
        var row = await SaveOrderAsync(page, head, line, "D1");
        var print = (string)(await _client.SendJsonAsync(Post, "/api/app/print-definition", new { title = "Order", pageId = page }))["id"];
        var path = $"Enclosure/{print}/order.xlsx";
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, $"Enclosure/{print}"));
        using (var template = new XLWorkbook())
        {
            var sheet = template.AddWorksheet("order");
            sheet.Cell("A1").Value = "No. <Head>.<No>";
            sheet.Cell("B1").Value = "<Head>.<Amount>";
            sheet.Cell("A2").Value = "<Line>.<Item>";
            sheet.Cell("B2").Value = "<Line>.<Qty>";
            sheet.Cell("A3").Value = "end";
            template.SaveAs(Path.Combine(AppContext.BaseDirectory, path));
        }

        await _client.SendJsonAsync(Post, "/api/app/enclosure", new { associatedKey = print, enclosureName = "order.xlsx", enclosurePath = "/" + path });
        return (print, row);
    }

    [Fact]
    public async Task Print_fills_the_template_with_the_row_and_its_sub_rows()
    {
        var (print, row) = await PrintAsync();
        using var file = await FileAsync(await _client.SendJsonAsync(Get, $"/api/app/template-print/template-print?Id={print}&BusinessDataId={row}"));
        var sheet = file.Worksheet("order");
        Assert.Equal(("No. D1", 12.5), (sheet.Cell("A1").GetString(), sheet.Cell("B1").GetDouble()));
        Assert.Equal(new[] { "bolt3", "end", "nut4" }, new[] { 2, 3, 4 }.Select(r => sheet.Cell(r, 1).GetString() + sheet.Cell(r, 2).GetString()).Order());
    }

    [Fact]
    public async Task Print_to_pdf_writes_a_pdf_file()
    {
        var (print, row) = await PrintAsync();
        var remote = await _client.SendJsonAsync(Get, $"/api/app/template-print/template-print-to-pdf?Id={print}&BusinessDataId={row}");
        var pdf = await File.ReadAllBytesAsync(Path.Combine(AppContext.BaseDirectory, ((string)remote["filePath"])!.TrimStart('/')));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
    }
}
