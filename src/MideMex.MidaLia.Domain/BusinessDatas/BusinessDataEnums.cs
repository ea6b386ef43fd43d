/*
 * Defines the enumerations used by dynamic data: row change state, join kinds, comparison
 * operators, how filter conditions chain, and whether a condition field belongs to the table
 * itself or to a related parent view.
 */
namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions
{
    /// <summary>数据状态</summary>
    public enum DataStatus
    {
        /// <summary>
        /// DynamicData parses DataStatus from its name or number. A row without the key reads as
        /// Unchanged (0), and ViewSaveAsync writes nothing for it.
        /// </summary>
        Unchanged = 0,
        New = 1,
        Updated = 2,
        Delete = 3
    }
}

namespace MideMex.MidaLia.SystemDictionaries.JoinConditions
{
    /// <summary>关联方式</summary>
    public enum JoinConditionMethod
    {
        None = 0,
        InnerJoin = 1,
        LeftJoin = 2,
        RightJoin = 3,
        FullJoin = 4
    }

    /// <summary>判断方式</summary>
    public enum JudgmentMethod
    {
        EqualTo = 0,
        NotEqualTo = 1,
        GreaterThan = 2,
        GreaterThanOrEqualTo = 3,
        LessThan = 4,
        LessThanOrEqualTo = 5,
        Contains = 6,
        ContainedIn = 7
    }

    /// <summary>条件连接</summary>
    public enum LinkCondition
    {
        And = 0,
        Or = 1
    }
}

namespace MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions
{
    /// <summary>条件字段的类别</summary>
    public enum TableFieldType
    {
        /// <summary>本表字段</summary>
        TableField = 0,

        /// <summary>关联（上级视图）字段</summary>
        Relevance = 1
    }
}
