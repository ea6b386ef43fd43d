namespace MideMex.MidaLia.SystemDictionaries.DingTalks;

/// <summary>
/// 第三方登录方式
/// </summary>
public enum ThirdPartyLoginType
{
    /// <summary>网页扫码登录</summary>
    Web = 0,

    /// <summary>移动端免登</summary>
    Mobile = 1
}
