using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using MideMex.MidaLia.SystemDictionaries.DingTalks;

namespace MideMex.MidaLia.SystemBase.Users;

/// <summary>
/// Carries only the four editable fields plus Id.
/// </summary>
public class UserDto : CreateOrUpdateUserDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class OutUserDto : UserDto
{
}

public class CreateOrUpdateUserDto
{
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
}

/// <summary>
/// 第三方登录绑定
/// </summary>
public class LoginBindDto
{
    /// <summary>第三方授权码</summary>
    public string AuthCode { get; set; }

    public ThirdPartyLoginType ThirdPartyLoginType { get; set; }
}

/// <summary>
/// Bind calls take the third-party auth code. Unbind calls take no input.
/// </summary>
public interface IUserLoginAppService : IApplicationService
{
    Task DingTalkLoginBind(LoginBindDto input);
    Task WeComLoginBind(LoginBindDto input);
    Task DingTalkLoginUnBind();
    Task WeComLoginUnBind();
}
