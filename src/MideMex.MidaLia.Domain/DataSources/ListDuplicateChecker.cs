/*
 * Reports each key that occurs more than once in a sequence, with one entry per duplicated key.
 */
namespace MideMex.MidaLia.SysTools;

/// <summary>
/// 查找列表中重复的值
/// </summary>
public static class ListDuplicateChecker
{
    /// <summary>
    /// Example: keys A, B, A, A give a single item whose DuplicateValue is A.
    /// </summary>
    public static List<DuplicateItem> CheckDuplicateForFields<T, TKey>(IEnumerable<T> items, Func<T, TKey> selector) =>
        items.GroupBy(selector).Where(g => g.Count() > 1).Select(g => new DuplicateItem { DuplicateValue = g.Key }).ToList();
}

public class DuplicateItem
{
    public object DuplicateValue { get; set; }
}
