namespace MideMex.MidaLia.SystemDictionaries.Authorizations;

/// <summary>授权定义的对象类型</summary>
public enum AuthorizationType
{
    /// <summary>页面</summary>
    Page = 0,
    /// <summary>菜单</summary>
    Menu = 1
}

/// <summary>授权范围类型（授予谁）</summary>
public enum AuthorizationScopeType
{
    /// <summary>用户</summary>
    CurrentUser = 0,
    /// <summary>部门</summary>
    Department = 1,
    /// <summary>角色</summary>
    Role = 2
}
