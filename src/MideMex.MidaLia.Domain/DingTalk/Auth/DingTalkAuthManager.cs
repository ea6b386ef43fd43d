/*
 * Exchanges a DingTalk authorization code for the user's unionid, with two HTTP calls per login
 * path. Base URLs and app credentials are read from the configuration section named by
 * SettingSection. The mobile path uses the OapiBaseUrl endpoints with an app access token. The web
 * QR path uses the ApiBaseUrl endpoints with a user access token.
 */
using MideMex.MidaLia.SystemBase.SignIns;

namespace MideMex.MidaLia.DingTalk.Auth;

/// <summary>
/// 钉钉登录：授权码换取用户的 unionid（配置节 DingTalk：ApiBaseUrl、OapiBaseUrl、AppKey、AppSecret）
/// </summary>
public class DingTalkAuthManager : ThirdPartyAuthManager
{
    protected override string SettingSection => "DingTalk";

    /// <summary>移动端免登：应用 access_token 加免登码取用户信息</summary>
    public async Task<string> GetUserInfo(string authCode)
    {
        // Requests a fresh app token on every call; key and secret are URI-escaped because they go
        // into the query string.
        var token = await SendAsync(HttpMethod.Get, Url("OapiBaseUrl", $"/gettoken?appkey={EscapedSetting("AppKey")}&appsecret={EscapedSetting("AppSecret")}"));
        var user = await SendAsync(HttpMethod.Post,
            Url("OapiBaseUrl", $"/topapi/v2/user/getuserinfo?access_token={Uri.EscapeDataString((string)token["access_token"])}"), new { code = authCode });
        return (string)user["result"]["unionid"];
    }

    /// <summary>网页扫码登录：授权码换用户 access token，再取当前用户</summary>
    public async Task<string> GetCurrentUser(string authCode)
    {
        var token = await SendAsync(HttpMethod.Post, Url("ApiBaseUrl", "/v1.0/oauth2/userAccessToken"),
            new { clientId = Setting("AppKey"), clientSecret = Setting("AppSecret"), code = authCode, grantType = "authorization_code" });
        // The user token is passed through SendAsync's dingTalkAccessToken argument instead of the
        // query string.
        var user = await SendAsync(HttpMethod.Get, Url("ApiBaseUrl", "/v1.0/contact/users/me"), dingTalkAccessToken: (string)token["accessToken"]);
        return (string)user["unionId"];
    }
}
