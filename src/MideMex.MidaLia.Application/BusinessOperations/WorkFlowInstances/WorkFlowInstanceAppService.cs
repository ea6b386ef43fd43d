/*
 * Exposes workflow instance operations: starting an instance, transferring, adding, notifying and
 * finishing tasks, jumping to a node, and freezing, unfreezing or closing an instance. Apart from
 * the duplicate-start check in StartUpAsync, the state changes go to WorkFlowEngineManager or
 * WorkFlowManager. The read methods query the repositories directly and map results with
 * ObjectMapper. The instance and task lists are narrowed to the signed-in user. The tracking view
 * merges the definition's designed nodes and links with the instance's runtime node tasks, assign
 * tasks and routes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Users;
using Volo.Abp;
namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

/// <summary>
/// Every method of the service requires an authorized caller.
/// </summary>
[Authorize]
public class WorkFlowInstanceAppService : MidaLiaAppService, IWorkFlowInstanceAppService
{
    private readonly WorkFlowEngineManager _workFlowEngineManager;
    private readonly WorkFlowManager _workFlowManager;
    private readonly IReadOnlyRepository<WorkFlowInstance, Guid> _workFlowInstanceRepository;
    private readonly IReadOnlyRepository<WorkFlowAssignTask, Guid> _workFlowAssignTaskRepository;
    private readonly IReadOnlyRepository<IdentityUser, Guid> _userRepository;
    private readonly IReadOnlyRepository<WorkFlowNode, Guid> _workFlowNodeRepository;
    private readonly IReadOnlyRepository<WorkFlowNodeTask, Guid> _workFlowNodeTaskRepository;
    private readonly ICurrentUser _currentUser;
    /// <summary>
    /// This is the only repository declared writable, but this class only reads definitions through
    /// it.
    /// </summary>
    private readonly IRepository<WorkFlowDefinition, Guid> _workFlowDefinitionRepository;
    private readonly IReadOnlyRepository<WorkFlowRoute, Guid> _workFlowRouteRepository;


    public WorkFlowInstanceAppService(WorkFlowEngineManager workFlowEngineManager,
        IReadOnlyRepository<WorkFlowInstance, Guid> workFlowInstanceRepository,
        IReadOnlyRepository<IdentityUser, Guid> userRepository,
        ICurrentUser currentUser,
        IReadOnlyRepository<WorkFlowAssignTask, Guid> workFlowAssignTaskRepository,
        WorkFlowManager workFlowManager,
        IReadOnlyRepository<WorkFlowNode, Guid> workFlowNodeRepository,
        IReadOnlyRepository<WorkFlowNodeTask, Guid> workFlowNodeTaskRepository,
        IRepository<WorkFlowDefinition, Guid> workFlowDefinitionRepository,
        IReadOnlyRepository<WorkFlowRoute, Guid> workFlowRouteRepository)
    {
        _workFlowEngineManager = workFlowEngineManager;
        _workFlowInstanceRepository = workFlowInstanceRepository;
        _userRepository = userRepository;
        _currentUser = currentUser;
        _workFlowAssignTaskRepository = workFlowAssignTaskRepository;
        _workFlowManager = workFlowManager;
        _workFlowNodeRepository = workFlowNodeRepository;
        _workFlowNodeTaskRepository = workFlowNodeTaskRepository;
        _workFlowDefinitionRepository = workFlowDefinitionRepository;
        _workFlowRouteRepository = workFlowRouteRepository;
    }

    /// <summary>
    /// 启动工作流实例
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<WorkFlowInstanceDto> StartUpAsync(StartUpDto input)
    {
        // ABP's GetAsync throws when no definition has this id, so an unknown WorkFlowId stops
        // here before any instance is created.
        var workflow = await _workFlowDefinitionRepository.GetAsync(input.WorkFlowId);

        // The duplicate check runs only for definitions that disallow duplicates. Any earlier
        // instance for the same definition and business data blocks a new start unless its status
        // is Abandoned. For example, a Closed instance still counts, while an Abandoned one does
        // not.
        if (!workflow.IsAllowDuplicates)
        {
            var instance = await _workFlowInstanceRepository.FirstOrDefaultAsync(a =>
                a.WorkFlowDefinitionId == input.WorkFlowId && a.BusinessDataId == input.BusinessDataId && a.WorkFlowInstanceStatus !=
                WorkFlowInstanceStatus.Abandoned);
            // A plain Exception is thrown, so the caller gets the message saying this workflow is
            // already started and must not be started again.
            if (instance != null)
            {
                //  已启动
                throw new Exception($"{workflow.Title}已启动。请勿重复启动！");
            }
        }

        // The engine creates and persists the instance; only its result is mapped to the returned
        // DTO.
        var workFlowInstance = await _workFlowEngineManager.StartUpAsync(input.WorkFlowId, input.BusinessDataId);
        return ObjectMapper.Map<WorkFlowInstance, WorkFlowInstanceDto>(workFlowInstance);
    }

    /// <summary>
    /// 转派任务
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task TransferTaskAsync(AddAssignTaskDto input)
    {
        //  完成任务
        await _workFlowManager.FinishAssignTask(input.AssignTaskId, TaskFinishType.Normal, null, input.Remark);
        //  新增任务
        await _workFlowEngineManager.AddTaskAsync(input.AssignTaskId, input.SysOperator,
            AssignTaskType.OwnerTask, input.Remark);
    }

    /// <summary>
    /// 完成分派任务
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task FinishAssignTaskAsync(FinishAssignTaskDto input)
    {
        // Routing is left to the engine, which gets the decision opinion and the optional
        // NextNodeId chosen by the user, for example one returned by GetNextNodeListAsync.
        await _workFlowEngineManager.FinishAssignTaskAsync(input.AssignTaskId, input.Remark, input.DecisionOpinion,
            input.NextNodeId);
    }

    /// <summary>
    /// 新增分派任务
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task AddAssignTaskAsync(AddAssignTaskDto input)
    {
        // Same engine call as NoticeTaskAsync; only the OwnerTask type differs, and that is what
        // later makes the node count as current in tracking.
        await _workFlowEngineManager.AddTaskAsync(input.AssignTaskId, input.SysOperator, AssignTaskType.OwnerTask,
            input.Remark);
    }

    /// <summary>
    /// 通知任务
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task NoticeTaskAsync(AddAssignTaskDto input)
    {
        // Notice tasks are created through the same path but are ignored when
        // GetWorkflowTrackingAsync decides IsCurrentNode.
        await _workFlowEngineManager.AddTaskAsync(input.AssignTaskId, input.SysOperator, AssignTaskType.NoticeTask,
            input.Remark);
    }

    /// <summary>
    /// 驳回（跳转节点）
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task GoToNodeAsync(GoToNodeDto input)
    {
        // The jump starts from the node of the given assign task and goes to GoToNodeId, which is
        // how a rejection is carried out.
        await _workFlowEngineManager.GoToNodeAsync(input.AssignTaskId, input.GoToNodeId, input.Remark);
    }

    /// <summary>
    /// 获取工作流实例列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<PagedResultDto<WorkFlowInstanceDto>> GetInstanceListAsync(GetListInstanceDto input)
    {
        var queryable = await _workFlowInstanceRepository.GetQueryableAsync();

        // Title is an exact match here, unlike the Contains match used by GetAssignTaskListAsync.
        // Only instances whose Investigator is the current user are kept.
        queryable = queryable.WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Equals(input.Title))
            .WhereIf(input.WorkFlowInstanceStatus.HasValue,
                a => a.WorkFlowInstanceStatus == input.WorkFlowInstanceStatus)
            .WhereIf(_currentUser.IsAuthenticated, a => a.Investigator == _currentUser.Id);

        // The count is taken before paging so the total reflects every match. When it is zero the
        // page query and mapping are skipped and an empty list is returned.
        var totalCount = await AsyncExecuter.CountAsync(queryable);
        var queryResult = new List<WorkFlowInstanceDto>();
        if (totalCount > 0)
        {
            // Newest instances come first; paging is applied after ordering so pages are stable.
            queryable = queryable.OrderByDescending(a => a.StartTime)
                .PageBy(input.SkipCount, input.MaxResultCount);

            var instances = await AsyncExecuter.ToListAsync(queryable);

            queryResult = ObjectMapper
                .Map<List<WorkFlowInstance>, List<WorkFlowInstanceDto>>(instances);
        }

        return new PagedResultDto<WorkFlowInstanceDto>(totalCount, queryResult);
    }

    /// <summary>
    /// 获取任务列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<PagedResultDto<WorkFlowAssignTaskDto>> GetAssignTaskListAsync(GetListAssignTaskDto input)
    {
        var workFlowAssignTasks = await _workFlowAssignTaskRepository.GetQueryableAsync();
        var workFlowInstances = await _workFlowInstanceRepository.GetQueryableAsync();
        var workFlowNodes = await _workFlowNodeRepository.GetQueryableAsync();
        var workFlowNodeTasks = await _workFlowNodeTaskRepository.GetQueryableAsync();

        // Sorting is a Dynamic LINQ string, defaulting to ascending TaskStartTime. The user filter
        // keeps tasks where the user is either executor or owner.
        workFlowAssignTasks = workFlowAssignTasks
            .WhereIf(input.AssignTaskType.HasValue, a => a.AssignTaskType == input.AssignTaskType)
            .WhereIf(input.IsFinished.HasValue, a => a.IsFinished == input.IsFinished)
            .WhereIf(_currentUser.IsAuthenticated,
                a => a.ExecutorId == _currentUser.Id || a.OwnerId == _currentUser.Id)
            .OrderBy(input.Sorting ?? "TaskStartTime");

        // Node and instance filters act through the inner joins below: an assign task whose node
        // or instance fails its filter produces no row.
        workFlowNodes = workFlowNodes.WhereIf(!input.WorkFlowNodeTitle.IsNullOrEmpty(),
            a => a.Title.Contains(input.WorkFlowNodeTitle));

        workFlowInstances = workFlowInstances
            .WhereIf(!input.WorkFlowName.IsNullOrEmpty(), a => a.WorkFlowName.Contains(input.WorkFlowName))
            .WhereIf(!input.WorkFlowTitle.IsNullOrEmpty(), a => a.Title.Contains(input.WorkFlowTitle));

        // The joins run assign task to node task by WorkFlowNodeTaskId, then to node and to
        // instance using the node task's keys. An assign task with a missing partner is left out
        // of both the count and the page.
        var assignTaskResult = workFlowAssignTasks
            .Join(workFlowNodeTasks,
                a => a.WorkFlowNodeTaskId,
                b => b.Id,
                (a, b) => new { AssignTask = a, NodeTask = b })
            .Join(workFlowNodes,
                a => a.NodeTask.WorkFlowNodeId,
                b => b.Id,
                (a, b) => new { a.AssignTask, a.NodeTask, Node = b })
            .Join(workFlowInstances,
                a => a.NodeTask.WorkFlowInstanceId,
                b => b.Id,
                (a, b) => new {
                    WorkFlowAssignTask = a.AssignTask,
                    WorkFlowNodeTask = a.NodeTask,
                    WorkFlowNode = a.Node,
                    WorkFlowInstance = b
                });

        // Count runs synchronously against the joined query, unlike the AsyncExecuter call in
        // GetInstanceListAsync.
        var totalCount = assignTaskResult.Count();

        var workFlowAssignTaskDtos = new List<WorkFlowAssignTaskDto>();
        if (totalCount > 0)
        {
            // With no Sorting given, rows are reordered newest first by TaskStartTime, replacing
            // the ascending default applied before the joins. A supplied Sorting keeps the order
            // set on the assign task query.
            assignTaskResult = (input.Sorting.IsNullOrEmpty() ? assignTaskResult.OrderByDescending(a => a.WorkFlowAssignTask.TaskStartTime) : assignTaskResult)
                .PageBy(input.SkipCount, input.MaxResultCount);


            // The page is materialized once so the DTO mapping and the loop below read the same
            // rows without further queries.
            var assignTaskRows = assignTaskResult.ToList();
            workFlowAssignTaskDtos =
                ObjectMapper.Map<List<WorkFlowAssignTask>, List<WorkFlowAssignTaskDto>>(
                    assignTaskRows.Select(a => a.WorkFlowAssignTask).ToList());

            foreach (var workFlowAssignTask in workFlowAssignTaskDtos)
            {
                // First always finds a row, because the DTOs were mapped from exactly these rows
                // and each assign task Id appears in only one joined row.
                var assignTaskRow = assignTaskRows.First(a => a.WorkFlowAssignTask.Id == workFlowAssignTask.Id);
                // These fields come from the joined node and instance and are not carried by the
                // assign task entity, so the mapper cannot fill them.
                workFlowAssignTask.WorkFlowNodeId = assignTaskRow.WorkFlowNode.Id;
                workFlowAssignTask.BusinessDataId = assignTaskRow.WorkFlowInstance.BusinessDataId;
                workFlowAssignTask.BusinessPageId = assignTaskRow.WorkFlowInstance.BusinessPageId;

                workFlowAssignTask.BusinessViewId = assignTaskRow.WorkFlowInstance.BusinessViewId;
                workFlowAssignTask.StartUserId = assignTaskRow.WorkFlowInstance.Initiator;
                workFlowAssignTask.StartUserName = assignTaskRow.WorkFlowInstance.InitiatorName;
                workFlowAssignTask.WorkFlowName = assignTaskRow.WorkFlowInstance.WorkFlowName;
                workFlowAssignTask.WorkFlowTitle = assignTaskRow.WorkFlowInstance.Title;
                workFlowAssignTask.WorkFlowNodeTitle = assignTaskRow.WorkFlowNode.Title;

            }
        }


        return new PagedResultDto<WorkFlowAssignTaskDto>(totalCount, workFlowAssignTaskDtos);
    }

    /// <summary>
    /// 获取后续节点
    /// </summary>
    /// <param name="assignTaskId"></param>
    /// <returns></returns>
    public async Task<ListResultDto<OutNodeTaskDto>> GetNextNodeListAsync(Guid assignTaskId)
    {
        // Next nodes are resolved from the node of the task, not from the task itself; an unknown
        // assignTaskId throws from GetAsync.
        var assignTask = await _workFlowAssignTaskRepository.GetAsync(assignTaskId);
        List<WorkFlowNode> nextNodes = await _workFlowManager.GetNextNode(assignTask.WorkFlowNodeId);
        return new ListResultDto<OutNodeTaskDto>(ObjectMapper.Map<List<WorkFlowNode>, List<OutNodeTaskDto>>(nextNodes));
    }

    /// <summary>
    /// 关闭实例
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task CloseInstanceAsync(WorlFlowManageMsg input)
    {
        await _workFlowEngineManager.CloseInstanceAsync(input.Id, input.Remark);
    }

    /// <summary>
    /// 解冻实例
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task UnfreezeInstanceAsync(WorlFlowManageMsg input)
    {
        await _workFlowEngineManager.UnfreezeInstanceAsync(input.Id, input.Remark);
    }

    /// <summary>
    /// 冻结实例
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task FreezeInstanceAsync(WorlFlowManageMsg input)
    {
        await _workFlowEngineManager.FreezeInstanceAsync(input.Id, input.Remark);
    }

        /// <summary>
    /// 获取工作流跟踪信息
    /// </summary>
    /// <param name="instanceId"></param>
    /// <returns></returns>
    public async Task<WorkflowTrackingDto> GetWorkflowTrackingAsync(Guid instanceId)
    {
        // All node tasks, routes and assign tasks of the instance are loaded once, then matched in
        // memory to each node and link.
        var instance = await _workFlowInstanceRepository.GetAsync(instanceId);
        var nodeTasks = await _workFlowNodeTaskRepository.GetListAsync(a => a.WorkFlowInstanceId == instance.Id);
        var routes = await _workFlowRouteRepository.GetListAsync(a => a.WorkFlowInstanceId == instance.Id);
        var assignTasks = await _workFlowAssignTaskRepository.GetListAsync(a => a.WorkFlowInstanceId == instance.Id);
        // 获取设计数据
        var workflow = await _workFlowDefinitionRepository.GetAsync(instance.WorkFlowDefinitionId);
        // Nodes come from the definition design, so nodes the instance never reached still appear,
        // with empty task lists.
        var workflowTracking = ObjectMapper.Map<WorkFlowInstance, WorkflowTrackingDto>(instance);
        workflowTracking.WorkFlowNodes =
            ObjectMapper.Map<List<WorkFlowNode>, List<WorkFlowNodeTrackingDto>>(workflow.WorkFlowNodes.ToList());
        foreach (var node in workflowTracking.WorkFlowNodes)
        {
            var tasksOfNode = nodeTasks.Where(a => a.WorkFlowNodeId == node.Id).ToList();
            if (tasksOfNode.Count > 0)
            {
                node.WorkFlowNodeTasks.AddRange(ObjectMapper
                    .Map<List<WorkFlowNodeTask>, List<WorkFlowNodeTaskTrackingDto>>(tasksOfNode));
                // IsFinish is true only when every node task of the node has status End. Nodes
                // without tasks keep their default value.
                node.IsFinish = node.WorkFlowNodeTasks.All(a =>
                    a.WorkFlowNodeStatus == WorkFlowNodeStatus.End);
                // A node is current when it has an unfinished assign task that is not a notice.
                // For example, a node whose only open task is a notice is not current.
                node.IsCurrentNode = assignTasks.Any(a => a.WorkFlowNodeId == node.Id && a.IsFinished == false && a.AssignTaskType != AssignTaskType.NoticeTask);
                foreach (var nodeTracking in node.WorkFlowNodeTasks)
                {
                    // Assign tasks are attached to the node task tracking entry whose Id they
                    // reference.
                    var workFlowAssignTasks = assignTasks.Where(a => a.WorkFlowNodeTaskId == nodeTracking.Id).ToList();
                    if (workFlowAssignTasks.Count > 0)
                    {
                        nodeTracking.WorkFlowAssignTasks.AddRange(
                            ObjectMapper.Map<List<WorkFlowAssignTask>, List<WorkFlowAssignTaskTrackingDto>>(
                                workFlowAssignTasks));
                    }
                }
            }
        }

        // Links also come from the design; they are marked active below only when the instance
        // actually travelled them.
        workflowTracking.WorkFlowLinks =
            ObjectMapper.Map<List<WorkFlowLink>, List<WorkFlowNodeLinkTrackingDto>>(
                workflow.WorkFlowLinks.ToList());

        foreach (var workFlowNodeLinkTrackingDto in workflowTracking.WorkFlowLinks)
        {
            // A link matches a route when both its previous and next node equal the route's
            // current and next node. For example, a route from node A to B activates the A-to-B
            // link but not B-to-A.
            var routesOfLink = routes.Where(a=>a.CurrentWorkFlowNodeId==workFlowNodeLinkTrackingDto.PreviousNodeId
                && a.NextWorkFlowNodeId==workFlowNodeLinkTrackingDto.NextNodeId).ToList();
            if (routesOfLink.Count>0)
            {
                workFlowNodeLinkTrackingDto.IsActivate = true;
                workFlowNodeLinkTrackingDto.WorkFlowRoutes.AddRange(ObjectMapper.Map<List<WorkFlowRoute>, List<WorkFlowRouteTrackingDto>>(routesOfLink));
            }
        }
        return workflowTracking;
    }

    /// <summary>
    /// 获取工作流节点状态
    /// </summary>
    /// <param name="assignTaskId"></param>
    /// <returns></returns>
    public async Task<OutWorkFlowNodeDto> GetNodeStatus(Guid assignTaskId)
    {
        // The node is read from the task's WorkFlowNodeId, so the returned status is the node's,
        // shared by every task on that node.
        var assignTask = await _workFlowAssignTaskRepository.GetAsync(assignTaskId);
        var workflowNode =await _workFlowNodeRepository.GetAsync(assignTask.WorkFlowNodeId);
        return ObjectMapper.Map<WorkFlowNode, OutWorkFlowNodeDto>(workflowNode);
    }
}
