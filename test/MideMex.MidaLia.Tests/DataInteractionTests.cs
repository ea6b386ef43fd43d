/*
 * Checks the external-API test call against a small HTTP server the test hosts on loopback. Each
 * call defines a new external system and API pointing at that server, then triggers the platform's
 * test endpoint. The test then either reads the request the server recorded or checks the status
 * returned when the server answers 500.
 */
using System.Collections.Concurrent;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class DataInteractionTests
{
    private readonly ApiFixture _api;
    public DataInteractionTests(ApiFixture api) => _api = api;

    /// <summary>
    /// Shared by all tests and never cleared, so each check looks for its own entry with Contains.
    /// </summary>
    private static readonly ConcurrentQueue<string> Seen = new();

    /// <summary>An external system of the test's own on loopback: records each request, answers 500 on paths ending in "fail".</summary>
    private static readonly Lazy<Task<string>> External = new(async () =>
    {
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the system choose a free port, and app.Urls gives the address actually bound
        // once the server has started.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        app.Run(async context =>
        {
            Seen.Enqueue($"{context.Request.Method} {context.Request.Path} {context.Request.Headers.Authorization}");
            context.Response.StatusCode = context.Request.Path.Value!.EndsWith("fail") ? 500 : 200;
            await context.Response.WriteAsync("answer");
        });
        await app.StartAsync();
        return app.Urls.First();
    });

    private async Task<HttpResponseMessage> TestApiAsync(string path)
    {
        var system = await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/external-system",
            new { name = "ext", baseUrl = await External.Value + "/base/", authType = 1, credential = "u:p" });
        var api = await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/external-api",
            new { externalSystemId = (Guid)system["id"], name = "api", httpMethod = 2, path });
        return await _api.Client.PostAsync($"/api/app/data-interaction-execute/{api["id"]}/test", null);
    }

    [Fact]
    public async Task Test_calls_the_external_api_with_its_method_path_and_auth()
    {
        var path = "orders/" + Guid.NewGuid();
        (await TestApiAsync(path)).EnsureSuccessStatusCode();
        // httpMethod 2 arrives as PUT, and authType 1 sends the credential as a Basic
        // authorization header.
        Assert.Contains($"PUT /base/{path} Basic dTpw", Seen);
    }

    [Fact]
    public async Task External_api_failure_is_refused()
    {
        // The server's 500 for a "fail" path is reported as 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await TestApiAsync("fail")).StatusCode);
    }
}
