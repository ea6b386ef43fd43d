/*
 * Contracts for workflow definitions bound to a page. A definition holds nodes with executors and
 * buttons, links between nodes with decision conditions, and statuses. The create and update input
 * carries the whole graph. GetAsync returns it with OutWorkFlowLinkDto and
 * OutWorkFlowConditionDto, which add an Id to each condition, while list results carry only the
 * header fields.
 */
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

public class WorkFlowDefinitionDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public string Describe { get; set; }
    public Guid PageDefinitionId { get; set; }
    public bool IsAllowDuplicates { get; set; }
}

public class OutWorkFlowDefinitionDto : WorkFlowDefinitionDto
{
    /// <summary>
    /// Unlike the create input, these lists are not initialized and stay null unless filled.
    /// </summary>
    public List<WorkFlowNodeDto> WorkFlowNodes { get; set; }
    public List<OutWorkFlowLinkDto> WorkFlowLinks { get; set; }
    public List<WorkFlowStatusDto> WorkFlowStatuses { get; set; }
}

public class CreateOrUpdateWorkFlowDefinitionDto
{
    public string Title { get; set; }
    public string Describe { get; set; }
    public Guid PageDefinitionId { get; set; }
    public bool IsAllowDuplicates { get; set; }
    public List<WorkFlowNodeDto> WorkFlowNodes { get; set; } = new();
    public List<WorkFlowLinkDto> WorkFlowLinks { get; set; } = new();
    public List<WorkFlowStatusDto> WorkFlowStatuses { get; set; } = new();
}

public class GetListWorkFlowDefinitionDto : PagedAndSortedResultRequestDto
{
    public string Title { get; set; }
    public string Describe { get; set; }
    public Guid? PageDefinitionId { get; set; }
}

/// <summary>节点；Id 由设计器给出，连线以它指向节点</summary>
public class WorkFlowNodeDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public WorkFlowNodeType WorkFlowNodeType { get; set; }
    /// <summary>
    /// Neither this list nor WorkFlowNodeButtons is initialized, so both may be null.
    /// </summary>
    public List<Guid> ExecutorIds { get; set; }
    public List<WorkFlowNodeButtonDto> WorkFlowNodeButtons { get; set; }
}

public class WorkFlowNodeButtonDto : EntityDto<Guid>
{
    public string Title { get; set; }
}

public class WorkFlowLinkDto : EntityDto<Guid>
{
    public Guid PreviousNodeId { get; set; }
    public Guid NextNodeId { get; set; }
    /// <summary>
    /// Not initialized, so this is null unless conditions are supplied; each condition holds only a
    /// decision opinion text.
    /// </summary>
    public List<WorkFlowConditionDto> WorkFlowConditions { get; set; }
}

/// <summary>
/// Mirrors WorkFlowLinkDto, but its conditions carry their own Id.
/// </summary>
public class OutWorkFlowLinkDto : EntityDto<Guid>
{
    public Guid PreviousNodeId { get; set; }
    public Guid NextNodeId { get; set; }
    public List<OutWorkFlowConditionDto> WorkFlowConditions { get; set; }
}

/// <summary>
/// Input conditions have no Id; OutWorkFlowConditionDto adds one on output.
/// </summary>
public class WorkFlowConditionDto
{
    public string DecisionOpinion { get; set; }
}

public class OutWorkFlowConditionDto : WorkFlowConditionDto
{
    public Guid Id { get; set; }
}

public class WorkFlowStatusDto : EntityDto<Guid>
{
    public string Title { get; set; }
}

public interface IWorkFlowDefinitionAppService : IApplicationService
{
    Task<OutWorkFlowDefinitionDto> GetAsync(Guid id);
    Task<PagedResultDto<WorkFlowDefinitionDto>> GetListAsync(GetListWorkFlowDefinitionDto input);
    Task<OutWorkFlowDefinitionDto> CreateAsync(CreateOrUpdateWorkFlowDefinitionDto input);
    Task<OutWorkFlowDefinitionDto> UpdateAsync(Guid id, CreateOrUpdateWorkFlowDefinitionDto input);
    Task DeleteAsync(Guid id);
}
