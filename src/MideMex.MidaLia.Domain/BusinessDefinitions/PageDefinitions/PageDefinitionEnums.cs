namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>页面类型</summary>
public enum PageType
{
    /// <summary>MES 页面</summary>
    Mes = 1
}

/// <summary>页面布局类型</summary>
public enum LayoutType
{
}

/// <summary>按钮类别</summary>
public enum ButtonType
{
    /// <summary>打印按钮</summary>
    PrintButton = 1
}
