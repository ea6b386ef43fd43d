/*
 * Registers AutoMapper conversions between consistency-check and data-map entities and their DTOs,
 * plus the view-structure and view-field event objects, with every pair mappable in both
 * directions through ReverseMap.
 */
using AutoMapper;
using MideMex.MidaLia.BusinessDefinitions;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions;
public class DataConsistencyCheckProfile : Profile
{
    public DataConsistencyCheckProfile()
    {
        CreateMap<DataConsistencyCheck, DataConsistencyCheckDto>();
        CreateMap<DataConsistencyCheckDto, DataConsistencyCheck>().ReverseMap();
        CreateMap<DataMap, DataMapDto>();
        CreateMap<DataMapDto, DataMap>().ReverseMap();
        CreateMap<ViewStructEto, ViewStructDto>().ReverseMap();
        CreateMap<ViewFieldEto, ViewFieldDto>().ReverseMap();
    }
}
