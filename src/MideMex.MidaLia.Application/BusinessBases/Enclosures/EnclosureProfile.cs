/*
 * Sets up the AutoMapper mappings between Enclosure and its DTOs.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;
using MideMex.MidaLia.BusinessBase.Enclosures;

namespace MideMex.MidaLia.BusinessBases.Enclosures;

public class EnclosureProfile : Profile
{
    public EnclosureProfile()
    {
        // The Id, concurrency stamp and audit fields are left to the entity, so client input
        // cannot set them.
        CreateMap<CreateOrUpdateEnclosureDto, Enclosure>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(a=>a.Id)
            .Ignore(a=>a.ConcurrencyStamp);
        
        CreateMap<Enclosure, OutEnclosureDto>();

        CreateMap<Enclosure, EnclosureDto>()
            .IgnoreAllPropertiesWithAnInaccessibleSetter()
            .ReverseMap();
    }
}
