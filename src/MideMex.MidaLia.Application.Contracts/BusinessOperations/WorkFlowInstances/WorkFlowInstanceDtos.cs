/*
 * Contracts for running workflow instances. StartUpAsync starts a definition on one business data
 * row. Work then moves through assign tasks that can be finished, transferred, added, noticed or
 * sent to another node, and each request names the task by AssignTaskId. Instances are closed,
 * frozen and unfrozen by instance id through WorlFlowManageMsg. Tracking returns the instance with
 * its nodes, node tasks, assign tasks, and the links and routes taken, and GetNodeStatus returns
 * the node design for a task.
 */
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

public class StartUpDto
{
    public Guid WorkFlowId { get; set; }
    public Guid BusinessDataId { get; set; }
}

public class FinishAssignTaskDto
{
    public Guid AssignTaskId { get; set; }
    public string Remark { get; set; }
    /// <summary>决策意见，选择条件相符的连线</summary>
    public string DecisionOpinion { get; set; }
    /// <summary>
    /// Optional explicit next node, given alongside DecisionOpinion; GetNextNodeListAsync lists the
    /// candidate nodes for a task.
    /// </summary>
    public Guid? NextNodeId { get; set; }
}

/// <summary>
/// Shared by TransferTaskAsync, AddAssignTaskAsync and NoticeTaskAsync; the shape does not tell
/// them apart, only the method called does.
/// </summary>
public class AddAssignTaskDto
{
    public Guid AssignTaskId { get; set; }
    /// <summary>接收任务的用户</summary>
    public List<Guid> SysOperator { get; set; } = new();
    public string Remark { get; set; }
}

public class GoToNodeDto
{
    public Guid AssignTaskId { get; set; }
    public Guid GoToNodeId { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// Shared request for CloseInstanceAsync, FreezeInstanceAsync and UnfreezeInstanceAsync.
/// </summary>
public class WorlFlowManageMsg
{
    /// <summary>实例Id</summary>
    public Guid Id { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// Paged but not sorted, unlike GetListAssignTaskDto.
/// </summary>
public class GetListInstanceDto : PagedResultRequestDto
{
    public string Title { get; set; }
    public WorkFlowInstanceStatus? WorkFlowInstanceStatus { get; set; }
}

public class GetListAssignTaskDto : PagedAndSortedResultRequestDto
{
    public AssignTaskType? AssignTaskType { get; set; }
    public bool? IsFinished { get; set; }
    public string WorkFlowNodeTitle { get; set; }
    public string WorkFlowName { get; set; }
    public string WorkFlowTitle { get; set; }
}

public class WorkFlowInstanceDto : EntityDto<Guid>
{
    public Guid WorkFlowDefinitionId { get; set; }
    public string WorkFlowName { get; set; }
    public string Title { get; set; }
    public Guid BusinessDataId { get; set; }
    public Guid BusinessPageId { get; set; }
    public Guid? BusinessViewId { get; set; }
    /// <summary>
    /// Nullable user ids, with InitiatorName as the display text for Initiator.
    /// </summary>
    public Guid? Initiator { get; set; }
    public string InitiatorName { get; set; }
    public Guid? Investigator { get; set; }
    public DateTime StartTime { get; set; }
    /// <summary>
    /// Nullable, so an instance with no recorded end time still fits, as TaskEndTime does on tasks.
    /// </summary>
    public DateTime? EndTime { get; set; }
    public WorkFlowInstanceStatus WorkFlowInstanceStatus { get; set; }
    public string Remark { get; set; }
}

public class WorkFlowAssignTaskTrackingDto : EntityDto<Guid>
{
    public AssignTaskType AssignTaskType { get; set; }
    public Guid ExecutorId { get; set; }
    public string ExecutorName { get; set; }
    /// <summary>
    /// Nullable, unlike ExecutorId, so a task need not record an owner.
    /// </summary>
    public Guid? OwnerId { get; set; }
    public bool IsFinished { get; set; }
    /// <summary>
    /// Nullable, so a task can carry no finish type.
    /// </summary>
    public TaskFinishType? TaskFinishType { get; set; }
    public DateTime TaskStartTime { get; set; }
    public DateTime? TaskEndTime { get; set; }
    public string Remark { get; set; }
    public string DecisionOpinion { get; set; }
}

/// <summary>任务，附节点、实例与业务数据</summary>
public class WorkFlowAssignTaskDto : WorkFlowAssignTaskTrackingDto
{
    public Guid WorkFlowInstanceId { get; set; }
    public Guid WorkFlowNodeTaskId { get; set; }
    public Guid WorkFlowNodeId { get; set; }
    public string WorkFlowNodeTitle { get; set; }
    public string WorkFlowName { get; set; }
    public string WorkFlowTitle { get; set; }
    public Guid BusinessDataId { get; set; }
    public Guid BusinessPageId { get; set; }
    public Guid? BusinessViewId { get; set; }
    public Guid? StartUserId { get; set; }
    public string StartUserName { get; set; }
}

/// <summary>
/// Inherits the instance fields and adds the node and link graph.
/// </summary>
public class WorkflowTrackingDto : WorkFlowInstanceDto
{
    public List<WorkFlowNodeTrackingDto> WorkFlowNodes { get; set; } = new();
    public List<WorkFlowNodeLinkTrackingDto> WorkFlowLinks { get; set; } = new();
}

public class WorkFlowNodeTrackingDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public WorkFlowNodeType WorkFlowNodeType { get; set; }
    public bool IsFinish { get; set; }
    public bool IsCurrentNode { get; set; }
    /// <summary>
    /// Node tasks nest assign tasks, giving three levels: node, node task and assign task.
    /// </summary>
    public List<WorkFlowNodeTaskTrackingDto> WorkFlowNodeTasks { get; set; } = new();
}

public class WorkFlowNodeTaskTrackingDto : EntityDto<Guid>
{
    public WorkFlowNodeStatus WorkFlowNodeStatus { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public List<WorkFlowAssignTaskTrackingDto> WorkFlowAssignTasks { get; set; } = new();
}

public class WorkFlowNodeLinkTrackingDto : EntityDto<Guid>
{
    public Guid PreviousNodeId { get; set; }
    public Guid NextNodeId { get; set; }
    /// <summary>实例走过这条连线</summary>
    public bool IsActivate { get; set; }
    /// <summary>
    /// Routes are the recorded moves over this link, each with both node ids, a remark and a time.
    /// </summary>
    public List<WorkFlowRouteTrackingDto> WorkFlowRoutes { get; set; } = new();
}

public class WorkFlowRouteTrackingDto
{
    public Guid CurrentWorkFlowNodeId { get; set; }
    public Guid NextWorkFlowNodeId { get; set; }
    public string Remark { get; set; }
    public DateTime CreationTime { get; set; }
}

/// <summary>节点状态：节点设计（按钮等）</summary>
public class OutWorkFlowNodeDto : WorkFlowNodeDto
{
}

/// <summary>后续节点</summary>
public class OutNodeTaskDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public WorkFlowNodeType WorkFlowNodeType { get; set; }
}

public interface IWorkFlowInstanceAppService : IApplicationService
{
    Task<WorkFlowInstanceDto> StartUpAsync(StartUpDto input);
    Task TransferTaskAsync(AddAssignTaskDto input);
    Task FinishAssignTaskAsync(FinishAssignTaskDto input);
    Task AddAssignTaskAsync(AddAssignTaskDto input);
    Task NoticeTaskAsync(AddAssignTaskDto input);
    Task GoToNodeAsync(GoToNodeDto input);
    Task<PagedResultDto<WorkFlowInstanceDto>> GetInstanceListAsync(GetListInstanceDto input);
    Task<PagedResultDto<WorkFlowAssignTaskDto>> GetAssignTaskListAsync(GetListAssignTaskDto input);
    /// <summary>
    /// Wrapped in ListResultDto, not paged.
    /// </summary>
    Task<ListResultDto<OutNodeTaskDto>> GetNextNodeListAsync(Guid assignTaskId);
    Task CloseInstanceAsync(WorlFlowManageMsg input);
    Task UnfreezeInstanceAsync(WorlFlowManageMsg input);
    Task FreezeInstanceAsync(WorlFlowManageMsg input);
    Task<WorkflowTrackingDto> GetWorkflowTrackingAsync(Guid instanceId);
    Task<OutWorkFlowNodeDto> GetNodeStatus(Guid assignTaskId);
}
