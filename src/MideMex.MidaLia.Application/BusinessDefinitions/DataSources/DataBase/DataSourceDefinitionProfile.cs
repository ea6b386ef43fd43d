/*
 * Defines AutoMapper maps between data source definition entities and their DTOs.
 */
namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataBase;

using AutoMapper;
using Volo.Abp.AutoMapper;


public class DataSourceDefinitionProfile : Profile
{
    public DataSourceDefinitionProfile()
    {
        // Id, concurrency stamp and audit fields are skipped, so create or update input cannot
        // overwrite them.
        CreateMap<CreateOrUpdateDataSourceDefinitionDto, DataSourceDefinition>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(a=>a.Id)
            .Ignore(a => a.ConcurrencyStamp)
            ;

        CreateMap<DataSourceDefinition, OutDataSourceDefinitionDto>();
        // DTO properties without an accessible setter are ignored, and ReverseMap adds the
        // DTO-to-entity direction.
        CreateMap<DataSourceDefinition, DataSourceDefinitionDto>()
            .IgnoreAllPropertiesWithAnInaccessibleSetter()
            .ReverseMap();
    }

}
