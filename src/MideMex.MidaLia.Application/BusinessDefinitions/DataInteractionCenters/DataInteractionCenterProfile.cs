/*
 * Registers AutoMapper maps: create/update DTOs map only onto the external API and external system
 * entities, while their read DTOs map in both directions.
 */
namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

using AutoMapper;
using Volo.Abp.AutoMapper;


public class DataInteractionCenterProfile : Profile
{
    public DataInteractionCenterProfile()
    {
        CreateMap<CreateOrUpdateExternalApiDto, ExternalApi>();
        CreateMap<ExternalApiDto, ExternalApi>().ReverseMap();


        CreateMap<CreateOrUpdateExternalSystemDto, ExternalSystem>();
        CreateMap<ExternalSystemDto, ExternalSystem>().ReverseMap();

    }

}
