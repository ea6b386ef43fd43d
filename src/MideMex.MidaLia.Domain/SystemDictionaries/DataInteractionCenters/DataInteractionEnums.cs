namespace MideMex.MidaLia.SystemDictionaries.DataInteractionCenters;

/// <summary>
/// 认证方式
/// </summary>
public enum AuthType
{
    /// <summary>无</summary>
    None = 0,
    /// <summary>Basic</summary>
    Basic = 1,
    /// <summary>Bearer Token</summary>
    Bearer = 2
}

/// <summary>
/// 请求方法
/// </summary>
public enum HttpMethodType
{
    Get = 0,
    Post = 1,
    Put = 2,
    Delete = 3
}
