/*
 * Binds and unbinds DingTalk and WeCom logins for the signed-in user. Each method loads the
 * current user by id. Binding asks the provider's auth manager to turn an auth code into a key and
 * adds it as an external login. Unbinding finds the user's existing login for that provider and
 * removes it. All changes are made on the loaded user entity.
 */
using Microsoft.AspNetCore.Identity;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.DingTalk.Auth;
using MideMex.MidaLia.SystemDictionaries.DingTalks;
using MideMex.MidaLia.WeCom.Auth;

namespace MideMex.MidaLia.SystemBase.Users;
public class UserLoginAppService : MidaLiaAppService, IUserLoginAppService
{
    private readonly IdentityUserManager _identityUserManager;
    private readonly DingTalkAuthManager _dingTalkAuthManager;
    private readonly WeComAuthManager _weComAuthManager;

    public UserLoginAppService(IdentityUserManager identityUserManager,
        DingTalkAuthManager dingTalkAuthManager, WeComAuthManager weComAuthManager)
    {
        _identityUserManager = identityUserManager;
        _dingTalkAuthManager = dingTalkAuthManager;
        _weComAuthManager = weComAuthManager;
    }

    public async Task DingTalkLoginBind(LoginBindDto input)
    {
        var user = await _identityUserManager.GetByIdAsync(CurrentUser.Id.GetValueOrDefault());
        // Mobile auth codes are resolved through GetUserInfo and all other login types through
        // GetCurrentUser. Both results are stored as the provider key.
        if (input.ThirdPartyLoginType == ThirdPartyLoginType.Mobile)
        {
            var unionid = await _dingTalkAuthManager.GetUserInfo(input.AuthCode);
            // The login uses the provider name DingTalk, the resolved key, and the user's UserName
            // as the display name.
            user.AddLogin(new UserLoginInfo("DingTalk", unionid, user.UserName));
        }
        else
        {
            var unionid = await _dingTalkAuthManager.GetCurrentUser(input.AuthCode);
            user.AddLogin(new UserLoginInfo("DingTalk", unionid, user.UserName));
        }
    }

    public async Task WeComLoginBind(LoginBindDto input)
    {
        var user = await _identityUserManager.GetByIdAsync(CurrentUser.Id.GetValueOrDefault());
        var unionid = await _weComAuthManager.GetUserInfo(input.AuthCode);
        // Unlike the DingTalk binding, the display name here is the user's Name, not UserName.
        user.AddLogin(new UserLoginInfo("WeCom", unionid, user.Name));
    }

    public async Task DingTalkLoginUnBind()
    {
        var user = await _identityUserManager.GetByIdAsync(CurrentUser.Id.GetValueOrDefault());
        // Only the first DingTalk login is removed. If the user has none, the method does nothing.
        var login = user.Logins.FirstOrDefault(a => a.LoginProvider == "DingTalk");
        if (login != null)
        {
            user.RemoveLogin("DingTalk", login.ProviderKey);
        }
    }

    public async Task WeComLoginUnBind()
    {
        var user = await _identityUserManager.GetByIdAsync(CurrentUser.Id.GetValueOrDefault());
        // Same lookup as the DingTalk unbind: the first WeCom login, if any, is removed by its
        // provider key.
        var login = user.Logins.FirstOrDefault(a => a.LoginProvider == "WeCom");
        if (login != null)
        {
            user.RemoveLogin("WeCom", login.ProviderKey);
        }
    }
}
