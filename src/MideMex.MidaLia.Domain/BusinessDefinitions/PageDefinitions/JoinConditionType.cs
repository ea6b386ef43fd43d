namespace MideMex.MidaLia.SystemDictionaries.JoinConditions;

/// <summary>关联条件所属对象的类型</summary>
public enum JoinConditionType
{
    /// <summary>视图的关联条件</summary>
    ViewJoinCondition
}
