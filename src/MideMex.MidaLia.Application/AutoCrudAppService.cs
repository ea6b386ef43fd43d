/*
 * Generic CRUD service for Guid-keyed entities that requires an authenticated caller for every
 * endpoint. It overrides update so the entity keeps the id from the request after the input is
 * mapped onto it.
 */
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia
{
    [Authorize]
    public class AutoCrudAppService<TEntity, TGetOutputDto, TGetListOutputDto, TGetListInput, TCreateInput, TUpdateInput> : CrudAppService<TEntity, TGetOutputDto, TGetListOutputDto, Guid, TGetListInput, TCreateInput, TUpdateInput>
        where TEntity : Entity<Guid>
        where TGetOutputDto : class
    {
        public AutoCrudAppService(IRepository<TEntity, Guid> repository) : base(repository)
        {
        }

        public override async Task<TGetOutputDto> UpdateAsync(Guid id, TUpdateInput input)
        {
            await CheckUpdatePolicyAsync();

            var entity = await GetEntityByIdAsync(id);
            await MapToEntityAsync(input, entity);

            // This runs after MapToEntityAsync so that whatever the helper sets for the id is not
            // overwritten by values mapped from the input.
            EntityGuidHelper.SetGuidForId(entity, id);

            // autoSave saves changes right away, so the returned DTO reflects the stored entity.
            await Repository.UpdateAsync(entity, autoSave: true);

            return await MapToGetOutputDtoAsync(entity);
        }
    }
}
