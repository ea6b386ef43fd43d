/*
 * Registers the AutoMapper maps for business dictionaries: input DTO to entity, entity to the
 * output DTOs, and dictionary items.
 */
namespace MideMex.MidaLia.BusinessDefinitions.BusinessDictionaries
{
    public class BusinessDictionaryProfile : AutoMapper.Profile
    {
        public BusinessDictionaryProfile() {
            
            //创建或更新
            CreateMap<CreateOrUpdateBusinessDictionaryDto, BusinessDictionary>()
                   .IgnoreFullAuditedObjectProperties();

            //返回结果映射
            CreateMap<BusinessDictionary, OutBusinessDictionaryDto>();

            CreateMap<BusinessDictionary, BusinessDictionaryDto>()
                  .IgnoreAllPropertiesWithAnInaccessibleSetter()
                .ReverseMap()
                 ;

            CreateMap<BusinessDictionary, BusinessDictionaryDto>()
                .ReverseMap();


            // Maps item DTOs and BusinessDictionaryItem entities in both directions.
            CreateMap<BusinessDictionaryItemDto, BusinessDictionaryItem>()
                .ReverseMap();


        }
    }
}
