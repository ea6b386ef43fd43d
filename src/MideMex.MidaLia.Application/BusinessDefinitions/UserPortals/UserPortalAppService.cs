/*
 * Serves user portal records through the generic CRUD base service and maps them to and from DTOs
 * with an AutoMapper profile. List queries accept one optional search text.
 */
using System;
using System.Linq.Dynamic.Core;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessDefinitions.UserPortals
{
    public class UserPortalAppService : CrudAppService<UserPortal, UserPortalDto, Guid, GetListUserPortalDto, CreateOrUpdateUserPortalDto>, IUserPortalAppService
    {
        public UserPortalAppService(IRepository<UserPortal, Guid> repository) : base(repository)
        {

        }


        protected override async Task<IQueryable<UserPortal>> CreateFilteredQueryAsync(GetListUserPortalDto input)
        {
            return (await base.CreateFilteredQueryAsync(input))
                 .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title) || a.Describe.Contains(input.Title))
                ;
        }


    }

    public class UserPortalProfile : AutoMapper.Profile
    {
        public UserPortalProfile()
        {
            CreateMap<UserPortal, UserPortalDto>().ReverseMap();
            // Create and update input maps only onto the entity, never back to the DTO.
            CreateMap<CreateOrUpdateUserPortalDto, UserPortal>();
        }

    }
}
