/*
 * Contract for session helpers: the server date, a flattened view of the current user, and the
 * full ABP Identity user record.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;

namespace MideMex.MidaLia.BusinessBases.SysFunctions;

/// <summary>
/// 当前登录用户及其第一个组织机构和角色
/// </summary>
public class CurrentUserDto
{
    public Guid UserId { get; set; }
    public string UserName { get; set; }
    /// <summary>
    /// Nullable, like RoleId, so a user with no organization unit or role can still be described.
    /// </summary>
    public Guid? OrganizationUnitId { get; set; }
    public string OrganizationUnitName { get; set; }
    public Guid? RoleId { get; set; }
    public string RoleName { get; set; }
}

public interface ISysFunctionAppService : IApplicationService
{
    Task<DateTime> GetSystemDate();
    Task<CurrentUserDto> GetCurrentUser();
    Task<IdentityUserDto> GetLoginUser();
}
