/*
 * Serves business dictionaries through the generic AutoCrudAppService base, overriding only how
 * list queries are built. Every list request is confined to one application module. It is further
 * narrowed by a title substring when one is supplied.
 */
using AutoMapper.Internal.Mappers;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessDictionaries
{
    /// <summary>
    /// 业务字典
    /// </summary>
    public class BusinessDictionaryAppService : AutoCrudAppService<BusinessDictionary, OutBusinessDictionaryDto, BusinessDictionaryDto, GetListBusinessDictionaryDto, CreateOrUpdateBusinessDictionaryDto, CreateOrUpdateBusinessDictionaryDto>, IBusinessDictionaryAppService
    {
        public BusinessDictionaryAppService(IRepository<BusinessDictionary, Guid> repository) : base(repository)
        {
        }

        protected override async Task<IQueryable<BusinessDictionary>> CreateFilteredQueryAsync(GetListBusinessDictionaryDto input)
        {
            
            // The module condition applies on every call. The title filter is added only when the
            // input title is neither null nor empty, and then it matches any title containing that
            // text.
            return (await base.CreateFilteredQueryAsync(input)).Where(a => a.AppModuleId == input.AppModuleId)
                            .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))
            ;
        }


    }
}
