/*
 * Runtime records of workflows. There is one instance per started business item, a node task for
 * each entry into a node, an assign task for each user at that entry, and a route row for each
 * move between nodes. Assign tasks point at their node entry and also directly at the instance and
 * the node.
 */
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

/// <summary>工作流实例</summary>
public class WorkFlowInstance : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid WorkFlowDefinitionId { get; set; }
    public string WorkFlowName { get; set; }
    public string Title { get; set; }
    public Guid BusinessDataId { get; set; }
    public Guid BusinessPageId { get; set; }
    public Guid? BusinessViewId { get; set; }
    /// <summary>发起人</summary>
    public Guid? Initiator { get; set; }
    public string InitiatorName { get; set; }
    /// <summary>最近经办人</summary>
    public Guid? Investigator { get; set; }
    public DateTime StartTime { get; set; }
    /// <summary>
    /// Set when the End node is entered or the instance is closed; stays null while the instance is
    /// Running or Frozen.
    /// </summary>
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// Running on start and Finished on reaching End; Frozen and Abandoned are set by the engine.
    /// </summary>
    public WorkFlowInstanceStatus WorkFlowInstanceStatus { get; set; }
    public string Remark { get; set; }
}

/// <summary>节点任务：实例进入一个节点一次</summary>
public class WorkFlowNodeTask : Entity<Guid>
{
    public Guid WorkFlowInstanceId { get; set; }
    public Guid WorkFlowNodeId { get; set; }
    /// <summary>
    /// Defaults to Running, the enum's zero value. Becomes End when the entry is left or rejected
    /// over, or at once for an End node.
    /// </summary>
    public WorkFlowNodeStatus WorkFlowNodeStatus { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
}

/// <summary>分派任务：节点任务分给一个用户</summary>
public class WorkFlowAssignTask : Entity<Guid>
{
    public Guid WorkFlowInstanceId { get; set; }
    public Guid WorkFlowNodeId { get; set; }
    /// <summary>
    /// Ties the task to one node entry; the flow waits on open owner tasks that share this id.
    /// </summary>
    public Guid WorkFlowNodeTaskId { get; set; }
    public AssignTaskType AssignTaskType { get; set; }
    public Guid ExecutorId { get; set; }
    public string ExecutorName { get; set; }
    /// <summary>加签、通知或转派该任务的用户</summary>
    public Guid? OwnerId { get; set; }
    /// <summary>
    /// IsFinished, TaskFinishType and TaskEndTime are set together when the task ends.
    /// </summary>
    public bool IsFinished { get; set; }
    public TaskFinishType? TaskFinishType { get; set; }
    public DateTime TaskStartTime { get; set; }
    public DateTime? TaskEndTime { get; set; }
    public string Remark { get; set; }
    public string DecisionOpinion { get; set; }
}

/// <summary>流转记录</summary>
public class WorkFlowRoute : CreationAuditedEntity<Guid>
{
    public Guid WorkFlowInstanceId { get; set; }
    public Guid CurrentWorkFlowNodeId { get; set; }
    public Guid NextWorkFlowNodeId { get; set; }
    public string Remark { get; set; }
}
