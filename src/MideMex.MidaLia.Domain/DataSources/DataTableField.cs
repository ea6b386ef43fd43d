/*
 * One column of a data table definition: Code is the column name, DataType and Length describe its
 * type, and SortNo orders it. It is an aggregate of its own and tied to its table only through
 * DataTableDefinitionId.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Domain.Entities.Auditing;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// 数据表字段：Code 是列名
/// </summary>
public class DataTableField : FullAuditedAggregateRoot<Guid>
{
    public Guid DataTableDefinitionId { get; set; }

    /// <summary>名称</summary>
    public string Title { get; set; }

    /// <summary>列名</summary>
    public string Code { get; set; }

    /// <summary>数据类型</summary>
    public FieldDataType DataType { get; set; }

    /// <summary>长度（字符串）</summary>
    public int Length { get; set; }

    /// <summary>是否系统字段</summary>
    public bool IsSystemField { get; set; }

    /// <summary>排序号</summary>
    public int SortNo { get; set; }
}
