/*
 * Manages workflow definitions through the generic CRUD base service. List queries can be filtered
 * by optional title, description and page. Before any create or update reaches the base service,
 * the node set is validated synchronously and a bad definition throws. The profile wires mappings
 * between the definition, its nodes, links, conditions, buttons and statuses and their DTOs.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.DependencyInjection;
using System.Linq;
using System.Linq.Dynamic.Core;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows
{
    public class WorkFlowDefinitionAppService : AutoCrudAppService<WorkFlowDefinition, OutWorkFlowDefinitionDto, WorkFlowDefinitionDto, GetListWorkFlowDefinitionDto, CreateOrUpdateWorkFlowDefinitionDto, CreateOrUpdateWorkFlowDefinitionDto>, IWorkFlowDefinitionAppService
    {
        public WorkFlowDefinitionAppService(IRepository<WorkFlowDefinition, Guid> repository) : base(repository)
        {

        }


        protected override async Task<IQueryable<WorkFlowDefinition>> CreateFilteredQueryAsync(GetListWorkFlowDefinitionDto input)
        {
            return (await base.CreateFilteredQueryAsync(input))
                 .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))
                 .WhereIf(!input.Describe.IsNullOrEmpty(), a => a.Describe.Contains(input.Describe))
 				.WhereIf(input.PageDefinitionId != null, a => a.PageDefinitionId == input.PageDefinitionId);
        }

        public override Task<OutWorkFlowDefinitionDto> CreateAsync(CreateOrUpdateWorkFlowDefinitionDto input)
        {
            // The check runs before the base call, so an invalid node set throws and nothing is
            // saved.
            CheckSave(input);
            return base.CreateAsync(input);
        }

        public override Task<OutWorkFlowDefinitionDto> UpdateAsync(Guid id, CreateOrUpdateWorkFlowDefinitionDto input)
        {
            CheckSave(input);
            return base.UpdateAsync(id, input);
        }

        /// <summary>
        /// Requires exactly one Start node and exactly one End node. Two Start nodes give a count
        /// of 2 and throw, and so does a node list with no End node.
        /// </summary>
        private void CheckSave(CreateOrUpdateWorkFlowDefinitionDto editDto)
        {

            if (editDto.WorkFlowNodes.Count(a => a.WorkFlowNodeType == WorkFlowNodeType.Start) != 1)
            {
                throw new Exception("流程有且只有一个开始节点");
            }

            if (editDto.WorkFlowNodes.Count(a => a.WorkFlowNodeType == WorkFlowNodeType.End) != 1)
            {
                throw new Exception("流程有且只有一个结束节点");
            }


        }



    }

    public class WorkFlowDefinitionProfile : AutoMapper.Profile
    {
        public WorkFlowDefinitionProfile()
        {
            // Properties without an accessible setter are skipped instead of failing the mapping.
            CreateMap<WorkFlowDefinition, WorkFlowDefinitionDto>().IgnoreAllPropertiesWithAnInaccessibleSetter();
            CreateMap<WorkFlowDefinition, OutWorkFlowDefinitionDto>().ReverseMap();

            CreateMap<WorkFlowNodeButton, WorkFlowNodeButtonDto>().ReverseMap();

            // Audit properties, such as creator and deletion fields, are ignored so that client
            // input cannot overwrite them.
            CreateMap<CreateOrUpdateWorkFlowDefinitionDto, WorkFlowDefinition>().IgnoreFullAuditedObjectProperties();
            CreateMap<WorkFlowConditionDto, WorkFlowCondition>().IgnoreAllPropertiesWithAnInaccessibleSetter().ReverseMap();

            CreateMap<OutWorkFlowConditionDto, WorkFlowCondition>().IgnoreAllPropertiesWithAnInaccessibleSetter().ReverseMap();
            CreateMap<WorkFlowLinkDto, WorkFlowLink>().ReverseMap();
            CreateMap<OutWorkFlowLinkDto, WorkFlowLink>().ReverseMap();

            CreateMap<WorkFlowNode, WorkFlowNodeDto>().ReverseMap();
            CreateMap<WorkFlowStatusDto, WorkFlowStatus>().ReverseMap();
        }
    }
}
