/*
 * Tests the workflow engine through its definition and instance endpoints. xUnit creates a new
 * class instance for each test, so each test gets fresh node ids and a unique title. Design builds
 * a start → approve → end definition around them, and StartAsync starts one instance of it.
 * TasksAsync filters the assigned-task list by that title, so a test sees only its own tasks. The
 * tests drive the open tasks through approval, rejection, notice, transfer, freezing, closing and
 * start conditions, then read the outcome from the tracking endpoint, whose instance status is 1
 * when finished and 3 when closed.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.EntityFrameworkCore;
using Volo.Abp.Identity;
using Xunit;

namespace MideMex.MidaLia.Tests;

[Collection("api")]
public class WorkFlowTests
{
    private const string Api = "/api/app/work-flow-instance/";
    private readonly ApiFixture _api;
    private readonly HttpClient _client;
    /// <summary>
    /// These node ids are used both by Design and by the assertions that look nodes up by id.
    /// </summary>
    private readonly Guid _start = Guid.NewGuid(), _approve = Guid.NewGuid(), _end = Guid.NewGuid();
    private readonly string _title = "wf" + Guid.NewGuid();
    public WorkFlowTests(ApiFixture api) => (_api, _client) = (api, api.Client);

    /// <summary>
    /// Logs in as admin and reads its user id. That id becomes the approve node's executor, so the
    /// tasks land with the admin client.
    /// </summary>
    private async Task<Guid> AdminIdAsync() => (Guid)(await _client.SendJsonAsync(HttpMethod.Post, "/api/account/login",
        new { userNameOrEmailAddress = "admin", password = ApiFixture.AdminPassword }))["userId"];

    /// <summary>
    /// Node types are 0 for start, 1 for approve and 2 for end. Only the approve node has an
    /// executor and an ok button. Extra nodes are appended with no links to them.
    /// </summary>
    private object Design(Guid executor, params object[] extraNodes) => new
    {
        title = _title, pageDefinitionId = Guid.NewGuid(),
        workFlowNodes = new object[] { new { id = _start, title = "start", workFlowNodeType = 0 },
            new { id = _approve, title = "approve", workFlowNodeType = 1, executorIds = new[] { executor }, workFlowNodeButtons = new[] { new { title = "ok" } } },
            new { id = _end, title = "end", workFlowNodeType = 2 } }.Concat(extraNodes),
        workFlowLinks = new[] { new { previousNodeId = _start, nextNodeId = _approve }, new { previousNodeId = _approve, nextNodeId = _end } }
    };

    /// <summary>Starts an instance of a new start → approve → end definition; returns it and its open tasks.</summary>
    private async Task<(Guid Instance, JsonArray Tasks)> StartAsync()
    {
        var definition = await _client.SendJsonAsync(HttpMethod.Post, "/api/app/work-flow-definition", Design(await AdminIdAsync()));
        var instance = await _client.SendJsonAsync(HttpMethod.Post, Api + "start-up", new { workFlowId = (Guid)definition["id"], businessDataId = Guid.NewGuid() });
        // Returns only open tasks. Right after start-up the single open task sits at the approve
        // node, as the approval test checks.
        return ((Guid)instance["id"], await TasksAsync(false));
    }

    /// <summary>
    /// A null finished interpolates as an empty string, so IsFinished is sent with no value.
    /// </summary>
    private async Task<JsonArray> TasksAsync(bool? finished) => (await _client.SendJsonAsync(HttpMethod.Get,
        $"{Api}assign-task-list?WorkFlowName={_title}&IsFinished={finished}&MaxResultCount=100"))["items"].AsArray();

    private Task<JsonNode> PostAsync(string action, object body) => _client.SendJsonAsync(HttpMethod.Post, Api + action, body);

    /// <summary>
    /// Posts without SendJsonAsync and returns only the status code, for calls that are expected to
    /// be refused.
    /// </summary>
    private async Task<HttpStatusCode> StatusOfAsync(string action, object body) => (await _client.PostAsJsonAsync(Api + action, body)).StatusCode;

    private async Task<int> StatusAsync(Guid instance) => (int)(await _client.SendJsonAsync(HttpMethod.Get, $"{Api}workflow-tracking?instanceId={instance}"))["workFlowInstanceStatus"];

    [Fact]
    public async Task Definition_is_saved_listed_and_redesigned_with_one_start_and_one_end()
    {
        var admin = await AdminIdAsync();
        var id = (Guid)(await _client.SendJsonAsync(HttpMethod.Post, "/api/app/work-flow-definition", Design(admin)))["id"];
        var extra = Guid.NewGuid();
        await _client.SendJsonAsync(HttpMethod.Put, $"/api/app/work-flow-definition/{id}", Design(admin, new { id = extra, title = "review", workFlowNodeType = 1 }));
        var read = await _client.SendJsonAsync(HttpMethod.Get, $"/api/app/work-flow-definition/{id}");
        // The redesign adds an unlinked review node, so four nodes come back but still only two
        // links.
        Assert.Equal(4, read["workFlowNodes"].AsArray().Count);
        Assert.Equal("ok", (string)read["workFlowNodes"].AsArray().Single(n => (Guid)n["id"] == _approve)["workFlowNodeButtons"][0]["title"]);
        Assert.Equal(2, read["workFlowLinks"].AsArray().Count);
        Assert.Equal(1, (int)(await _client.SendJsonAsync(HttpMethod.Get, $"/api/app/work-flow-definition?Title={_title}"))["totalCount"]);

        var twoEnds = await _client.PostAsJsonAsync("/api/app/work-flow-definition", Design(admin, new { id = Guid.NewGuid(), title = "end2", workFlowNodeType = 2 }));
        // A second end node makes the definition invalid.
        Assert.False(twoEnds.IsSuccessStatusCode);
    }

    [Fact]
    public async Task Approval_finishes_the_instance_and_tracking_shows_the_route()
    {
        var (instance, tasks) = await StartAsync();
        var task = Assert.Single(tasks);
        Assert.Equal("approve", (string)task["workFlowNodeTitle"]);
        var taskId = (Guid)task["id"];
        // From the approve task, the only next node is end.
        Assert.Equal(_end, (Guid)(await _client.SendJsonAsync(HttpMethod.Get, $"{Api}next-node-list?assignTaskId={taskId}"))["items"][0]["id"]);
        Assert.Equal("ok", (string)(await _client.SendJsonAsync(HttpMethod.Get, $"{Api}node-status?assignTaskId={taskId}"))["workFlowNodeButtons"][0]["title"]);

        await PostAsync("finish-assign-task", new { assignTaskId = taskId, remark = "fine", decisionOpinion = "agree" });
        var tracking = await _client.SendJsonAsync(HttpMethod.Get, $"{Api}workflow-tracking?instanceId={instance}");
        Assert.Equal(1, (int)tracking["workFlowInstanceStatus"]);
        // After the approval, every link on the route is active and every node is finished.
        Assert.All(tracking["workFlowLinks"].AsArray(), l => Assert.True((bool)l["isActivate"]));
        Assert.All(tracking["workFlowNodes"].AsArray(), n => Assert.True((bool)n["isFinish"]));
        var list = await _client.SendJsonAsync(HttpMethod.Get, $"{Api}instance-list?WorkFlowInstanceStatus=1&MaxResultCount=1000");
        Assert.Contains(list["items"].AsArray(), i => (Guid)i["id"] == instance);
        // Anonymous callers get 401 from the instance list.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().GetAsync($"{Api}instance-list")).StatusCode);
    }

    [Fact]
    public async Task Rejection_goes_back_to_the_start_and_comes_round_again()
    {
        var (instance, tasks) = await StartAsync();
        var taskId = (Guid)tasks[0]["id"];
        // Jumping forward to end is refused with 403, while going back to start is allowed.
        Assert.Equal(HttpStatusCode.Forbidden, await StatusOfAsync("go-to-node", new { assignTaskId = taskId, goToNodeId = _end }));
        await PostAsync("go-to-node", new { assignTaskId = taskId, goToNodeId = _start, remark = "redo" });
        var back = Assert.Single(await TasksAsync(false));
        Assert.Equal("start", (string)back["workFlowNodeTitle"]);
        await PostAsync("finish-assign-task", new { assignTaskId = (Guid)back["id"] });
        // Finishing the task at start moves the flow back to approve.
        Assert.Equal("approve", (string)Assert.Single(await TasksAsync(false))["workFlowNodeTitle"]);
        var approve = (await _client.SendJsonAsync(HttpMethod.Get, $"{Api}workflow-tracking?instanceId={instance}"))["workFlowNodes"].AsArray().Single(n => (Guid)n["id"] == _approve);
        // The approve node now has two node tasks, one for each pass, and each holds a single
        // assigned task.
        Assert.Equal(2, approve["workFlowNodeTasks"].AsArray().Count);
        Assert.All(approve["workFlowNodeTasks"].AsArray(), t => Assert.Single(t["workFlowAssignTasks"].AsArray()));
    }

    [Fact]
    public async Task Notice_and_transfer_give_tasks_to_another_user()
    {
        var other = Guid.NewGuid();
        // The other user is written straight into the database through a new scope, so its id
        // exists when tasks are given to it.
        using (var scope = _api.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<MidaLiaDbContext>();
            db.Add(new IdentityUser(other, "wf-" + other, other + "@wf.test"));
            await db.SaveChangesAsync();
        }
        var (instance, tasks) = await StartAsync();
        var taskId = (Guid)tasks[0]["id"];
        await PostAsync("notice-task", new { assignTaskId = taskId, sysOperator = new[] { other } });
        await PostAsync("transfer-task", new { assignTaskId = taskId, sysOperator = new[] { other }, remark = "yours" });

        var open = await TasksAsync(false);
        // After notice and transfer, the open tasks are one of type 0 and one of type 1, both held
        // by the other user. Finishing the type 0 task alone completes the instance.
        Assert.Equal(new[] { 0, 1 }, open.Select(t => (int)t["assignTaskType"]).Order());
        Assert.All(open, t => Assert.Equal(other, (Guid)t["executorId"]));
        await PostAsync("finish-assign-task", new { assignTaskId = (Guid)open.Single(t => (int)t["assignTaskType"] == 0)["id"] });
        Assert.Equal(1, await StatusAsync(instance));
    }

    [Fact]
    public async Task Frozen_instance_refuses_work_until_unfrozen()
    {
        var (instance, tasks) = await StartAsync();
        var finish = new { assignTaskId = (Guid)tasks[0]["id"] };
        await PostAsync("freeze-instance", new { id = instance, remark = "wait" });
        // While the instance is frozen, finishing a task is refused with 403. After unfreezing,
        // the same request succeeds and finishes the instance.
        Assert.Equal(HttpStatusCode.Forbidden, await StatusOfAsync("finish-assign-task", finish));
        await PostAsync("unfreeze-instance", new { id = instance });
        await PostAsync("finish-assign-task", finish);
        Assert.Equal(1, await StatusAsync(instance));
    }

    [Fact]
    public async Task Second_start_is_refused_until_the_first_is_closed()
    {
        var definition = await _client.SendJsonAsync(HttpMethod.Post, "/api/app/work-flow-definition", Design(await AdminIdAsync()));
        var start = new { workFlowId = (Guid)definition["id"], businessDataId = Guid.NewGuid() };
        var instance = (Guid)(await PostAsync("start-up", start))["id"];
        // A second start for the same definition and business data id fails while the first
        // instance is running.
        Assert.False((await _client.PostAsJsonAsync(Api + "start-up", start)).IsSuccessStatusCode);
        await PostAsync("close-instance", new { id = instance, remark = "stop" });
        Assert.Equal(3, await StatusAsync(instance));
        // Closing sets status 3 and leaves no open tasks. After that the same start is accepted
        // again, and a further start is refused.
        Assert.Empty(await TasksAsync(false));
        await PostAsync("start-up", start);
        Assert.False((await _client.PostAsJsonAsync(Api + "start-up", start)).IsSuccessStatusCode);
    }

    [Fact]
    public async Task Start_refused_at_the_start_node_leaves_no_instance_behind()
    {
        // The anonymous design is turned into a JsonNode so that a condition can be added to the
        // start → approve link.
        var design = JsonSerializer.SerializeToNode(Design(await AdminIdAsync()));
        design["workFlowLinks"][0]["workFlowConditions"] = JsonNode.Parse("""[{"decisionOpinion":"agree"}]""");
        var id = (Guid)(await _client.SendJsonAsync(HttpMethod.Post, "/api/app/work-flow-definition", design))["id"];
        var start = new { workFlowId = id, businessDataId = Guid.NewGuid() };
        // With that condition on the first link, starting is refused with 403. Afterwards no task
        // of any state exists for the title, so no instance was left behind.
        Assert.Equal(HttpStatusCode.Forbidden, await StatusOfAsync("start-up", start));
        Assert.Empty(await TasksAsync(null));
        design["workFlowLinks"][0]["workFlowConditions"] = new JsonArray();
        await _client.SendJsonAsync(HttpMethod.Put, $"/api/app/work-flow-definition/{id}", design);
        // Emptying the conditions and saving the definition lets the same start succeed.
        await PostAsync("start-up", start);
    }
}
