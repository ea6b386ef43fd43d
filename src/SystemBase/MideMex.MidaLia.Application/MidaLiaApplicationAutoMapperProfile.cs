using AutoMapper;
using Volo.Abp.AutoMapper;
using MideMex.MidaLia.DingTalk;

namespace MideMex.MidaLia;

public class MidaLiaApplicationAutoMapperProfile : Profile
{
    public MidaLiaApplicationAutoMapperProfile()
    {
    }
}
