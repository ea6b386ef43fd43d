/*
 * Turns a WeCom sign-in code into the member's userid in two calls: one gets an access token from
 * the corp id and secret, the other exchanges the code using that token.
 */
using MideMex.MidaLia.SystemBase.SignIns;

namespace MideMex.MidaLia.WeCom.Auth;

/// <summary>
/// 企业微信登录：授权码换取成员 userid（配置节 WeCom：BaseUrl、CorpId、CorpSecret）
/// </summary>
public class WeComAuthManager : ThirdPartyAuthManager
{
    protected override string SettingSection => "WeCom";

    public async Task<string> GetUserInfo(string authCode)
    {
        // A new token is requested on every sign-in; nothing caches it.
        var token = await SendAsync(HttpMethod.Get, Url("BaseUrl", $"/cgi-bin/gettoken?corpid={EscapedSetting("CorpId")}&corpsecret={EscapedSetting("CorpSecret")}"));
        var user = await SendAsync(HttpMethod.Get,
            Url("BaseUrl", $"/cgi-bin/auth/getuserinfo?access_token={Uri.EscapeDataString((string)token["access_token"])}&code={Uri.EscapeDataString(authCode ?? "")}"));
        // Yields null when the reply has no userid field.
        return (string)user["userid"];
    }
}
