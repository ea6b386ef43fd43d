/*
 * Registers AutoMapper maps for workflow instances. Instances and assigned tasks map in both
 * directions; instances, routes, nodes, node tasks, links and assigned tasks also map one way to
 * tracking and output DTOs.
 */
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances
{
    public class WorkFlowInstanceProfile: Profile
    {
        public WorkFlowInstanceProfile()
        {
            CreateMap<WorkFlowInstance, WorkFlowInstanceDto>().ReverseMap();

            // When a DTO is mapped back to WorkFlowAssignTask, properties with inaccessible
            // setters are skipped.
            CreateMap<WorkFlowAssignTask, WorkFlowAssignTaskDto>().ReverseMap().IgnoreAllPropertiesWithAnInaccessibleSetter();
            CreateMap<WorkFlowRoute, WorkFlowRouteTrackingDto>();
            CreateMap<WorkFlowNode, WorkFlowNodeTrackingDto>();
            CreateMap<WorkFlowNodeTask, WorkFlowNodeTaskTrackingDto>();
            CreateMap<WorkFlowLink, WorkFlowNodeLinkTrackingDto>();
            CreateMap<WorkFlowAssignTask, WorkFlowAssignTaskTrackingDto>();
            CreateMap<WorkFlowInstance, WorkflowTrackingDto>();
            CreateMap<WorkFlowNode, OutWorkFlowNodeDto>();
            CreateMap<WorkFlowNode, OutNodeTaskDto>();
        }
    }
}
