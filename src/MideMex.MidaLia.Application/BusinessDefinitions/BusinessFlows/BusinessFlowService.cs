/*
 * Standard CRUD for business flows over a Guid-keyed repository, with list queries restricted to
 * the requested app module and optionally searched by text.
 */
using Volo.Abp.Application.Services;
using System;
using Volo.Abp.Domain.Repositories;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Volo.Abp.Application.Dtos;
using System.Linq;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessFlows
{
    public class BusinessFlowAppService : CrudAppService<BusinessFlow, BusinessFlowDto, Guid, GetListBusinessFlowDto, CreateOrUpdateBusinessFlowDto>, IBusinessFlowAppService
    {

        public BusinessFlowAppService(IRepository<BusinessFlow, Guid> repository) : base(repository)
        {
        }

        protected override async Task<IQueryable<BusinessFlow>> CreateFilteredQueryAsync(GetListBusinessFlowDto input)
        {
            return (await base.CreateFilteredQueryAsync(input))
                .Where(a => a.AppModuleId == input.AppModuleId)
                .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title) || a.Describe.Contains(input.Title))
                ;
        }

    }
}
