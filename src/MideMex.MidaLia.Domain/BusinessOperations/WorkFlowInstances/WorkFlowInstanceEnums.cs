/*
 * Status enums for workflow instances, node entries and assign tasks, and for how a task was
 * finished.
 */
namespace MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

/// <summary>流程实例状态</summary>
public enum WorkFlowInstanceStatus
{
    /// <summary>进行中</summary>
    Running = 0,
    /// <summary>已完成</summary>
    Finished = 1,
    /// <summary>已冻结</summary>
    Frozen = 2,
    /// <summary>已作废（关闭）</summary>
    Abandoned = 3
}

/// <summary>节点任务状态</summary>
public enum WorkFlowNodeStatus
{
    /// <summary>
    /// Zero, so a new node task starts as Running without being set.
    /// </summary>
    Running = 0,
    End = 1
}

/// <summary>分派任务类型</summary>
public enum AssignTaskType
{
    /// <summary>办理任务</summary>
    OwnerTask = 0,
    /// <summary>通知任务</summary>
    NoticeTask = 1
}

/// <summary>任务完成方式</summary>
public enum TaskFinishType
{
    /// <summary>
    /// Set when a user finishes a task through normal handling.
    /// </summary>
    Normal = 0,
    /// <summary>驳回（跳转节点）</summary>
    GoTo = 1,
    /// <summary>实例关闭</summary>
    Close = 2
}
