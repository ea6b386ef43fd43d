/*
 * Declares AutoMapper maps for language packs and texts: each entity and its DTO map both ways,
 * while create/update DTOs map only into entities.
 */
using AutoMapper;

namespace MideMex.MidaLia.SystemBase.Localizations
{
    public class LocalizationProfile : Profile
    {
        public LocalizationProfile()
        {
            CreateMap<LanguagePackDto, LanguagePack>().ReverseMap();
            CreateMap<CreateOrUpdateLanguagePackDto, LanguagePack>();

            CreateMap<LanguageTextDto, LanguageText>().ReverseMap();
            CreateMap<CreateUpdateLanguageTextDto, LanguageText>();
        }
    }
}
