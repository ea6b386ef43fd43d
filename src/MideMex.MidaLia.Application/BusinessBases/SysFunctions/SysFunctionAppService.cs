/*
 * Reports on the caller: the server time, a summary of the signed-in user, and the full mapped
 * identity user. The summary adds the names of the user's first organization unit and first role,
 * each loaded by a second lookup. Both user methods return an empty DTO for anonymous callers
 * instead of querying the repositories.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Identity;
using Volo.Abp.Users;

namespace MideMex.MidaLia.BusinessBases.SysFunctions;

public class SysFunctionAppService : MidaLiaAppService,ISysFunctionAppService
{
    private readonly IOrganizationUnitRepository _organizationUnitRepository;
    private readonly IIdentityUserRepository _userRepository;
    private readonly IIdentityRoleRepository _identityRoleRepository;

    
    public  SysFunctionAppService(IOrganizationUnitRepository organizationUnitRepository, IIdentityUserRepository  userRepository, IIdentityRoleRepository identityRoleRepository)
    {
        _organizationUnitRepository = organizationUnitRepository;
        _userRepository = userRepository;
        _identityRoleRepository = identityRoleRepository;
    }
    /// <summary>
    /// 获取系统时间
    /// </summary>
    /// <returns></returns>
    public async Task<DateTime> GetSystemDate()
    {
        // This is server local time, not UTC.
        return DateTime.Now;
    }
    public async Task<CurrentUserDto> GetCurrentUser()
    {
        // Anonymous callers get an empty DTO, so GetId below is reached only when an Id is
        // present.
        if(CurrentUser.Id==null)
            return new CurrentUserDto();
        var user=await _userRepository.GetAsync(CurrentUser.GetId());
        var userDto = new CurrentUserDto
        {
            UserName = user.UserName,
            UserId = user.Id,
        };
        // Only the first organization unit is used; a user with none keeps the unit fields at
        // their defaults.
        if (user.OrganizationUnits.FirstOrDefault() != null)
        {
            var orgUnit =await _organizationUnitRepository.GetAsync(user.OrganizationUnits.FirstOrDefault().OrganizationUnitId);
            userDto.OrganizationUnitId = orgUnit.Id;
            userDto.OrganizationUnitName = orgUnit.DisplayName;
        }

        // Roles work the same way: only the first role assigned is reported.
        if (user.Roles.FirstOrDefault() != null)
        {
            var role= await _identityRoleRepository.GetAsync(user.Roles.FirstOrDefault().RoleId);
            userDto.RoleId = role.Id;
            userDto.RoleName = role.Name;
        }

        return userDto;
    }

    /// <summary>
    /// 根据当前登录人获取用户
    /// </summary>
    /// <returns></returns>
    public async  Task<IdentityUserDto> GetLoginUser()
    {
        if(CurrentUser.Id==null)
            return new IdentityUserDto();
        var user=await _userRepository.GetAsync(CurrentUser.GetId());
        return ObjectMapper.Map<IdentityUser, IdentityUserDto>(user);
    }
}
