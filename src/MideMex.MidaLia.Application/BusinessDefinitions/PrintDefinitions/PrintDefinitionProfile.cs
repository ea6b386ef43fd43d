/*
 * AutoMapper maps input DTOs to print definitions, entities to the read DTO, and entities to and
 * from the list DTO, skipping inaccessible setters.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions
{
    public class PrintDefinitionProfile :Profile
    {
        public PrintDefinitionProfile()
        {
            CreateMap<CreateOrUpdatePrintDefinitionDto, PrintDefinition>();
            CreateMap<PrintDefinition, OutPrintDefinitionDto>();
            CreateMap<PrintDefinition, PrintDefinitionDto>().IgnoreAllPropertiesWithAnInaccessibleSetter().ReverseMap();
        }
    }
}
