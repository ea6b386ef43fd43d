/*
 * Serves CRUD operations for business engines through a shared base service, narrowing list
 * queries to one app module and optionally to title or name substrings.
 */
using Volo.Abp.Application.Services;
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Dtos;
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using Microsoft.Extensions.Options;
using System.Linq;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessEngines
{
    public class BusinessEngineAppService : MideMex.MidaLia.AutoCrudAppService<BusinessEngine, OutBusinessEngineDto, BusinessEngineDto, GetListStoredProcedureDto, CreateOrUpdateBusinessEngineDto, CreateOrUpdateBusinessEngineDto>, IBusinessEngineAppService
    {

        public BusinessEngineAppService(IRepository<BusinessEngine, Guid> repository) : base(repository)
        {
        }

        protected override async Task<IQueryable<BusinessEngine>> CreateFilteredQueryAsync(GetListStoredProcedureDto input)
        {
            // The module filter is always applied, so results contain only engines whose
            // AppModuleId equals the input's, even when that is unset; Title and Name apply only
            // when non-empty and combine with AND.
            return (await base.CreateFilteredQueryAsync(input))
                .Where(a => a.AppModuleId == input.AppModuleId)
                .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))
                .WhereIf(!input.Name.IsNullOrEmpty(), a => a.Name.Contains(input.Name))
                ;
        }

    }
}
