/*
 * Tests sending a notification to several receivers, per-user read state, list filters and
 * per-user visibility. SendAsync does the setup each test needs. It creates a fresh user directly
 * through the identity services, reads the calling user's id from the API and creates a template.
 * It then sends one notification to both users and finds it again through its template. Tests log
 * in as the fresh user by name to act as a receiver.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.EntityFrameworkCore;
using Volo.Abp.Identity;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class NotificationTests
{
    private const string Api = "/api/app/notification";
    private readonly ApiFixture _api;
    public NotificationTests(ApiFixture api) => _api = api;

    /// <summary>Sends a notification from a new template to admin and a new user; returns the template, the notification and the user's name.</summary>
    private async Task<(Guid Template, Guid Notification, string User)> SendAsync(string message)
    {
        // The user name is "n-" plus the first 8 hex digits of a Guid, and the e-mail is
        // Guid-based, so repeated runs do not collide.
        var user = new IdentityUser(Guid.NewGuid(), "n-" + Guid.NewGuid().ToString("N")[..8], Guid.NewGuid() + "@n.test");
        using (var scope = _api.Services.CreateScope())
        {
            // The password "Pass1*" is reused later by LoginAsync to act as this user.
            await scope.ServiceProvider.GetRequiredService<IdentityUserManager>().CreateAsync(user, "Pass1*");
            // SaveChangesAsync commits the new user before the scope is disposed, so the API can
            // see it.
            await scope.ServiceProvider.GetRequiredService<MidaLiaDbContext>().SaveChangesAsync();
        }
        // The id of the user behind Client comes from the current-user endpoint and becomes the
        // first receiver.
        var admin = (Guid)(await _api.Client.SendJsonAsync(HttpMethod.Get, "/api/app/sys-function/current-user"))["userId"];
        var template = (Guid)(await _api.Client.SendJsonAsync(HttpMethod.Post, "/api/app/notification-template",
            new { name = "t", titleFormula = "Title " + message, subTitleFormula = "Sub" }))["id"];
        await _api.Client.SendJsonAsync(HttpMethod.Post, Api + "/send-notification",
            new { templateId = template, receivers = new[] { admin, user.Id }, message, notificationType = 1, url = "/x" });
        var list = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Api}?NotificationTemplateId={template}");
        // The template is new, so listing by its id finds only this notification.
        return (template, (Guid)list["items"][0]["id"], user.UserName);
    }

    [Fact]
    public async Task Sent_notification_has_a_recipient_per_receiver_and_a_read_marks_only_the_readers_copy()
    {
        var (_, id, user) = await SendAsync("read me");
        // The fresh user posts the read, so only that user's recipient row should change.
        await (await _api.LoginAsync(user, "Pass1*")).SendJsonAsync(HttpMethod.Post, $"{Api}/notification-read?notificationId={id}");

        var recipients = (await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Api}/notification-recipients?notificationId={id}")).AsArray();
        Assert.Equal(2, recipients.Count);
        // Exactly one of the two recipient rows is read, and it belongs to the fresh user, while
        // the other copy stays unread.
        var read = Assert.Single(recipients, r => (bool)r["isRead"]);
        Assert.Equal(user, (string)read["userName"]);
        Assert.NotNull((DateTime?)read["readTime"]);
    }

    [Fact]
    public async Task List_filters_by_message_and_type()
    {
        var message = "find " + Guid.NewGuid();
        var (template, id, _) = await SendAsync(message);
        var list = await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Api}?Message={message}&NotificationType=1");
        Assert.Equal(1, (int)list["totalCount"]);
        var item = list["items"][0];
        // The subject is the template's title formula text, "Title " plus the message, and the
        // details hold the message itself.
        Assert.Equal((id, template, "Title " + message, message, true), ((Guid)item["id"], (Guid)item["templateId"], (string)item["subject"], (string)item["details"], (bool)item["isSend"]));
        Assert.Equal(0, (int)(await _api.Client.SendJsonAsync(HttpMethod.Get, $"{Api}?Message={message}&NotificationType=0"))["totalCount"]);
        var (_, _, other) = await SendAsync("other");
        // The second send goes to a different fresh user who did not receive the first
        // notification. Logged in as that user, the same filter finds nothing, so the list shows
        // only notifications sent to the caller.
        Assert.Equal(0, (int)(await (await _api.LoginAsync(other, "Pass1*")).SendJsonAsync(HttpMethod.Get, $"{Api}?Message={message}&NotificationType=1"))["totalCount"]);
    }

    [Fact]
    public async Task Reading_a_notification_one_did_not_receive_is_not_found()
    {
        // A random id matches no notification received by the caller, so the read answers 404.
        var response = await _api.Client.PostAsync($"{Api}/notification-read?notificationId={Guid.NewGuid()}", null);
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
