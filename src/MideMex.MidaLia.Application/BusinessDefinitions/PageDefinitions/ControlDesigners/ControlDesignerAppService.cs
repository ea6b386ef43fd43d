/*
 * Serves create, read, update, delete and paging of ControlDesigner entities through ABP's
 * CrudAppService, adding a title filter for lists. Create and update are overridden because the
 * mapping profile skips ControlParameters, so the service copies that child collection by hand.
 * Create gives every child a new id. Update matches children by Id, adds unmatched ones, updates
 * matched ones and deletes the rest. Both save at once and return the output DTO.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners
{
    public class ControlDesignerAppService : CrudAppService<
        ControlDesigner,
        OutControlDesignerDto,
        ControlDesignerDto,
        Guid,
        GetListControlDesignerDto,
        CreateOrUpdateControlDesignerDto,
        CreateOrUpdateControlDesignerDto>,
        IControlDesignerAppService
    {
        public ControlDesignerAppService(IRepository<ControlDesigner, Guid> repository)
               : base(repository)
        {

        }
        protected override async Task<IQueryable<ControlDesigner>> CreateFilteredQueryAsync(GetListControlDesignerDto input)
        {
            // The title filter is applied only when Title has text; a null or empty Title returns
            // the base query unchanged.
            return (await base.CreateFilteredQueryAsync(input))
                  .WhereIf(!string.IsNullOrEmpty(input.Title), a => a.Title.Contains(input.Title));
        }

        public override async Task<OutControlDesignerDto> CreateAsync(CreateOrUpdateControlDesignerDto input)
        {
            await CheckCreatePolicyAsync();
            var entity = await MapToEntityAsync(input);

            // The input-to-entity map ignores ControlParameters, so the list is created here if
            // the entity has none before children are added.
            if (entity.ControlParameters == null)
            {
                entity.ControlParameters = new List<ControlParameter>();
            }

            foreach (var inputControlParameter in input.ControlParameters.Select(a => ObjectMapper.Map<ControlParameterDto, ControlParameter>(a)))
            {
                // Each child gets a fresh id from GuidGenerator, so any Id sent in the input is
                // replaced.
                inputControlParameter.SetGuidForId(GuidGenerator.Create());
                entity.ControlParameters.Add(inputControlParameter);
            }

            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public override async Task<OutControlDesignerDto> UpdateAsync(Guid id, CreateOrUpdateControlDesignerDto input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await GetEntityByIdAsync(id);
            ObjectMapper.Map(input, entity);

            if (entity.ControlParameters == null)
            {
                entity.ControlParameters = new List<ControlParameter>();
            }

            foreach (var inputControlParameter in input.ControlParameters)
            {
                var editControlParameter = entity.ControlParameters.FirstOrDefault(a => a.Id == inputControlParameter.Id);
                if (editControlParameter == null)
                {
                    editControlParameter = ObjectMapper.Map<ControlParameterDto, ControlParameter>(inputControlParameter);
                    // A child not found on the entity keeps the Id sent in the input rather than
                    // getting a generated one.
                    editControlParameter.SetGuidForId(editControlParameter.Id);
                    entity.ControlParameters.Add(editControlParameter);
                }
                else
                {
                    ObjectMapper.Map(inputControlParameter, editControlParameter);
                }
            }
            // Runs after the loop, so children just added (whose ids are in the input) stay.
            // Example: stored A and B, input B and C: B is updated, C added, A removed.
            entity.ControlParameters.RemoveAll(a => input.ControlParameters.All(b => b.Id != a.Id));
            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }
    }
}
