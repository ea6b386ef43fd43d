/*
 * Serves CRUD for dashboards through the ABP auto-CRUD base and adds two things of its own. List
 * queries can be narrowed by a title substring. A preview query looks up a data table definition
 * by id, then reads rows from the dashboard data repository by that table's code, with the
 * caller's fields, sorting and paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;

namespace MideMex.MidaLia.BusinessDefinitions.DataDashboards;
public class DataDashboardAppService :AutoCrudAppService<DataDashboard,OutDataDashboardDto,DataDashboardDto, GetListDataDashboardDto, CreateOrUpdateDataDashboardDto, CreateOrUpdateDataDashboardDto>, IDataDashboardAppService
{
    private readonly IDashboardDataRepository _dashboardDataRepository;
    private readonly IRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    public DataDashboardAppService(IRepository<DataDashboard, Guid> repository,IDashboardDataRepository dashboardDataRepository, IRepository<DataTableDefinition, Guid> dataTableDefinitionRepository) : base(repository)
    {
        _dashboardDataRepository = dashboardDataRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
    }
  

    /// <summary>
    /// Keeps the base filtering and adds a Title substring match only when Title is non-empty; for
    /// example, "Sales" matches "Q1 Sales Report", while an empty or null Title leaves the query
    /// unchanged.
    /// </summary>
    protected override async Task<IQueryable<DataDashboard>> CreateFilteredQueryAsync(GetListDataDashboardDto input)
    {
        var queryable = await base.CreateFilteredQueryAsync(input);
        return queryable
                  .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title));
    }

    public async Task<List<DynamicData>> QueryPreviewData(GetPreviewDataDto input)
    {
        // GetAsync throws when no table definition has this id, so an unknown TableId fails here
        // before any data is read.
        var tableDefinition = await _dataTableDefinitionRepository.GetAsync(input.TableId);

        // The repository gets the table's Code, not its Id; fields, sorting and paging pass
        // through unchanged.
        return _dashboardDataRepository.GetList(tableDefinition.Code, input.Fields, input.Sorting, input.SkipCount, input.MaxResultCount);
    }
}
