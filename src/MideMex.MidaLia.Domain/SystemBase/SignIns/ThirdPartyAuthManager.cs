/*
 * Shared HTTP plumbing for the third-party sign-in managers. A subclass names its configuration
 * section, builds URLs from those settings and calls SendAsync. SendAsync returns the parsed JSON
 * or throws a UserFriendlyException.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;

namespace MideMex.MidaLia.SystemBase.SignIns;

/// <summary>
/// 第三方登录服务（钉钉、企业微信）的 HTTP 接口调用；地址、应用 key 和 secret 取自 appsettings 中的配置节
/// </summary>
public abstract class ThirdPartyAuthManager : DomainService
{
    /// <summary>
    /// One static client is shared by every instance and every subclass.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    protected abstract string SettingSection { get; }

    /// <summary>
    /// A missing key yields an empty string, not null, so a missing setting ends up in the URL as
    /// an empty value.
    /// </summary>
    protected string Setting(string name) => LazyServiceProvider.LazyGetRequiredService<IConfiguration>()[$"{SettingSection}:{name}"] ?? "";

    protected string EscapedSetting(string name) => Uri.EscapeDataString(Setting(name));

    /// <summary>
    /// Trimming the trailing slash avoids a double slash: a base of "a/" with path "/b" gives
    /// "a/b".
    /// </summary>
    protected string Url(string baseUrlSetting, string path) => Setting(baseUrlSetting).TrimEnd('/') + path;

    /// <summary>发送请求并读取 JSON 应答；失败的状态码或非零 errcode 作为 UserFriendlyException 抛出</summary>
    protected async Task<JsonNode> SendAsync(HttpMethod method, string url, object body = null, string dingTalkAccessToken = null)
    {
        using var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        if (dingTalkAccessToken != null) request.Headers.Add("x-acs-dingtalk-access-token", dingTalkAccessToken);
        using var response = await HttpClient.SendAsync(request);
        var json = JsonNode.Parse(await response.Content.ReadAsStringAsync());
        // Fails on a non-success status, or on a numeric errcode other than 0 even when the status
        // is 200. A body that is not JSON makes JsonNode.Parse throw before this check. The error
        // text uses errmsg, then message, then the HTTP reason phrase.
        if (!response.IsSuccessStatusCode || (int?)json?["errcode"] is int errcode && errcode != 0)
            throw new UserFriendlyException($"{SettingSection}: {(string)(json?["errmsg"] ?? json?["message"]) ?? response.ReasonPhrase}");
        return json;
    }
}
