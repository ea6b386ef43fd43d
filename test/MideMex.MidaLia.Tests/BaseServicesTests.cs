/*
 * Exercises the base services end to end over HTTP through the shared fixture client: document
 * numbering, language packs, the page-function catalogue, enum-backed system dictionaries, QR code
 * images and picture uploads. Each test makes its own keys, either fresh GUIDs or a random
 * culture, so rows from other tests in the "api" collection do not match its queries. Files the
 * server writes are read back by joining the returned relative path to the test's base directory.
 * SkiaSharp then decodes them to check their real format and size.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using SkiaSharp;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class BaseServicesTests
{
    private readonly ApiFixture _api;
    public BaseServicesTests(ApiFixture api) => _api = api;

    [Fact]
    public async Task Document_numbers_advance_on_each_call()
    {
        // A fresh module id keeps the later list query limited to the rule made here.
        var module = Guid.NewGuid();
        var created = await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/document-number",
            new { appModuleId = module, title = "Order", prefix = "SO", dateType = 3, serialLength = 4 });
        var url = $"/api/app/document-number/{created["id"]}/doc-no";
        // dateType 3 is the YearMonthDay member checked in System_dictionary_is_read_from_an_enum.
        // Each number is therefore SO, today's yyyyMMdd and a four-digit serial: 0001 on the first
        // call, 0002 on the second.
        var day = DateTime.Now.ToString("yyyyMMdd");
        Assert.Equal($"SO{day}0001", await _api.Client.GetStringAsync(url));
        Assert.Equal($"SO{day}0002", await _api.Client.GetStringAsync(url));
        // Title=Ord matches the title "Order" in part, and after two calls the stored serial has
        // reached 2.
        var list = await _api.Client.SendJsonAsync(HttpMethod.Get, $"/api/app/document-number?AppModuleId={module}&Title=Ord");
        Assert.Equal(2, (int)list["items"]![0]!["currentSerial"]);
    }

    [Fact]
    public async Task Language_pack_gives_its_dictionary_and_refuses_duplicates()
    {
        // An "x-" culture with eight random hex characters cannot clash with a pack from an
        // earlier run, which the duplicate checks below would refuse.
        var culture = "x-" + Guid.NewGuid().ToString("N")[..8];
        var pack = await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/localization/language-pack", new { culture, isEnable = true });
        var text = new { languagePackId = (string)pack["id"], key = "Save", value = "Sichern" };
        await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/localization/text", text);
        // The dictionary is read through a new client from the fixture rather than the shared one,
        // and it maps each text key to its value for the culture.
        var dictionary = await _api.CreateClient().SendJsonAsync(HttpMethod.Get, $"/api/app/localization/language-dictionary?culture={culture}");
        Assert.Equal("Sichern", (string)dictionary["Save"]);
        // Posting the same pack, key and value a second time is answered with 403, as is a second
        // pack with the same culture.
        Assert.Equal(HttpStatusCode.Forbidden, (await _api.Client.PostAsJsonAsync("/api/app/localization/text", text)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await _api.Client.PostAsJsonAsync("/api/app/localization/language-pack", new { culture })).StatusCode);
    }

    [Fact]
    public async Task Page_functions_are_the_services_actions_filtered_by_type()
    {
        // Filtering by Get returns only actions whose functionType is 0, and each entry's describe
        // field carries the action's description text.
        var gets = (await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/function/page-functions?functionType=Get")).AsArray();
        Assert.All(gets, f => Assert.Equal(0, (int)f!["functionType"]));
        var dictionary = gets.Single(f => (string)f!["functionName"] == "api/app/localization/language-dictionary");
        Assert.Equal("提供给前端使用的获取语言包字典的接口", (string)dictionary!["describe"]);
        var posts = (await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/function/page-functions?functionType=Post")).AsArray();
        // Route templates such as {id} stay in the function name as written.
        Assert.Contains(posts, f => (string)f!["functionName"] == "api/app/enclosure/{id}/upload-picture");
    }

    [Fact]
    public async Task System_dictionary_is_read_from_an_enum()
    {
        var dictionary = await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/sys-dictionaries/DocumentNumberDateType");
        Assert.Equal("MideMex.MidaLia.SystemDictionaries.DocumentNumbers", (string)dictionary["nameSpace"]);
        // The enum's members come back as name and value pairs.
        Assert.Contains(dictionary["items"]!.AsArray(), i => (string)i!["name"] == "YearMonthDay" && (int)i["value"] == 3);
        var list = await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/sys-dictionaries?NameSpace=MideMex.MidaLia.SystemDictionaries.DocumentNumbers");
        Assert.Equal("DocumentNumberDateType", (string)list["items"]!.AsArray().Single()!["id"]);
        Assert.Equal(1, (int)list["totalCount"]);
        // An unknown enum name gives 404 rather than an empty dictionary.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.Client.GetAsync("/api/app/sys-dictionaries/NoSuchEnum")).StatusCode);
    }

    [Fact]
    public async Task Qr_code_is_written_as_png()
    {
        // The url argument is percent-encoded so it stays one query value, and the response body
        // is a path relative to the base directory.
        var path = await _api.Client.GetStringAsync("/api/app/qr-code/qr-code?url=https%3A%2F%2Fexample.org%2Fa");
        // SKCodec reads the image header, so the check is on the actual encoding and not on the
        // file extension.
        using var codec = SKCodec.Create(AppDomain.CurrentDomain.BaseDirectory + path);
        Assert.Equal(SKEncodedImageFormat.Png, codec.EncodedFormat);
    }

    [Fact]
    public async Task Uploaded_picture_gets_a_thumbnail_and_other_extensions_are_refused()
    {
        var key = Guid.NewGuid();
        using var bitmap = new SKBitmap(300, 200);
        bitmap.Erase(SKColors.Teal);
        var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
        var enclosure = await _api.Client.SendFormAsync($"/api/app/enclosure/{key}/upload-picture", png, "a.png", HttpStatusCode.OK);
        using var thumb = SKCodec.Create(AppDomain.CurrentDomain.BaseDirectory + enclosure["minEnclosurePath"]);
        // The 300 by 200 PNG yields a 100 by 80 WebP thumbnail, so the thumbnail does not keep the
        // source's 3:2 ratio.
        Assert.Equal((SKEncodedImageFormat.Webp, 100, 80), (thumb.EncodedFormat, thumb.Info.Width, thumb.Info.Height));
        Assert.True(File.Exists(AppDomain.CurrentDomain.BaseDirectory + enclosure["enclosurePath"]));

        var groups = await _api.Client.SendJsonAsync(HttpMethod.Post, $"/api/app/enclosure/query-associated-key-enclosures?associatedKeys={key}");
        Assert.Equal((string)enclosure["id"], (string)groups![0]!["enclosures"]![0]!["id"]);
        // The same PNG bytes under a .txt name are refused with 403, so the refusal rests on the
        // file name.
        await _api.Client.SendFormAsync($"/api/app/enclosure/{key}/upload-picture", png, "a.txt", HttpStatusCode.Forbidden);
        // Text bytes under a .png name fail with 500, and the next line checks that no b.png was
        // kept under the key's folder.
        await _api.Client.SendFormAsync($"/api/app/enclosure/{key}/upload-picture", "no picture"u8.ToArray(), "b.png", HttpStatusCode.InternalServerError);
        Assert.Empty(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + $"Enclosure/{key}", "b.png", SearchOption.AllDirectories));
    }
}

internal static class FormJson
{
    /// <summary>
    /// Posts the bytes as the multipart field "file" under the given name, asserts the status and
    /// parses the body as JSON.
    /// </summary>
    public static async Task<System.Text.Json.Nodes.JsonNode> SendFormAsync(this HttpClient client, string url, byte[] bytes, string fileName, HttpStatusCode expected)
    {
        var file = new ByteArrayContent(bytes);
        // The content type is image/png even for a .txt name, so only the name differs between
        // accepted and refused uploads.
        file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        var response = await client.PostAsync(url, new MultipartFormDataContent { { file, "file", fileName } });
        var text = await response.Content.ReadAsStringAsync();
        // The response text is used as the failure message, so an unexpected status shows what the
        // server answered.
        Assert.True(response.StatusCode == expected, text);
        // The body is parsed whatever the status, so a body that is not JSON throws here after the
        // status check has passed.
        return System.Text.Json.Nodes.JsonNode.Parse(text);
    }
}
