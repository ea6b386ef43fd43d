/*
 * Declares AutoMapper mappings from the dictionary entity and its item entity to their DTOs.
 */
using AutoMapper;
using MideMex.MidaLia.BusinessBase.SysDictioneries;

namespace MideMex.MidaLia.BusinessBases.SysDictionaries;

public class SysDictionaryProfile : Profile
{
    public SysDictionaryProfile()
    {
        CreateMap<SysDictionary, SysDictionaryDto>();
        CreateMap<SysDictionaryItem, SysDictionaryItemDto>();
    }
}
