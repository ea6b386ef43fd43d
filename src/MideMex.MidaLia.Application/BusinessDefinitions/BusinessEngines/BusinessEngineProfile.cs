/*
 * AutoMapper profile for business engines: create/update input maps one way onto the entity, while
 * both output DTO maps also work in reverse.
 */
using MideMex.MidaLia.BusinessDefinitions.BusinessEngines;
using AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessEngines
{
    public class BusinessEngineProfile : Profile
    {
        public BusinessEngineProfile()
        {

            CreateMap<CreateOrUpdateBusinessEngineDto, BusinessEngine>();
            CreateMap<BusinessEngine, OutBusinessEngineDto>().ReverseMap();
            CreateMap<BusinessEngine, BusinessEngineDto>().ReverseMap();
        }
    }
}
