/*
 * Maps business flow create/update input onto the entity, and the entity to its DTO in both
 * directions.
 */
using MideMex.MidaLia.BusinessDefinitions.BusinessFlows;
using AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessFlows
{
    public class BusinessFlowProfile : Profile
    {
        public BusinessFlowProfile()
        {

            CreateMap<CreateOrUpdateBusinessFlowDto, BusinessFlow>();
            CreateMap<BusinessFlow, BusinessFlowDto>().ReverseMap();
        }
    }
}
