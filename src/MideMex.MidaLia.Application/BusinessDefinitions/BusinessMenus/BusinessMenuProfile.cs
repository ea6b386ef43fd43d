/*
 * Maps business menus between DTOs and entities, deriving whether a menu is top level from its
 * parent link.
 */
using AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus
{
    public class BusinessMenuProfile : Profile
    {
        public BusinessMenuProfile()
        {
            // Audit fields, Id, ConcurrencyStamp and MenuParameters are skipped when input is
            // copied onto a menu, so the input cannot overwrite them.
            CreateMap<CreateOrUpdateBusinessMenuDto, BusinessMenu>()
                .IgnoreFullAuditedObjectProperties()
                .Ignore(a => a.Id)
                .Ignore(a => a.ConcurrencyStamp)
                .Ignore(a => a.MenuParameters)
                ;
            CreateMap<BusinessMenu, OutBusinessMenuDto>()
                .ForMember(a => a.IsMainMenu, b => b.MapFrom(c => !c.ParentMenuId.HasValue));
            CreateMap<BusinessMenu, BusinessMenuDto>()
                .ForMember(a => a.IsMainMenu, b => b.MapFrom(c => !c.ParentMenuId.HasValue))
                .IgnoreAllPropertiesWithAnInaccessibleSetter()
                .ReverseMap();

            CreateMap<MenuParameterDto, MenuParameter>()
                .ReverseMap();
        }
    }
}
