namespace MideMex.MidaLia.SystemDictionaries.BusinessMenus;

/// <summary>
/// 菜单类型
/// </summary>
public enum BusinessMenuType
{
    /// <summary>目录</summary>
    Directory = 0,
    /// <summary>页面</summary>
    Page = 1,
    /// <summary>链接</summary>
    Link = 2
}
