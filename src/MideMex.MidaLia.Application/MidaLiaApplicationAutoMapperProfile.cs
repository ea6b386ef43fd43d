/*
 * AutoMapper profile for the application layer that declares no mappings.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia;

public class MidaLiaApplicationAutoMapperProfile : Profile
{
    public MidaLiaApplicationAutoMapperProfile()
    {
    }
}
