/*
 * Serves CRUD for data source definitions through ABP's generic application service.
 * CreateFilteredQueryAsync builds the filtered query, and GetListAsync orders it by SortNo, counts
 * it, takes one page and maps that page to list DTOs.
 */
using Volo.Abp.Application.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Dtos;
using System.Linq.Dynamic.Core;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataBase;
public class DataSourceDefinitionAppService : CrudAppService<DataSourceDefinition, OutDataSourceDefinitionDto, DataSourceDefinitionDto, Guid, GetListDataSourceDefinitionDto, CreateOrUpdateDataSourceDefinitionDto, CreateOrUpdateDataSourceDefinitionDto>, IDataSourceDefinitionAppService
{

    public DataSourceDefinitionAppService(IRepository<DataSourceDefinition, Guid>  repository
        ) : base(repository)
    {

    }

    /// <summary>
    /// Always limits results to the requested module. Each other filter is added only when its
    /// input field has a value: text fields match by substring, and Port and DataBaseType match by
    /// equality.
    /// </summary>
    protected override async Task<IQueryable<DataSourceDefinition>> CreateFilteredQueryAsync(GetListDataSourceDefinitionDto input)
    {
        return (await base.CreateFilteredQueryAsync(input))
            .Where(a => a.AppModuleId == input.AppModuleId)
            .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))//需要get的属性都加=>字符串的判断   这样可以构造按照条件查询  过滤掉些不需要的条件
            .WhereIf(!input.DataBaseName.IsNullOrEmpty(), a => a.DataBaseName.Contains(input.DataBaseName))
            .WhereIf(input.Port.HasValue, a => a.Port.Equals(input.Port))
          .WhereIf(!input.ServerAddress.IsNullOrEmpty(), a => a.ServerAddress.Contains(input.ServerAddress))
            .WhereIf(!input.UserName.IsNullOrEmpty(), a => a.UserName.Contains(input.UserName))
            .WhereIf(input.DataBaseType.HasValue, a => a.DataBaseType == input.DataBaseType);
    }
    public override async Task<PagedResultDto<DataSourceDefinitionDto>> GetListAsync(GetListDataSourceDefinitionDto input)
    {

        var query = (await CreateFilteredQueryAsync(input))
            .OrderBy(a => a.SortNo);


        // TotalCount is taken from the whole filtered query before paging. With SkipCount 20 and
        // MaxResultCount 10, Items holds rows 21 to 30 while TotalCount still counts every match.
        return new PagedResultDto<DataSourceDefinitionDto>
        {
            TotalCount = query.Count(),
            Items = ObjectMapper.Map<List<DataSourceDefinition>, List<DataSourceDefinitionDto>>(query.PageBy(input).ToList()),
        };
    }


}
