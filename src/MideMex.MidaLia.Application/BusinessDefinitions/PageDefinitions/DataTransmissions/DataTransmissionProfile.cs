/*
 * Defines AutoMapper conversions for data transmissions: the create/update input becomes an
 * entity, entities and their nested data maps and view maps become output DTOs, and transmission,
 * view-map and view consistency-check DTOs map both ways.
 */
using AutoMapper;
using MideMex.MidaLia.BusinessDefinitions;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions;
public class DataTransmissionProfile : Profile
{
    public DataTransmissionProfile()
    {
        CreateMap<CreateOrUpdateDataTransmissionDto, DataTransmission>();
        CreateMap<DataTransmission, OutDataTransmissionDto>();
        CreateMap<DataMap, OutDataMapDto>();
        CreateMap<ViewMap, OutViewMapDto>();
        CreateMap<DataTransmissionDto, DataTransmission>().ReverseMap();
        CreateMap<ViewMapDto, ViewMap>().ReverseMap();
        CreateMap<ViewConsistencyCheckDto, ViewConsistencyCheck>().ReverseMap();
        CreateMap<ViewMap, ViewMapDto>().ReverseMap();
        CreateMap<ViewConsistencyCheck, ViewConsistencyCheckDto>();
        CreateMap<DataMap, DataMapDto>();
    }
}
