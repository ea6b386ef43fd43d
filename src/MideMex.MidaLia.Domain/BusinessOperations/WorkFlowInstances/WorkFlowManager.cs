/*
 * Performs single steps of workflow execution for the engine: checking that an instance is
 * Running, finishing one assign task, creating assign tasks for users, entering a node, and
 * listing a node's successors. Entering a node writes a route when there is a previous node and
 * creates a node task. It then either finishes the instance at an End node or creates owner tasks
 * for the node's executors, which is the initiator at a Start node. No method here moves the flow
 * onward by itself.
 */
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;
using Volo.Abp.Identity;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

/// <summary>工作流的任务与节点：完成任务、分派任务、进入节点、后续节点</summary>
public class WorkFlowManager : DomainService
{
    private readonly IRepository<WorkFlowInstance, Guid> _instanceRepository;
    private readonly IRepository<WorkFlowNodeTask, Guid> _nodeTaskRepository;
    private readonly IRepository<WorkFlowAssignTask, Guid> _assignTaskRepository;
    private readonly IRepository<WorkFlowRoute, Guid> _routeRepository;
    private readonly IReadOnlyRepository<WorkFlowLink, Guid> _linkRepository;
    private readonly IReadOnlyRepository<WorkFlowNode, Guid> _nodeRepository;
    private readonly IReadOnlyRepository<IdentityUser, Guid> _userRepository;

    public WorkFlowManager(IRepository<WorkFlowInstance, Guid> instanceRepository,
        IRepository<WorkFlowNodeTask, Guid> nodeTaskRepository,
        IRepository<WorkFlowAssignTask, Guid> assignTaskRepository,
        IRepository<WorkFlowRoute, Guid> routeRepository,
        IReadOnlyRepository<WorkFlowLink, Guid> linkRepository,
        IReadOnlyRepository<WorkFlowNode, Guid> nodeRepository,
        IReadOnlyRepository<IdentityUser, Guid> userRepository)
    {
        _instanceRepository = instanceRepository;
        _nodeTaskRepository = nodeTaskRepository;
        _assignTaskRepository = assignTaskRepository;
        _routeRepository = routeRepository;
        _linkRepository = linkRepository;
        _nodeRepository = nodeRepository;
        _userRepository = userRepository;
    }

    /// <summary>进行中的实例；冻结、关闭或已完成的实例不能办理任务</summary>
    public async Task<WorkFlowInstance> GetRunningInstanceAsync(Guid instanceId)
    {
        var instance = await _instanceRepository.GetAsync(instanceId);
        // Frozen, Finished and Abandoned instances all fail here, and the message carries the
        // status name.
        if (instance.WorkFlowInstanceStatus != WorkFlowInstanceStatus.Running)
            throw new UserFriendlyException($"{instance.Title}不在进行中（{instance.WorkFlowInstanceStatus}），不能办理任务");
        return instance;
    }

    /// <summary>完成分派任务（不流转）</summary>
    public async Task<WorkFlowAssignTask> FinishAssignTask(Guid assignTaskId, TaskFinishType taskFinishType,
        string decisionOpinion, string remark)
    {
        var assignTask = await _assignTaskRepository.GetAsync(assignTaskId);
        // The instance check comes before the finished check, so a task in a frozen instance
        // reports the frozen state first.
        var instance = await GetRunningInstanceAsync(assignTask.WorkFlowInstanceId);
        if (assignTask.IsFinished) throw new UserFriendlyException("任务已完成");
        Finish(assignTask, taskFinishType, decisionOpinion, remark);
        // The instance's latest handler becomes this task's executor.
        instance.Investigator = assignTask.ExecutorId;
        return assignTask;
    }

    /// <summary>
    /// Marks the task done without any instance or state check; the engine uses it to end open
    /// tasks in bulk.
    /// </summary>
    public void Finish(WorkFlowAssignTask assignTask, TaskFinishType taskFinishType, string decisionOpinion, string remark)
    {
        assignTask.IsFinished = true;
        assignTask.TaskFinishType = taskFinishType;
        assignTask.DecisionOpinion = decisionOpinion;
        assignTask.Remark = remark;
        assignTask.TaskEndTime = DateTime.Now;
    }

    /// <summary>为用户新增分派任务</summary>
    public async Task AddAssignTasksAsync(WorkFlowNodeTask nodeTask, ICollection<Guid> userIds, AssignTaskType assignTaskType,
        Guid? ownerId, string remark)
    {
        var users = await _userRepository.GetListAsync(a => userIds.Contains(a.Id));
        // Duplicate ids are tolerated, but unknown users are not. [A, A, B] finds two users
        // against two distinct ids and makes two tasks. [A, C] with C missing finds one user
        // against two ids and throws. An empty list makes no tasks.
        if (users.Count != userIds.Distinct().Count()) throw new UserFriendlyException("任务执行人不存在");
        foreach (var user in users)
        {
            // The executor name falls back to UserName when the user has no name; new tasks start
            // unfinished.
            await _assignTaskRepository.InsertAsync(new WorkFlowAssignTask
            {
                WorkFlowInstanceId = nodeTask.WorkFlowInstanceId,
                WorkFlowNodeId = nodeTask.WorkFlowNodeId,
                WorkFlowNodeTaskId = nodeTask.Id,
                AssignTaskType = assignTaskType,
                ExecutorId = user.Id,
                ExecutorName = user.Name ?? user.UserName,
                OwnerId = ownerId,
                TaskStartTime = DateTime.Now,
                Remark = remark
            });
        }
    }

    /// <summary>实例进入节点：记下流转，建节点任务与执行人的任务；进入结束节点即完成实例</summary>
    public async Task EnterNodeAsync(WorkFlowInstance instance, WorkFlowNode node, Guid? fromNodeId, string remark)
    {
        // An entry without a previous node, such as the Start node at launch, writes no route.
        if (fromNodeId.HasValue)
            await _routeRepository.InsertAsync(new WorkFlowRoute
            {
                WorkFlowInstanceId = instance.Id, CurrentWorkFlowNodeId = fromNodeId.Value, NextWorkFlowNodeId = node.Id, Remark = remark
            });
        var nodeTask = await _nodeTaskRepository.InsertAsync(new WorkFlowNodeTask
        {
            WorkFlowInstanceId = instance.Id, WorkFlowNodeId = node.Id, StartTime = DateTime.Now
        });
        if (node.WorkFlowNodeType == WorkFlowNodeType.End)
        {
            nodeTask.WorkFlowNodeStatus = WorkFlowNodeStatus.End;
            // The node entry and the instance end at the same timestamp, and an End node gets no
            // tasks.
            nodeTask.EndTime = instance.EndTime = DateTime.Now;
            instance.WorkFlowInstanceStatus = WorkFlowInstanceStatus.Finished;
            return;
        }
        // Value throws if the instance has no initiator; other node types take their configured
        // executor list.
        var executors = node.WorkFlowNodeType == WorkFlowNodeType.Start ? new List<Guid> { instance.Initiator!.Value } : node.ExecutorIds;
        await AddAssignTasksAsync(nodeTask, executors, AssignTaskType.OwnerTask, null, remark);
    }

    /// <summary>获取后续节点</summary>
    public async Task<List<WorkFlowNode>> GetNextNode(Guid workFlowNodeId)
    {
        // Link conditions are ignored, and the nodes come back in repository order; two links to
        // one node return it once.
        var nextNodeIds = (await _linkRepository.GetListAsync(a => a.PreviousNodeId == workFlowNodeId)).Select(a => a.NextNodeId).ToList();
        return await _nodeRepository.GetListAsync(a => nextNodeIds.Contains(a.Id));
    }
}
