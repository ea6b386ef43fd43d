/*
 * Defines a workflow for one page: nodes with their executors and buttons, links between nodes
 * with optional decision conditions, and named statuses. The engine starts an instance at the
 * single Start node. Each time a node is completed, the engine follows the links that leave it and
 * enters every next node whose link qualifies.
 */
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>工作流定义</summary>
public class WorkFlowDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    /// <summary>标题</summary>
    public string Title { get; set; }
    /// <summary>描述</summary>
    public string Describe { get; set; }
    /// <summary>所属页面</summary>
    public Guid PageDefinitionId { get; set; }
    /// <summary>同一业务数据可重复启动</summary>
    public bool IsAllowDuplicates { get; set; }
    /// <summary>
    /// Must contain exactly one Start node, since StartUpAsync picks it with Single.
    /// </summary>
    public ICollection<WorkFlowNode> WorkFlowNodes { get; set; } = new List<WorkFlowNode>();
    public ICollection<WorkFlowLink> WorkFlowLinks { get; set; } = new List<WorkFlowLink>();
    public ICollection<WorkFlowStatus> WorkFlowStatuses { get; set; } = new List<WorkFlowStatus>();
}

/// <summary>流程节点</summary>
public class WorkFlowNode : Entity<Guid>
{
    public Guid WorkFlowDefinitionId { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// End nodes finish the instance on entry and get no tasks.
    /// </summary>
    public WorkFlowNodeType WorkFlowNodeType { get; set; }
    /// <summary>执行人（用户Id）；开始节点由发起人执行</summary>
    public List<Guid> ExecutorIds { get; set; } = new();
    public ICollection<WorkFlowNodeButton> WorkFlowNodeButtons { get; set; } = new List<WorkFlowNodeButton>();
}

/// <summary>节点按钮</summary>
public class WorkFlowNodeButton : Entity<Guid>
{
    public Guid WorkFlowNodeId { get; set; }
    public string Title { get; set; }
}

/// <summary>节点连线</summary>
public class WorkFlowLink : Entity<Guid>
{
    public Guid WorkFlowDefinitionId { get; set; }
    /// <summary>
    /// Links are followed from the node named here. NextNodeId must match a node of the same
    /// definition, or Single throws during flow.
    /// </summary>
    public Guid PreviousNodeId { get; set; }
    public Guid NextNodeId { get; set; }
    /// <summary>流转条件：无条件，或任一条件的决策意见与办理时所给的相同</summary>
    public ICollection<WorkFlowCondition> WorkFlowConditions { get; set; } = new List<WorkFlowCondition>();
}

/// <summary>连线条件</summary>
public class WorkFlowCondition : Entity<Guid>
{
    public Guid WorkFlowLinkId { get; set; }
    /// <summary>
    /// Compared by ordinal string equality with the opinion given on finishing; a null condition
    /// matches a null opinion.
    /// </summary>
    public string DecisionOpinion { get; set; }
}

/// <summary>流程状态</summary>
public class WorkFlowStatus : Entity<Guid>
{
    public Guid WorkFlowDefinitionId { get; set; }
    public string Title { get; set; }
}
