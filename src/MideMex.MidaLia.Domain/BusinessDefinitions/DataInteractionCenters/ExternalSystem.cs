/*
 * Registers outside systems and the endpoints on them. ExternalSystem holds the base address, the
 * authentication type and the credential. Each ExternalApi belongs to one system through
 * ExternalSystemId and adds an HTTP method and a path.
 */
using MideMex.MidaLia.SystemDictionaries.DataInteractionCenters;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

/// <summary>
/// 外部系统
/// </summary>
public class ExternalSystem : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>名称</summary>
    public string Name { get; set; }

    /// <summary>描述</summary>
    public string Description { get; set; }

    /// <summary>基础地址</summary>
    public string BaseUrl { get; set; }

    /// <summary>认证方式</summary>
    public AuthType AuthType { get; set; }

    /// <summary>认证凭据（Basic：用户名:密码；Bearer：令牌）</summary>
    public string Credential { get; set; }
}

/// <summary>
/// 外部接口
/// </summary>
public class ExternalApi : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Each API is its own aggregate root, linked to its system only by this id rather than nested
    /// inside it.
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>外部系统Id</summary>
    public Guid ExternalSystemId { get; set; }

    /// <summary>名称</summary>
    public string Name { get; set; }

    /// <summary>请求方法</summary>
    public HttpMethodType HttpMethod { get; set; }

    /// <summary>路径</summary>
    public string Path { get; set; }
}
