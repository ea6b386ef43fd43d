/*
 * Serves create, read, update and delete for external system records in a Guid-keyed repository.
 * List requests can narrow results by auth type, or by substrings of the base URL, name or
 * description. The filters are stacked on the base query, so a record must satisfy every filter
 * given.
 */
using System.Linq.Dynamic.Core;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

public class ExternalSystemAppService : AutoCrudAppService<ExternalSystem, ExternalSystemDto, ExternalSystemDto, PagedExternalSystemDto, CreateOrUpdateExternalSystemDto, CreateOrUpdateExternalSystemDto>,
    IExternalSystemAppService
{
    public ExternalSystemAppService(IRepository<ExternalSystem, Guid> repository)
        : base(repository)
    {
    }

    /// <summary>
    /// 列表（条件过滤）
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    protected override async Task<IQueryable<ExternalSystem>> CreateFilteredQueryAsync(PagedExternalSystemDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        // A null or empty text field adds no filter. For example, a request with only Name set to
        // "crm" returns every system whose name contains "crm", whatever its other fields hold.
        return query
            .WhereIf(input.AuthType.HasValue, a => a.AuthType == input.AuthType)
            .WhereIf(!input.BaseUrl.IsNullOrEmpty(), a => a.BaseUrl.Contains(input.BaseUrl))
            .WhereIf(!input.Name.IsNullOrEmpty(), a => a.Name.Contains(input.Name))
            .WhereIf(!input.Description.IsNullOrEmpty(), a => a.Description.Contains(input.Description));
    }

    /// <summary>
    /// Passes the input straight to the base create, so creation works exactly as the base defines
    /// it.
    /// </summary>
    public override async Task<ExternalSystemDto> CreateAsync(CreateOrUpdateExternalSystemDto input) => await base.CreateAsync(input);
}
