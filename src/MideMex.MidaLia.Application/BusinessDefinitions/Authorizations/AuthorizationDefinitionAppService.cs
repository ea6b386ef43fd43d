/*
 * Serves authorization definitions through the generic AutoCrudAppService base. It narrows list
 * queries to one application module and applies optional filters by title, name, system flag and
 * scope. It also adds a lookup of a single definition by scope, type and system flag. The profile
 * supplies the maps the service uses: input DTO to entity, and entity to the two output DTO types.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.Authorizations
{
    /// <summary>
    /// 功能定义
    /// </summary>
    public class AuthorizationDefinitionAppService : AutoCrudAppService<AuthorizationDefinition, OutAuthorizationDefinitionDto, AuthorizationDefinitionDto, GetListAuthorizationDefinitionDto, CreateOrUpdateAuthorizationDefinitionDto, CreateOrUpdateAuthorizationDefinitionDto>, IAuthorizationDefinitionAppService
    {
        public AuthorizationDefinitionAppService(IRepository<AuthorizationDefinition, Guid> repository) : base(repository)
        {
        }

        /// <summary>
        /// Starts from the base query and chains the filters below. Each WhereIf adds its condition
        /// only when the input field is set, so an empty search form is limited by module alone.
        /// </summary>
        protected override async Task<IQueryable<AuthorizationDefinition>> CreateFilteredQueryAsync(GetListAuthorizationDefinitionDto input)
        {
            // Unlike the other filters, the module condition is always applied. Title and name use
            // substring matching, while the system flag and scope are compared only when the
            // nullable input has a value.
            return (await base.CreateFilteredQueryAsync(input)).Where(a => a.AppModuleId == input.AppModuleId)
                            .WhereIf(!input.AuthorizationScopeTitle.IsNullOrEmpty(), a => a.AuthorizationScopeTitle.Contains(input.AuthorizationScopeTitle))
                            .WhereIf(!input.Name.IsNullOrEmpty(), a => a.Name.Contains(input.Name))
                            .WhereIf(input.IsSystemAuthorization.HasValue, a => a.IsSystemAuthorization == input.IsSystemAuthorization)
                            .WhereIf(input.AuthorizationScope.HasValue, a => a.AuthorizationScope == input.AuthorizationScope)
                            ;


        }

        /// <summary>
        /// Looks up the definition by the exact combination of scope id, authorization type and
        /// system flag.
        /// </summary>
        public async Task<OutAuthorizationDefinitionDto> GetAuthDefinitionByScope(Guid scopeId, AuthorizationType scopeType, bool isSysAuth)
        {

            var authDefinition = await Repository.FindAsync(a => a.AuthorizationScope == scopeId && a.AuthorizationType == scopeType && a.IsSystemAuthorization == isSysAuth);

            // When nothing matches, a new DTO with default field values is returned instead of
            // null. Callers must therefore check its fields rather than test for null.
            if (authDefinition == null) return new OutAuthorizationDefinitionDto();

            else


                return ObjectMapper.Map<AuthorizationDefinition, OutAuthorizationDefinitionDto>(authDefinition);

        }
    }

    /// <summary>
    /// 功能定义
    /// </summary>
    public class AuthorizationDefinitionProfile : AutoMapper.Profile
    {
        /// <summary>
        /// IgnoreFullAuditedObjectProperties keeps the create/update input from writing the
        /// entity's audit and soft-delete fields.
        /// </summary>
        public AuthorizationDefinitionProfile()
        {
            //创建或更新
            CreateMap<CreateOrUpdateAuthorizationDefinitionDto, AuthorizationDefinition>()
                   .IgnoreFullAuditedObjectProperties();

            //返回结果映射
            CreateMap<AuthorizationDefinition, OutAuthorizationDefinitionDto>();


            // Properties on the destination that have no accessible setter are skipped instead of
            // failing validation. ReverseMap adds the DTO-to-entity direction.
            CreateMap<AuthorizationDefinition, AuthorizationDefinitionDto>()
                .IgnoreAllPropertiesWithAnInaccessibleSetter()
                .ReverseMap()
                 ;
        }
    }
}
