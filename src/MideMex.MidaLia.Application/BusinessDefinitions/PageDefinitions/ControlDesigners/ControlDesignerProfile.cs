/*
 * Defines AutoMapper maps between ControlDesigner, ControlParameter and their DTOs. The
 * create/update map ignores Id and ControlParameters, so ControlDesignerAppService assigns ids and
 * copies the child list itself.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners
{
    public class ControlDesignerProfile : Profile
    {
        public ControlDesignerProfile()
        {

            CreateMap<CreateOrUpdateControlDesignerDto, ControlDesigner>().Ignore(a => a.Id).Ignore(a => a.ControlParameters).ReverseMap();

            CreateMap<ControlDesigner, OutControlDesignerDto>().ReverseMap();

            CreateMap<ControlDesigner, ControlDesignerDto>().IgnoreAllPropertiesWithAnInaccessibleSetter().ReverseMap();

            CreateMap<ControlParameter, ControlParameterDto>().ReverseMap();
        }
    }
}
