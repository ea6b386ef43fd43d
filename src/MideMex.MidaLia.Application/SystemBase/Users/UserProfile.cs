using AutoMapper;
using Volo.Abp.Identity;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.SystemBase.Users;

public class UserProfile : Profile
{
    public UserProfile()
    {
        //Create a map from CreateUser to IdentityUser
        CreateMap<CreateOrUpdateUserDto, IdentityUser>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(a => a.Id)
            .Ignore(a => a.ConcurrencyStamp)
            ;

        //Create a map from IdentityUser to UserDto
        CreateMap<IdentityUser, OutUserDto>();

        // Only destination properties with an accessible setter are mapped. ReverseMap adds the
        // UserDto-to-IdentityUser direction.
        CreateMap<IdentityUser, UserDto>()
            .IgnoreAllPropertiesWithAnInaccessibleSetter()
            .ReverseMap();
    }
}
