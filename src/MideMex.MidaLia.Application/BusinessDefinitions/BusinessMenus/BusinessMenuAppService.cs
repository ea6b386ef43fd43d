/*
 * Serves create, read, update and delete for business menus that form a tree through ParentMenuId,
 * each menu holding a list of MenuParameter children. Create and update rebuild that parameter
 * list from the input DTO. Listing returns the root menus of one app module, then fills
 * SubBusinessMenus by querying each node's children recursively. Delete walks the subtree
 * depth-first, removing children before parents and publishing a deleted event for each menu.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using System;


namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus
{
    public class BusinessMenuAppService :
        CrudAppService<BusinessMenu, OutBusinessMenuDto, BusinessMenuDto, Guid,
            GetListBusinessMenuDto, CreateOrUpdateBusinessMenuDto, CreateOrUpdateBusinessMenuDto>,
        IBusinessMenuAppService
    {
        /// <summary>
        /// Used only during deletion, to publish a deleted event for each menu before the
        /// repository removes it.
        /// </summary>
        private readonly Volo.Abp.Domain.Entities.Events.IEntityChangeEventHelper _entityChangeEventHelper;
        public BusinessMenuAppService(IRepository<BusinessMenu, Guid> repository, Volo.Abp.Domain.Entities.Events.IEntityChangeEventHelper entityChangeEventHelper)
            : base(repository)
        {
            _entityChangeEventHelper = entityChangeEventHelper;
        }

        /// <summary>
        /// 创建（自动处理子菜单）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<OutBusinessMenuDto> CreateAsync(CreateOrUpdateBusinessMenuDto input)
        {
            await CheckCreatePolicyAsync();
            BusinessMenu entity = await MapToEntityAsync(input);
            if (entity.MenuParameters == null)
            {
                entity.MenuParameters = new List<MenuParameter>();
            }
            // Each mapped parameter gets a freshly generated Guid, so Ids sent by the client are
            // ignored on create; the list is made non-null above so Add cannot fail on a missing
            // collection.
            foreach (var menuParameter in input.MenuParameters.Select(a => ObjectMapper.Map<MenuParameterDto, MenuParameter>(a)))
            {
                menuParameter.SetGuidForId(GuidGenerator.Create());
                entity.MenuParameters.Add(menuParameter);
            }

            // The tenant is set before insert, and autoSave flushes the insert so the returned DTO
            // reflects the stored row.
            TryToSetTenantId(entity);
            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        /// <summary>
        /// 更新（同样处理子项）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<OutBusinessMenuDto> UpdateAsync(Guid id, CreateOrUpdateBusinessMenuDto input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await GetEntityByIdAsync(id);
            ObjectMapper.Map<CreateOrUpdateBusinessMenuDto, BusinessMenu>(input, entity);
            if (entity.MenuParameters == null)
            {
                entity.MenuParameters = new List<MenuParameter>();
            }
            foreach (var menuParameterDto in input.MenuParameters)
            {
                // Parameters are matched by Id; an input Id not found among the stored parameters
                // is added as new and keeps that Id, so client-chosen Ids persist on update.
                MenuParameter? menuParameter = entity.MenuParameters.FirstOrDefault(a => a.Id == menuParameterDto.Id);
                //映射
                if (menuParameter == null) // insert
                {
                    var newMenuParameter = ObjectMapper.Map<MenuParameterDto, MenuParameter>(menuParameterDto);
                    newMenuParameter.SetGuidForId(menuParameterDto.Id);
                    entity.MenuParameters.Add(newMenuParameter);
                    continue;
                }

                // A matched parameter is overwritten in place from its DTO.
                ObjectMapper.Map(menuParameterDto, menuParameter);
            }
            // The input list is treated as the complete desired set, e.g. stored {A,B} with input
            // {B,C}: B is updated, C is added, A is removed; C survives because its Id appears in
            // the input.
            entity.MenuParameters.RemoveAll(a => input.MenuParameters.All(b => b.Id != a.Id));
            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        /// <summary>
        /// 查询条件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected override async Task<IQueryable<BusinessMenu>> CreateFilteredQueryAsync(GetListBusinessMenuDto input)
        {
            // Only root menus (ParentMenuId null) of the requested module match, so child menus
            // are never filtered by title or type; the title and type filters apply only when
            // supplied.
            return (await base.CreateFilteredQueryAsync(input))
                .Where(a => a.AppModuleId == input.AppModuleId && a.ParentMenuId == null)
                .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))
                .WhereIf(input.BusinessMenuType.HasValue, a => a.BusinessMenuType == input.BusinessMenuType);
        }


        /// <summary>
        /// 获取列表（树结构返回）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async override Task<PagedResultDto<BusinessMenuDto>> GetListAsync(GetListBusinessMenuDto input)
        {
            // The whole filtered query is loaded without paging, and TotalCount counts root menus
            // only, not their descendants.
            var menus = (await CreateFilteredQueryAsync(input)).ToList();
            var dtos = ObjectMapper.Map<List<BusinessMenu>, List<BusinessMenuDto>>(menus);
            foreach (var item in dtos)
            {
                await GetSubBusinessMenuDto(item);
            }
            return new PagedResultDto<BusinessMenuDto>
            {
                TotalCount = dtos.Count,
                Items = dtos
            };
        }

        /// <summary>
        /// Issues one query per node, so a tree of N menus costs N queries; the recursion depth
        /// follows the tree depth.
        /// </summary>
        private async Task GetSubBusinessMenuDto(BusinessMenuDto dto)
        {
            var subBusinessMenus = (await Repository.GetQueryableAsync()).Where(a => a.ParentMenuId == dto.Id).ToList();
            var subBusinessMenuDtos = ObjectMapper.Map<List<BusinessMenu>, List<BusinessMenuDto>>(subBusinessMenus);
            dto.SubBusinessMenus = subBusinessMenuDtos;
            foreach (var item in subBusinessMenuDtos)
            {
                await GetSubBusinessMenuDto(item);
            }
        }

        /// <summary>
        /// 删除（自动删除子项）
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task DeleteAsync(Guid id)
        {
            await CheckDeletePolicyAsync();
            await DeleteMenuAndChildrenAsync(id);
        }

        /// <summary>
        /// Post-order: all descendants are deleted before the menu itself, so no child is left
        /// pointing at a removed parent.
        /// </summary>
        private async Task DeleteMenuAndChildrenAsync(Guid menuId)
        {
            var childMenus = (await Repository.GetQueryableAsync()).Where(m => m.ParentMenuId == menuId).ToList();
            foreach (var childMenu in childMenus)
            {
                await DeleteMenuAndChildrenAsync(childMenu.Id);
            }
            var entity = await GetEntityByIdAsync(menuId);
            _entityChangeEventHelper.PublishEntityDeletedEvent(entity);
            await Repository.DeleteAsync(menuId);
        }
    }
}
