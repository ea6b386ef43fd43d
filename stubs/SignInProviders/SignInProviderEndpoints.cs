// Stand-in for the DingTalk and WeCom sign-in services: the token and user-info endpoints that the back end calls.
// An app token is given for any non-empty key and secret; the auth code names the user who signed in:
// code X is DingTalk unionId "dingtalk-X" and WeCom userid "wecom-X".
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

public static class SignInProviderEndpoints
{
    /// <summary>Tokens given out: "app" for an app token, "user:{code}" for a DingTalk user token.</summary>
    private static readonly ConcurrentDictionary<string, string> Tokens = new();

    public static string DingTalkUnionId(string code) => "dingtalk-" + code;
    public static string WeComUserId(string code) => "wecom-" + code;

    public static void MapSignInProviders(this IEndpointRouteBuilder app)
    {
        // DingTalk (oapi): app token, then the user of an in-app (mobile) sign-in code
        app.MapGet("/gettoken", (HttpRequest r) => AppToken(r.Query["appkey"], r.Query["appsecret"]));
        app.MapPost("/topapi/v2/user/getuserinfo", async (HttpRequest r) =>
        {
            var code = (string)(await r.ReadFromJsonAsync<JsonObject>())?["code"];
            return UserOf(r.Query["access_token"], code) ?? Results.Json(new
            {
                errcode = 0, errmsg = "ok", result = new { userid = code, unionid = DingTalkUnionId(code), name = code }
            });
        });

        // DingTalk (api): user token for a web sign-in code, then that user
        app.MapPost("/v1.0/oauth2/userAccessToken", async (HttpRequest r) =>
        {
            var body = await r.ReadFromJsonAsync<JsonObject>();
            var code = (string)body?["code"];
            if (string.IsNullOrEmpty((string)body?["clientId"]) || string.IsNullOrEmpty((string)body?["clientSecret"]) || string.IsNullOrEmpty(code))
                return Results.Json(new { code = "InvalidParameter", message = "clientId, clientSecret and code are required" }, statusCode: 400);
            return Results.Json(new { accessToken = Issue("user:" + code), refreshToken = Guid.NewGuid().ToString("N"), expireIn = 7200 });
        });
        app.MapGet("/v1.0/contact/users/me", (HttpRequest r) =>
            Tokens.TryGetValue(r.Headers["x-acs-dingtalk-access-token"].ToString(), out var value) && value.StartsWith("user:")
                ? Results.Json(new { nick = value[5..], unionId = DingTalkUnionId(value[5..]), openId = "open-" + value[5..] })
                : Results.Json(new { code = "InvalidAuthentication", message = "invalid user access token" }, statusCode: 401));

        // WeCom: app token, then the member of a sign-in code
        app.MapGet("/cgi-bin/gettoken", (HttpRequest r) => AppToken(r.Query["corpid"], r.Query["corpsecret"]));
        app.MapGet("/cgi-bin/auth/getuserinfo", (HttpRequest r) =>
        {
            string code = r.Query["code"];
            return UserOf(r.Query["access_token"], code) ?? Results.Json(new { errcode = 0, errmsg = "ok", userid = WeComUserId(code) });
        });
    }

    private static string Issue(string value)
    {
        var token = Guid.NewGuid().ToString("N");
        Tokens[token] = value;
        return token;
    }

    private static IResult Error(int errcode, string errmsg) => Results.Json(new { errcode, errmsg });

    private static IResult AppToken(string key, string secret) => string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secret)
        ? Error(40089, "invalid key or secret")
        : Results.Json(new { errcode = 0, errmsg = "ok", access_token = Issue("app"), expires_in = 7200 });

    /// <summary>The refusal of a user-info call, or null when its app token and code are good.</summary>
    private static IResult UserOf(string accessToken, string code) =>
        !Tokens.TryGetValue(accessToken ?? "", out var value) || value != "app" ? Error(40014, "invalid access_token")
        : string.IsNullOrEmpty(code) ? Error(40029, "invalid code")
        : null;
}
