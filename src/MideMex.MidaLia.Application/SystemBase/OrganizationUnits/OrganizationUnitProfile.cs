/*
 * AutoMapper maps for organization units: input DTO to entity for create and update, and entity to
 * the single-item and list output DTOs.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;
using Volo.Abp.Identity;

namespace MideMex.MidaLia.SystemBase.OrganizationUnits;

public class OrganizationUnitProfile : Profile
{

    public OrganizationUnitProfile()
    {
        //Create a map from CreateOrUpdateOrganizationUnitDto to OrganizationUnit
        CreateMap<CreateOrUpdateOrganizationUnitDto, OrganizationUnit>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(a => a.Id)
            .Ignore(a => a.ConcurrencyStamp);

        //Create a map from OrganizationUnit to OutOrganizationUnitDto
        CreateMap<OrganizationUnit, OutOrganizationUnitDto>();
        // Destination members without an accessible setter are skipped. ReverseMap also lets an
        // OrganizationUnitDto be mapped back onto an entity.
        CreateMap<OrganizationUnit, OrganizationUnitDto>()
            .IgnoreAllPropertiesWithAnInaccessibleSetter()
            .ReverseMap();
    }


}
