/*
 * Drives the schedule-job HTTP API end to end through the shared API fixture and also calls the
 * cron converter directly. Each API test gives its job a GUID-suffixed name, so the Name filter on
 * the status and list endpoints finds only that job. The tests chain create, update, toggle and
 * run-now calls, then read back the job, its run status and its run history. The converter theory
 * builds one job with every frequency field set and checks that each frequency value reads only
 * its own fields.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class ScheduledTaskTests
{
    private readonly ApiFixture _api;
    private readonly HttpClient _client;
    public ScheduledTaskTests(ApiFixture api) => (_api, _client) = (api, api.Client);

    /// <summary>
    /// Filters job statuses by name and takes the first item, so it depends on the caller's unique
    /// name. The optional client lets the run-now test read statuses under its own login.
    /// </summary>
    private Task<JsonNode> StatusAsync(string name, HttpClient client = null) =>
        (client ?? _client).SendJsonAsync(HttpMethod.Get, $"/api/app/schedule-job/job-statuses?Name={name}").ContinueWith(t => t.Result["items"][0]);

    [Fact]
    public async Task Daily_job_is_scheduled_updated_and_unscheduled_when_toggled_off()
    {
        var name = "daily-" + Guid.NewGuid();
        var job = await _client.SendJsonAsync(HttpMethod.Post, "/api/app/schedule-job", new
        {
            name, isEnabled = true, frequency = 0, dayInterval = 2, planStartTime = "02:30:00",
            steps = new[] { new { name = "one", sortNo = 1, command = "SELECT 1" } }
        });
        var id = (string)job["id"];
        // A daily job with an interval: 02:30 with dayInterval 2 becomes second 0, minute 30, hour
        // 2, every second day of the month.
        Assert.Equal("0 30 2 */2 * ?", (string)job["cronExpression"]);
        Assert.NotNull((string)(await StatusAsync(name))["nextRunTime"]);

        job = await _client.SendJsonAsync(HttpMethod.Put, $"/api/app/schedule-job/{id}", new
        {
            name, isEnabled = true, frequency = 1, weekDays = new[] { 1, 5 },
            steps = new[] { new { name = "two", sortNo = 1, command = "SELECT 2" } }
        });
        // No planStartTime is sent, so the time fields are 0 0 0. weekDays 1 and 5 are Monday and
        // Friday as DayOfWeek values, and they come out one higher, as 2 and 6.
        Assert.Equal("0 0 0 ? * 2,6 *", (string)job["cronExpression"]);
        var read = await _client.SendJsonAsync(HttpMethod.Get, $"/api/app/schedule-job/{id}");
        Assert.Equal("two", (string)Assert.Single(read["steps"].AsArray())["name"]);
        Assert.NotNull((string)read["planNextRunTime"]);

        await _client.SendJsonAsync(HttpMethod.Post, $"/api/app/schedule-job/{id}/toggle-job-status?isEnabled=false");
        // Disabling the job clears its next run time in the status view, and the list still finds
        // it as a disabled weekly job.
        Assert.Null((string)(await StatusAsync(name))["nextRunTime"]);
        var list = await _client.SendJsonAsync(HttpMethod.Get, $"/api/app/schedule-job?Name={name}&Frequency=1&IsEnabled=false");
        Assert.Equal(1, (int)list["totalCount"]);
    }

    [Fact]
    public async Task Weekly_job_without_week_days_is_refused()
    {
        var response = await _client.PostAsJsonAsync("/api/app/schedule-job", new { name = "weekly", frequency = 1 });
        // A weekly frequency with no week days is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task Run_now_records_history_of_its_steps_until_one_fails()
    {
        var name = "run-" + Guid.NewGuid();
        // The job runs under the login of a freshly registered company rather than the shared
        // admin client.
        await _client.SendJsonAsync(HttpMethod.Post, "/api/app/company/register", new { legalName = name, phoneNo = name, password = "Reg1ster*" });
        var client = await _api.LoginAsync(name, "Reg1ster*");
        var job = new
        {
            name, isEnabled = true, frequency = 4, customCron = "0 0 3 * * ?",
            steps = new[]
            {
                new { name = "ok", sortNo = 1, command = "SELECT 1" },
                new { name = "bad", sortNo = 2, command = "SELECT * FROM no_such_table" },
                new { name = "skipped", sortNo = 3, command = "SELECT 3" }
            }
        };
        var id = (string)(await client.SendJsonAsync(HttpMethod.Post, "/api/app/schedule-job", job))["id"];
        await client.SendJsonAsync(HttpMethod.Put, $"/api/app/schedule-job/{id}", job);
        await client.SendJsonAsync(HttpMethod.Post, $"/api/app/schedule-job/{id}/run-job-now");

        JsonNode history = null;
        // Polls up to 100 times, waiting 100 ms after each try, while there is no history or its
        // status is still 0. It stops at the first history with any other status.
        for (var i = 0; i < 100 && (int?)history?["status"] is null or 0; i++, await Task.Delay(100))
            history = (await client.SendJsonAsync(HttpMethod.Get, $"/api/app/schedule-job/histories?JobId={id}"))["items"].AsArray().FirstOrDefault();
        history = await client.SendJsonAsync(HttpMethod.Get, $"/api/app/schedule-job/{history!["id"]}/history");
        // Status 2 marks the failed run. Only the first two steps have step histories, so the
        // third never ran after the second failed. Order() sorts the strings, which puts bad 2
        // before ok 1.
        Assert.Equal(2, (int)history["status"]);
        Assert.Equal(new[] { "bad 2", "ok 1" }, history["stepHistories"].AsArray().Select(s => $"{s["stepName"]} {s["status"]}").Order());
        Assert.Contains("no_such_table", (string)history["message"]);
        Assert.Equal(2, (int)(await StatusAsync(name, client))["status"]);
        // Saving the job again after the run leaves the status view's status at 2.
        await client.SendJsonAsync(HttpMethod.Put, $"/api/app/schedule-job/{id}", job);
        Assert.Equal(2, (int)(await StatusAsync(name, client))["status"]);
    }

    [Theory]
    [InlineData(0, "0 15 6 */3 * ?")]
    [InlineData(1, "0 15 6 ? * 1,7 *")]
    [InlineData(2, "0 15 6 10 * ?")]
    [InlineData(3, "0 15 6/4 * * ?")]
    [InlineData(4, "0 0/5 * * * ?")]
    public void Converter_builds_the_cron_of_each_frequency(int frequency, string cron)
    {
        // All frequency-specific fields are set at once, so each expected cron shows which fields
        // that frequency reads. Sunday and Saturday map to 1 and 7. Hour 6/4 fires at 6, 10, 14,
        // 18 and 22. The custom cron passes through unchanged.
        var job = new ScheduleJob
        {
            Frequency = frequency, PlanStartTime = new TimeOnly(6, 15), DayInterval = 3, MonthDay = 10, HourInterval = 4,
            WeekDays = { DayOfWeek.Sunday, DayOfWeek.Saturday }, CustomCron = "0 0/5 * * * ?"
        };
        Assert.Equal(cron, new ScheduleConverter().ConvertToCronExpression(job));
    }
}
