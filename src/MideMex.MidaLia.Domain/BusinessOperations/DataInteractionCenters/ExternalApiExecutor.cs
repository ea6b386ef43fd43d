/*
 * Calls an external HTTP API described by stored records. The API record gives the name, method
 * and path, and its external system gives the base URL, authentication type and credential. The
 * request body is sent as JSON, the full answer is logged, and a non-success status becomes a
 * user-facing error.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using Microsoft.Extensions.Logging;
using MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;
using MideMex.MidaLia.SystemDictionaries.DataInteractionCenters;

namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;

/// <summary>
/// 外部接口执行器：按外部系统的地址与认证方式调用外部接口
/// </summary>
public class ExternalApiExecutor : DomainService
{
    private readonly IRepository<ExternalApi, Guid> _externalApiRepository;
    private readonly IRepository<ExternalSystem, Guid> _externalSystemRepository;
    private readonly IHttpClientFactory _httpClientFactory;

    public ExternalApiExecutor(IRepository<ExternalApi, Guid> externalApiRepository, IRepository<ExternalSystem, Guid> externalSystemRepository, IHttpClientFactory httpClientFactory)
    {
        _externalApiRepository = externalApiRepository;
        _externalSystemRepository = externalSystemRepository;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// 调用外部接口，返回应答内容
    /// </summary>
    /// <param name="id">外部接口Id</param>
    /// <param name="data">请求体（以JSON发送），可为空</param>
    public async Task<string> ExecuteApiAsync(Guid id, object data)
    {
        var api = await _externalApiRepository.GetAsync(id);
        var system = await _externalSystemRepository.GetAsync(api.ExternalSystemId);
        // The method enum's name is upper-cased. The URL joins base and path with exactly one
        // slash: base 'x/' and path '/y' give 'x/y', and a null path leaves the base followed by a
        // slash.
        var request = new HttpRequestMessage(new HttpMethod(api.HttpMethod.ToString().ToUpperInvariant()),
            system.BaseUrl.TrimEnd('/') + "/" + api.Path?.TrimStart('/'));
        // Basic encodes the stored credential as UTF-8 and then Base64, as it stands; Bearer sends
        // it raw; other auth types send no Authorization header.
        request.Headers.Authorization = system.AuthType switch
        {
            AuthType.Basic => new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(system.Credential ?? ""))),
            AuthType.Bearer => new AuthenticationHeaderValue("Bearer", system.Credential),
            _ => null
        };
        if (data != null) request.Content = JsonContent.Create(data);

        using var response = await _httpClientFactory.CreateClient().SendAsync(request);
        // The body is read before the status check, so a failure can carry it in both the log and
        // the exception.
        var answer = await response.Content.ReadAsStringAsync();
        Logger.LogInformation("External API {Name} ({Method} {Url}) answered {Status}: {Answer}",
            api.Name, request.Method, request.RequestUri, (int)response.StatusCode, answer);
        if (!response.IsSuccessStatusCode)
            throw new UserFriendlyException($"外部接口 {api.Name} 调用失败：{(int)response.StatusCode} {answer}");
        return answer;
    }
}
