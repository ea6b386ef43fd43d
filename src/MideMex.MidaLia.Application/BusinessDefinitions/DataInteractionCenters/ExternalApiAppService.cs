/*
 * Serves create, read, update and delete for external API records in a Guid-keyed repository. List
 * requests start from the base query and add optional filters on top, so a record must meet every
 * filter that was supplied.
 */
using System.Linq.Dynamic.Core;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

public class ExternalApiAppService : AutoCrudAppService<ExternalApi, ExternalApiDto, ExternalApiDto, PagedExternalApiDto, CreateOrUpdateExternalApiDto, CreateOrUpdateExternalApiDto>,
    IExternalApiAppService
{
    public ExternalApiAppService(IRepository<ExternalApi, Guid> repository)
        : base(repository)
    {
    }

    /// <summary>
    /// 列表（条件过滤）
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    protected override async Task<IQueryable<ExternalApi>> CreateFilteredQueryAsync(PagedExternalApiDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        // Each filter applies only when its input is set: the id and method filters need a value,
        // and the text filters need a non-empty string. Text matches by substring, so a Path of
        // "orders" matches "/api/orders/1".
        return query
            .WhereIf(input.ExternalSystemId.HasValue, a => a.ExternalSystemId == input.ExternalSystemId)
            .WhereIf(input.HttpMethod.HasValue, a => a.HttpMethod == input.HttpMethod)
            .WhereIf(!input.Path.IsNullOrEmpty(), a => a.Path.Contains(input.Path))
            .WhereIf(!input.Name.IsNullOrEmpty(), a => a.Name.Contains(input.Name));
    }
}
