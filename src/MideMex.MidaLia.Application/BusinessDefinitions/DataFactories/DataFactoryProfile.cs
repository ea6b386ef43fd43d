/*
 * Registers AutoMapper mappings between data factory entities and their DTOs.
 */
using AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class DataFactoryProfile : Profile
{
    public DataFactoryProfile()
    {
        CreateMap<DataFactory, DataFactoryDto>().ReverseMap();
        // This profile adds no ReverseMap here, so it gives no map from DataFactory back to this
        // input DTO.
        CreateMap<CreateOrUpdateDataFactoryDto, DataFactory>();
        CreateMap<DataNodeDto, DataNode>().ReverseMap();
        CreateMap<DataNodeMapDto, DataNodeMap>().ReverseMap();
    }


}
