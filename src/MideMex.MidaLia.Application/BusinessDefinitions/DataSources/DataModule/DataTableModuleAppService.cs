/*
 * Provides CRUD for data table modules through the ABP repository, and narrows each list to one
 * data source definition and one app module. The list endpoint builds its own query instead of
 * using the base list pipeline. It sorts by SortNo, counts every match, then takes one page and
 * maps it to DataTableModuleDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataModule
{
    /// <summary>
    /// 数据源数据表模块定义服务
    /// </summary>
    public class DataTableModuleAppService(IRepository<DataTableModule, Guid> repository)
        : CrudAppService<DataTableModule, OutDataTableModuleDto, DataTableModuleDto, Guid,
            GetListDataTableModuleDto,
            CreateOrUpdateDataTableModuleDto, CreateOrUpdateDataTableModuleDto>(repository)
    {
        /// <summary>
        /// Both IDs must match exactly, while Title and Prefix add substring filters only when they
        /// are non-empty.
        /// </summary>
        protected override async Task<IQueryable<DataTableModule>> CreateFilteredQueryAsync(
            GetListDataTableModuleDto input)
        {
            return (await base.CreateFilteredQueryAsync(input))
                .Where(a => a.DataSourceDefinitionId.Equals(input.DataSourceDefinitionId))
                .Where(a => a.AppModuleId == input.AppModuleId)
                .WhereIf(!string.IsNullOrEmpty(input.Title), a => a.Title.Contains(input.Title))
                .WhereIf(!string.IsNullOrEmpty(input.Prefix), a => a.Prefix.Contains(input.Prefix))
                ;
        }

        public override async Task<PagedResultDto<DataTableModuleDto>> GetListAsync(GetListDataTableModuleDto input)
        {
            // Applies the same four filters as CreateFilteredQueryAsync, ordered by SortNo.
            var query = (await Repository.GetQueryableAsync())
                .OrderBy(a => a.SortNo)
                .Where(a => a.DataSourceDefinitionId.Equals(input.DataSourceDefinitionId))
                .Where(a => a.AppModuleId == input.AppModuleId)
                .WhereIf(!string.IsNullOrEmpty(input.Title), a => a.Title.Contains(input.Title))
                .WhereIf(!string.IsNullOrEmpty(input.Prefix), a => a.Prefix.Contains(input.Prefix));
            // Counted before PageBy, so with 25 matches and a page size of 10, TotalCount is still
            // 25.
            var totalCount = query.Count();
            return new PagedResultDto<DataTableModuleDto>()
            {
                TotalCount = totalCount,
                Items = ObjectMapper.Map<List<DataTableModule>, List<DataTableModuleDto>>(query.PageBy(input).ToList())
            };
        }
    }
}
