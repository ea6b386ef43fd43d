namespace MideMex.MidaLia.BusinessBase.SysDictioneries;

/// <summary>
/// 系统字典：平台 MideMex.MidaLia.SystemDictionaries 下的一个枚举
/// </summary>
public class SysDictionary
{
    /// <summary>枚举名</summary>
    public string Id { get; set; }

    public string NameSpace { get; set; }

    public List<SysDictionaryItem> Items { get; set; }
}

/// <summary>
/// 系统字典项：枚举的一个值
/// </summary>
public class SysDictionaryItem
{
    public string Name { get; set; }

    public int Value { get; set; }
}
