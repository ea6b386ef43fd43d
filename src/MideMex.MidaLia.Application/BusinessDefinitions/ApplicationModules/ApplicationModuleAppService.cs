/*
 * Connects the application-module entity and its repository to the generic AutoCrudAppService
 * base, and registers AutoMapper maps between the entity and its DTOs in both directions.
 */
using System;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.AutoMapper;
using Volo.Abp.ObjectMapping;

namespace MideMex.MidaLia.BusinessDefinitions.ApplicationModules
{
    /// <summary>
    /// 应用模块
    /// </summary>
    public class ApplicationModuleAppService : AutoCrudAppService<ApplicationModule, ApplicationModuleDto, ApplicationModuleDto, GetListApplicationModuleDto, CreateOrUpdateApplicationModuleDto, CreateOrUpdateApplicationModuleDto>, IApplicationModuleAppService
    {
        /// <summary>
        /// ApplicationModuleDto is both the single and the list output type.
        /// CreateOrUpdateApplicationModuleDto is both the create and the update input. That is why
        /// only two DTO types appear in the maps below.
        /// </summary>
        public ApplicationModuleAppService(IRepository<ApplicationModule, Guid> repository) : base(repository)
        {
        }
    }

    public class ApplicationModuleProfile : AutoMapper.Profile 
    {
        public ApplicationModuleProfile() {
            // ReverseMap also registers the DTO-to-entity map, so each CreateMap call covers both
            // directions.
            CreateMap<ApplicationModule,ApplicationModuleDto>()
                .ReverseMap();
            CreateMap<ApplicationModule,CreateOrUpdateApplicationModuleDto>()
                .ReverseMap();
        }
    }
}
