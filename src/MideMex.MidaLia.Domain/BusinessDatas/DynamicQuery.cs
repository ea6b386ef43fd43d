/*
 * Describes queries and writes that IDynamicDataRepository runs against a chosen data source. A
 * DynamicQuery reads from a table or a nested subquery, can join more sources, and can project,
 * filter, sort and page. DynamicCommand carries column values and filters for insert, update and
 * delete. DynamicDataPage returns one page of rows together with the total count.
 */
using System.ComponentModel.DataAnnotations.Schema;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;

namespace MideMex.MidaLia.BusinessOperations.DynamicDates;

/// <summary>
/// 平台的查询模型：来源（表/视图 TableName 或子查询 SubQuery，及别名）、关联、字段、过滤条件、排序和分页
/// </summary>
[NotMapped]
public class DynamicQuery
{
    public string TableName { get; set; }

    /// <summary>
    /// Nested query used as the source. Joins use DynamicQuery for their Source too, so queries can
    /// nest to any depth.
    /// </summary>
    public DynamicQuery SubQuery { get; set; }

    public string Alias { get; set; }

    public List<DynamicJoin> Joins { get; set; } = new();

    /// <summary>为空时取全部列</summary>
    public List<DynamicField> Fields { get; set; } = new();

    public List<FilterCondition> FilterConditions { get; set; } = new();

    public List<SortingItem> Sorting { get; set; } = new();

    /// <summary>
    /// Rows skipped before the page starts. Count-only reads pass 0 here and 1 as MaxResultCount.
    /// </summary>
    public int SkipCount { get; set; }

    /// <summary>0 为不限</summary>
    public int MaxResultCount { get; set; }
}

/// <summary>
/// 关联：Source 的 TableName 或 SubQuery（及别名），条件 LeftKey = RightKey
/// </summary>
public class DynamicJoin
{
    public JoinConditionMethod JoinConditionMethod { get; set; }

    public DynamicQuery Source { get; set; }

    public string LeftKey { get; set; }

    public string RightKey { get; set; }
}

/// <summary>
/// 查询字段："列" 或 "别名.列"，结果中名为 Alias
/// </summary>
public class DynamicField
{
    public string Key { get; set; }

    public string Alias { get; set; }
}

/// <summary>
/// 一页查询结果
/// </summary>
public class DynamicDataPage
{
    /// <summary>
    /// Count of all matching rows, not only the rows in this page.
    /// </summary>
    public long TotalCount { get; set; }

    public List<DynamicData> DataItems { get; set; } = new();
}

/// <summary>
/// 写入模型：表、列值（插入、更新）与过滤条件（更新、删除）
/// </summary>
public class DynamicCommand
{
    public string TableName { get; set; }

    /// <summary>
    /// Column values keyed by column name. An update carries no Id here; the Id lives in
    /// FilterConditions.
    /// </summary>
    public DynamicData Values { get; set; } = new();

    public List<FilterCondition> FilterConditions { get; set; } = new();
}

/// <summary>
/// 在数据源数据库中执行查询模型和写入模型
/// </summary>
public interface IDynamicDataRepository
{
    Task<DynamicDataPage> GetAllAsync(DynamicQuery query, Guid dataSourceId);

    Task InsertData(DynamicCommand command, Guid dataSourceId);

    Task UpdateData(DynamicCommand command, Guid dataSourceId);

    Task DeleteData(DynamicCommand command, Guid dataSourceId);
}
