/*
 * Drives workflow instances through their definitions, using WorkFlowManager for single task and
 * node steps. Starting creates a Running instance, enters the Start node and finishes the
 * initiator's task at once, so the flow moves on in the same call. Finishing a task moves the flow
 * only once the node entry has no open owner task; the entry then ends and each qualifying link's
 * target is entered. Rejecting, closing, freezing and unfreezing change status or end open work.
 * Apart from the save inside StartUpAsync, changes are left to the surrounding unit of work.
 */
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

/// <summary>工作流引擎：启动、办理与流转、加签/通知、驳回、关闭/冻结/解冻</summary>
public class WorkFlowEngineManager : DomainService
{
    private readonly WorkFlowManager _workFlowManager;
    private readonly IReadOnlyRepository<WorkFlowDefinition, Guid> _definitionRepository;
    private readonly IRepository<WorkFlowInstance, Guid> _instanceRepository;
    private readonly IRepository<WorkFlowNodeTask, Guid> _nodeTaskRepository;
    private readonly IRepository<WorkFlowAssignTask, Guid> _assignTaskRepository;
    private readonly ICurrentUser _currentUser;
    private readonly IUnitOfWorkManager _unitOfWorkManager;

    public WorkFlowEngineManager(WorkFlowManager workFlowManager,
        IReadOnlyRepository<WorkFlowDefinition, Guid> definitionRepository,
        IRepository<WorkFlowInstance, Guid> instanceRepository,
        IRepository<WorkFlowNodeTask, Guid> nodeTaskRepository,
        IRepository<WorkFlowAssignTask, Guid> assignTaskRepository,
        ICurrentUser currentUser,
        IUnitOfWorkManager unitOfWorkManager)
    {
        _workFlowManager = workFlowManager;
        _definitionRepository = definitionRepository;
        _instanceRepository = instanceRepository;
        _nodeTaskRepository = nodeTaskRepository;
        _assignTaskRepository = assignTaskRepository;
        _currentUser = currentUser;
        _unitOfWorkManager = unitOfWorkManager;
    }

    /// <summary>为业务数据启动实例：发起人完成开始节点，流转到下一节点</summary>
    public async Task<WorkFlowInstance> StartUpAsync(Guid workFlowId, Guid businessDataId)
    {
        var workflow = await _definitionRepository.GetAsync(workFlowId);
        // Initiator and Investigator both start as the current user, Initiator through GetId and
        // Investigator through the nullable Id.
        var instance = await _instanceRepository.InsertAsync(new WorkFlowInstance
        {
            WorkFlowDefinitionId = workflow.Id,
            WorkFlowName = workflow.Title,
            Title = $"{_currentUser.UserName}的{workflow.Title}",
            BusinessDataId = businessDataId,
            BusinessPageId = workflow.PageDefinitionId,
            Initiator = _currentUser.GetId(),
            InitiatorName = _currentUser.UserName,
            Investigator = _currentUser.Id,
            StartTime = DateTime.Now,
            WorkFlowInstanceStatus = WorkFlowInstanceStatus.Running
        });
        // Single throws unless the definition has exactly one Start node; no route is written
        // because there is no previous node.
        await _workFlowManager.EnterNodeAsync(instance, workflow.WorkFlowNodes.Single(a => a.WorkFlowNodeType == WorkFlowNodeType.Start), null, null);
        // Saves so that the start task inserted just above is in the store for the query that
        // follows.
        await _unitOfWorkManager.Current.SaveChangesAsync();
        // At this point the new instance has only the Start node's single task, which belongs to
        // the initiator, so the first match is that task.
        var startTask = await _assignTaskRepository.FirstOrDefaultAsync(a => a.WorkFlowInstanceId == instance.Id);
        // Finishing with no opinion and no target follows the Start node's unconditioned links,
        // plus any link whose condition opinion is null.
        await FinishAssignTaskAsync(startTask.Id, null, null, null);
        return instance;
    }

    /// <summary>完成任务；节点的办理任务都完成后沿连线流转（给定 nextNodeId 时只到该节点）</summary>
    public async Task FinishAssignTaskAsync(Guid assignTaskId, string remark, string decisionOpinion, Guid? nextNodeId)
    {
        var assignTask = await _workFlowManager.FinishAssignTask(assignTaskId, TaskFinishType.Normal, decisionOpinion, remark);
        // Notice tasks never move the flow.
        if (assignTask.AssignTaskType == AssignTaskType.NoticeTask) return;
        var nodeTasks = await _assignTaskRepository.GetListAsync(a => a.WorkFlowNodeTaskId == assignTask.WorkFlowNodeTaskId);
        // Waits for the rest of this node entry's owner tasks. With executors A and B, A finishing
        // returns here while B's task is open, and B finishing moves on; notice tasks never block.
        if (nodeTasks.Any(a => !a.IsFinished && a.AssignTaskType == AssignTaskType.OwnerTask)) return;

        var instance = await _instanceRepository.GetAsync(assignTask.WorkFlowInstanceId);
        var workflow = await _definitionRepository.GetAsync(instance.WorkFlowDefinitionId);
        // A given nextNodeId picks only the links to that node and ignores conditions. Otherwise a
        // link qualifies if it has no conditions or any condition equals the opinion. With links
        // to X (no conditions) and Y (opinion 'agree'), 'agree' enters both X and Y, and any other
        // opinion enters only X.
        var links = workflow.WorkFlowLinks.Where(a => a.PreviousNodeId == assignTask.WorkFlowNodeId && (nextNodeId.HasValue
            ? a.NextNodeId == nextNodeId
            : a.WorkFlowConditions.Count == 0 || a.WorkFlowConditions.Any(c => c.DecisionOpinion == decisionOpinion))).ToList();
        if (links.Count == 0) throw new UserFriendlyException("没有可流转的后续节点");

        // Ends only the current node entry, before the next nodes are entered.
        await EndNodeTasksAsync(a => a.Id == assignTask.WorkFlowNodeTaskId);
        // Every qualifying link is followed, so several links enter several nodes, each recording
        // a route from this node.
        foreach (var link in links)
            await _workFlowManager.EnterNodeAsync(instance, workflow.WorkFlowNodes.Single(a => a.Id == link.NextNodeId), assignTask.WorkFlowNodeId, remark);
    }

    /// <summary>在任务所在节点为用户新增办理或通知任务</summary>
    public async Task AddTaskAsync(Guid assignTaskId, List<Guid> sysOperator, AssignTaskType assignTaskType, string remark)
    {
        var assignTask = await _assignTaskRepository.GetAsync(assignTaskId);
        // Called only as a guard: it throws unless the instance is Running.
        await _workFlowManager.GetRunningInstanceAsync(assignTask.WorkFlowInstanceId);
        var nodeTask = await _nodeTaskRepository.GetAsync(assignTask.WorkFlowNodeTaskId);
        // The new tasks record the calling task's executor as owner. An added owner task holds
        // back the flow of this node entry until it is finished too.
        await _workFlowManager.AddAssignTasksAsync(nodeTask, sysOperator, assignTaskType, assignTask.ExecutorId, remark);
    }

    /// <summary>驳回：结束实例的未完成任务，回到已经过的节点</summary>
    public async Task GoToNodeAsync(Guid assignTaskId, Guid goToNodeId, string remark)
    {
        // The rejecting task is finished first as GoTo, which also fails if the instance is not
        // Running or the task is already finished.
        var assignTask = await _workFlowManager.FinishAssignTask(assignTaskId, TaskFinishType.GoTo, null, remark);
        // The target must already have a node task in this instance, that is, it must have been
        // entered before.
        if (!await _nodeTaskRepository.AnyAsync(a => a.WorkFlowInstanceId == assignTask.WorkFlowInstanceId && a.WorkFlowNodeId == goToNodeId))
            throw new UserFriendlyException("只能驳回到已经过的节点");
        var instance = await _instanceRepository.GetAsync(assignTask.WorkFlowInstanceId);
        var workflow = await _definitionRepository.GetAsync(instance.WorkFlowDefinitionId);
        // Ends every unfinished task and running node entry of the instance before re-entering the
        // target, which creates a new node task and fresh owner tasks.
        await EndOpenWorkAsync(instance.Id, TaskFinishType.GoTo, remark);
        await _workFlowManager.EnterNodeAsync(instance, workflow.WorkFlowNodes.Single(a => a.Id == goToNodeId), assignTask.WorkFlowNodeId, remark);
    }

    /// <summary>关闭（作废）实例</summary>
    public async Task CloseInstanceAsync(Guid instanceId, string remark)
    {
        var instance = await _instanceRepository.GetAsync(instanceId);
        // Running and Frozen instances can be closed; Finished or Abandoned ones cannot.
        if (instance.WorkFlowInstanceStatus is WorkFlowInstanceStatus.Finished or WorkFlowInstanceStatus.Abandoned)
            throw new UserFriendlyException($"{instance.Title}已结束");
        await EndOpenWorkAsync(instanceId, TaskFinishType.Close, remark);
        SetStatus(instance, WorkFlowInstanceStatus.Abandoned, remark);
        instance.EndTime = DateTime.Now;
    }

    /// <summary>冻结实例：冻结后不能办理任务</summary>
    public async Task FreezeInstanceAsync(Guid instanceId, string remark)
        => SetStatus(await _workFlowManager.GetRunningInstanceAsync(instanceId), WorkFlowInstanceStatus.Frozen, remark);

    /// <summary>解冻实例</summary>
    public async Task UnfreezeInstanceAsync(Guid instanceId, string remark)
    {
        var instance = await _instanceRepository.GetAsync(instanceId);
        // Only a Frozen instance goes back to Running; unfreezing does not touch tasks.
        if (instance.WorkFlowInstanceStatus != WorkFlowInstanceStatus.Frozen) throw new UserFriendlyException($"{instance.Title}未冻结");
        SetStatus(instance, WorkFlowInstanceStatus.Running, remark);
    }

    private static void SetStatus(WorkFlowInstance instance, WorkFlowInstanceStatus status, string remark)
    {
        instance.WorkFlowInstanceStatus = status;
        // Each status change overwrites the instance remark with the latest one.
        instance.Remark = remark;
    }

    private async Task EndOpenWorkAsync(Guid instanceId, TaskFinishType taskFinishType, string remark)
    {
        // Open assign tasks are finished with the given type and no opinion, and then running node
        // entries are ended.
        foreach (var task in await _assignTaskRepository.GetListAsync(a => a.WorkFlowInstanceId == instanceId && !a.IsFinished))
            _workFlowManager.Finish(task, taskFinishType, null, remark);
        await EndNodeTasksAsync(a => a.WorkFlowInstanceId == instanceId && a.WorkFlowNodeStatus == WorkFlowNodeStatus.Running);
    }

    private async Task EndNodeTasksAsync(System.Linq.Expressions.Expression<Func<WorkFlowNodeTask, bool>> predicate)
    {
        // Marks each matching node entry End with the current time; no assign tasks are touched
        // here.
        foreach (var nodeTask in await _nodeTaskRepository.GetListAsync(predicate))
        {
            nodeTask.WorkFlowNodeStatus = WorkFlowNodeStatus.End;
            nodeTask.EndTime = DateTime.Now;
        }
    }
}
