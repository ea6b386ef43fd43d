namespace MideMex.MidaLia.Functions;

/// <summary>
/// 页面可调用的功能（平台的一个接口）
/// </summary>
public class PageFunction
{
    /// <summary>接口路由</summary>
    public string FunctionName { get; set; }

    public FunctionType FunctionType { get; set; }

    public string Describe { get; set; }
}

/// <summary>
/// 功能的调用方式（HTTP 方法）
/// </summary>
public enum FunctionType
{
    Get,
    Post,
    Put,
    Delete
}
