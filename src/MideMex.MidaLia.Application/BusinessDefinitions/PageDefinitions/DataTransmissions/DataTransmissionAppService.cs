/*
 * Builds on the shared CRUD base service for data transmissions, and its only addition narrows
 * list queries by optional title and page-definition filters.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using System.Linq.Dynamic.Core;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.BusinessDefinitions;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions;
public class DataTransmissionAppService : MideMex.MidaLia.AutoCrudAppService<DataTransmission, OutDataTransmissionDto, DataTransmissionDto, GetListDataTransmissionDto, CreateOrUpdateDataTransmissionDto, CreateOrUpdateDataTransmissionDto>, IDataTransmissionAppService
{
    public DataTransmissionAppService(IRepository<DataTransmission, Guid> repository) : base(repository)
    {
    }

    /// <summary>
    /// Each WhereIf adds its condition only when that input is set, and the filters that are set
    /// combine with AND; for example, Title "abc" without a PageDefinitionId keeps titles
    /// containing "abc" under any page definition.
    /// </summary>
    protected override async Task<IQueryable<DataTransmission>> CreateFilteredQueryAsync(GetListDataTransmissionDto input)
    {
        return (await base.CreateFilteredQueryAsync(input))
              .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))
              .WhereIf(input.PageDefinitionId.HasValue, a => a.PageDefinitionId == input.PageDefinitionId);
    }
}
