/*
 * Tests the work calendar and schedules. A holiday arrangement turns a date range into days off
 * and adds make-up workdays, and the month view shows each date's isWorkDay. A weekly schedule
 * expands into one item per occurrence, all sharing a batch id. Single items, future items or the
 * whole batch can then be changed or deleted.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class ScheduleCalendarTests
{
    private readonly HttpClient _client;
    public ScheduleCalendarTests(ApiFixture api) => _client = api.Client;

    /// <summary>
    /// Flattens the month's weeks into a map from date string to isWorkDay; ToDictionary throws if
    /// a date appears twice.
    /// </summary>
    private async Task<Dictionary<string, bool>> MonthAsync(int year, int month)
    {
        var weeks = (await _client.SendJsonAsync(HttpMethod.Get, $"/api/app/calendar/calendar-weeks-for-month?year={year}&month={month}")).AsArray();
        return weeks.SelectMany(w => w["days"].AsArray()).ToDictionary(d => (string)d["date"], d => (bool)d["isWorkDay"]);
    }

    private static object Arrangement(string from, string to, string makeUp) =>
        new { holidayName = "Holiday", startDate = from, endDate = to, makeUpClasses = new[] { new { date = makeUp } } };

    [Fact]
    public async Task Month_weeks_show_a_holiday_and_its_make_up_day()
    {
        await _client.SendJsonAsync(HttpMethod.Post, "/api/app/holiday-arrangement", Arrangement("2031-10-01", "2031-10-03", "2031-10-11"));
        var weeks = (await _client.SendJsonAsync(HttpMethod.Get, "/api/app/calendar/calendar-weeks-for-month?year=2031&month=10")).AsArray();
        // Weeks run Monday to Sunday. Since 2031-10-01 is a Wednesday, the first week starts on
        // Monday 2031-09-29 and the last ends on Sunday 2031-11-02, giving 5 weeks and 35 days
        // including days outside October.
        Assert.Equal(5, weeks.Count);
        Assert.Equal("2031-09-29", (string)weeks[0]["days"][0]["date"]);
        var days = await MonthAsync(2031, 10);
        Assert.Equal(35, days.Count);
        // October 1 is a holiday, October 4 a plain Saturday and October 6 a plain Monday, while
        // October 11, a Saturday, is the make-up workday.
        Assert.False(days["2031-10-01"]);
        Assert.False(days["2031-10-04"]);
        Assert.True(days["2031-10-06"]);
        Assert.True(days["2031-10-11"]);
    }

    [Fact]
    public async Task Arrangement_update_and_delete_move_the_calendar()
    {
        var id = (string)(await _client.SendJsonAsync(HttpMethod.Post, "/api/app/holiday-arrangement", Arrangement("2032-05-03", "2032-05-04", "2032-05-08")))["id"];
        // The update moves the holiday from May 3–4 to May 5–6 and the make-up day from Saturday
        // May 8 to Sunday May 9.
        await _client.SendJsonAsync(HttpMethod.Put, $"/api/app/holiday-arrangement/{id}", Arrangement("2032-05-05", "2032-05-06", "2032-05-09"));
        var days = await MonthAsync(2032, 5);
        // Monday May 3 is a workday again, May 5 is off, Saturday May 8 is off again and Sunday
        // May 9 is a workday.
        Assert.True(days["2032-05-03"] && !days["2032-05-05"] && !days["2032-05-08"] && days["2032-05-09"]);
        var read = await _client.SendJsonAsync(HttpMethod.Get, $"/api/app/holiday-arrangement/{id}");
        // The update replaces the make-up list, leaving only the new day.
        Assert.Equal("2032-05-09", (string)Assert.Single(read["makeUpClasses"].AsArray())["date"]);

        await _client.SendJsonAsync(HttpMethod.Delete, $"/api/app/holiday-arrangement/{id}");
        days = await MonthAsync(2032, 5);
        // After deletion, May 5 is an ordinary Wednesday workday and Sunday May 9 is off again.
        Assert.True(days["2032-05-05"] && !days["2032-05-09"]);
    }

    [Fact]
    public async Task Weekly_schedule_is_listed_moved_changed_and_deleted_by_batch()
    {
        var calendar = Guid.NewGuid();
        // repetitiveMethod 2 yields one occurrence each week from Monday 2030-03-04 up to the end
        // date, four in March, all under the returned batchId.
        var first = await _client.SendJsonAsync(HttpMethod.Post, "/api/app/schedule", new
        {
            userCalendarId = calendar, title = "Standup", startDate = "2030-03-04", endDate = "2030-03-31",
            startTime = "09:00:00", endTime = "09:15:00", repetitiveMethod = 2
        });
        var batchId = (string)first["batchId"];
        async Task<JsonArray> ListAsync() => (await _client.SendJsonAsync(HttpMethod.Get,
            $"/api/app/schedule/by-date-range?StartDate=2030-03-01&EndDate=2030-03-31&UserCalendarIds={calendar}"))["items"].AsArray();
        var items = await ListAsync();
        // ISO date strings sort in date order, so Order makes the check ignore list order.
        Assert.Equal(new[] { "2030-03-04", "2030-03-11", "2030-03-18", "2030-03-25" }, items.Select(s => (string)s["startDate"]).Order());

        var second = items.First(s => (string)s["startDate"] == "2030-03-11");
        // A plain PUT moves only the occurrence on the 11th to the 12th.
        await _client.SendJsonAsync(HttpMethod.Put, $"/api/app/schedule/{second["id"]}", new
        {
            userCalendarId = calendar, title = "Standup", startDate = "2030-03-12", endDate = "2030-03-12", startTime = "09:00:00", endTime = "09:15:00"
        });
        var third = items.First(s => (string)s["startDate"] == "2030-03-18");
        // Changing from the 18th onward retitles and retimes both the 18th and the 25th but leaves
        // earlier items alone.
        await _client.SendJsonAsync(HttpMethod.Post, $"/api/app/schedule/{third["id"]}/modify-single-date-and-future",
            new { targetDate = "2030-03-18", title = "Review", startTime = "10:00:00", endTime = "11:00:00" });
        items = await ListAsync();
        Assert.Equal(new[] { "2030-03-04 Standup", "2030-03-12 Standup", "2030-03-18 Review", "2030-03-25 Review" },
            items.Select(s => $"{s["startDate"]} {s["title"]}").Order());

        await _client.SendJsonAsync(HttpMethod.Delete, $"/api/app/schedule/all-by-batch-id?batchId={batchId}");
        // The batch delete removes everything except the item moved by PUT, so that edit took it
        // out of the batch.
        Assert.Equal("2030-03-12", (string)Assert.Single(await ListAsync())["startDate"]);
    }
}
