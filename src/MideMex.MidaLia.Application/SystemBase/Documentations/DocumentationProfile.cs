/*
 * Defines AutoMapper maps between the documentation entity and its DTO in both directions, and
 * from the create/update DTO into the entity.
 */
using AutoMapper;

namespace MideMex.MidaLia.SystemBase.Documentations;

public class DocumentationProfile : Profile
{
    public DocumentationProfile()
    {
        CreateMap<Documentation, DocumentationDto>().ReverseMap();
        CreateMap<CreateOrUpateDocumentationDto, Documentation>();
    }
}
