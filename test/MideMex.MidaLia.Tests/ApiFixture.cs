/*
 * Runs the application's host in-process against a PostgreSQL database of its own and gives tests
 * an HTTP client signed in as admin. ConfigureWebHost passes the connection string and the admin
 * password to the host as settings. InitializeAsync drops that database, then creates the first
 * client, which starts the host, and logs that client in. All tests of the "api" collection share
 * one fixture, so they share one host and one database. They call through SendJsonAsync, which
 * fails the test on any answer that is not a success.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using Xunit;

namespace MideMex.MidaLia.Tests;

/// <summary>The real host on a database of its own (dropped and created at the start), and a client signed in as admin.</summary>
public class ApiFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    public const string AdminPassword = "1q2w3E*";
    /// <summary>
    /// MIDALIA_TEST_DB picks the database name, and midalia_test is used when it is unset; host,
    /// port and credentials are fixed.
    /// </summary>
    public static readonly string ConnectionString =
        $"Host=localhost;Port=5432;Database={Environment.GetEnvironmentVariable("MIDALIA_TEST_DB") ?? "midalia_test"};Username=postgres;Password=postgres";

    public HttpClient Client { get; private set; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", ConnectionString);
        builder.UseSetting("App:AdminPassword", AdminPassword);
    }

    public async Task InitializeAsync()
    {
        var database = new NpgsqlConnectionStringBuilder(ConnectionString).Database;
        // DROP DATABASE can't run on a connection to the database it drops, so the command goes
        // through the server's postgres database; WITH (FORCE) closes other sessions on it first.
        await using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" }.ConnectionString))
        {
            await connection.OpenAsync();
            await new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)", connection).ExecuteNonQueryAsync();
        }
        Client = await LoginAsync("admin", AdminPassword);
    }

    public async Task<HttpClient> LoginAsync(string userName, string password)
    {
        var client = CreateClient();
        var response = await client.PostAsJsonAsync("/api/account/login", new { userNameOrEmailAddress = userName, password });
        response.EnsureSuccessStatusCode();
        return client;
    }

    /// <summary>
    /// Nothing is dropped on teardown; the database stays until the next run's InitializeAsync
    /// drops it.
    /// </summary>
    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}

public static class HttpJson
{
    /// <summary>Sends a request with an optional JSON body; fails with the answer's text unless it succeeds.</summary>
    public static async Task<JsonNode> SendJsonAsync(this HttpClient client, HttpMethod method, string url, object body = null)
    {
        var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{method} {url}: {(int)response.StatusCode} {text}");
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }
}
