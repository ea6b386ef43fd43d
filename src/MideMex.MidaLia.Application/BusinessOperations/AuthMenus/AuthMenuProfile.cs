/*
 * Registers one AutoMapper mapping that turns BusinessMenu entities into AuthMenusDto objects.
 */
using MideMex.MidaLia.BusinessDefinitions.BusinessMenus;

namespace MideMex.MidaLia.BusinessOperations.AuthMenus;

public class AuthMenuProfile: Profile
{
    public AuthMenuProfile()
    {
        CreateMap<BusinessMenu,AuthMenusDto>();
    }
}
