using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;

namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 过滤条件：[LinkCondition] LeftBracket Key JudgmentMethod Value RightBracket
/// </summary>
public class FilterCondition
{
    /// <summary>条件所属对象（视图等）</summary>
    public Guid FilterId { get; set; }

    public JoinConditionMethod JoinConditionMethod { get; set; }

    public JoinConditionMethod LeftConditionMethod { get; set; }

    public TableFieldType TableFieldType { get; set; }

    /// <summary>与前一条件的连接</summary>
    public LinkCondition LinkCondition { get; set; }

    /// <summary>左括号，只含 "("</summary>
    public string LeftBracket { get; set; }

    /// <summary>字段："列" 或 "别名.列"</summary>
    public string Key { get; set; }

    public JudgmentMethod JudgmentMethod { get; set; }

    /// <summary>比较值；ContainedIn 时为 "('a','b')"</summary>
    public string Value { get; set; }

    /// <summary>右括号，只含 ")"</summary>
    public string RightBracket { get; set; }

    public int SortNo { get; set; }
}

/// <summary>
/// 排序项
/// </summary>
public class SortingItem
{
    /// <summary>字段："列" 或 "别名.列"</summary>
    public string Key { get; set; }

    public bool IsDescending { get; set; }
}
