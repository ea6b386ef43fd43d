/*
 * Describes a table in a data source: Code is the physical table name and DataTableFields are its
 * columns. DataTableSchemaManager passes these to the schema operation step to bring the database
 * table in line with the definition. That step is skipped when IsDataView is set, and the three
 * flags otherwise only classify the table.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// 数据表定义：Code 是数据源数据库中的表名
/// </summary>
public class DataTableDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块</summary>
    public Guid? AppModuleId { get; set; }

    /// <summary>数据表模块</summary>
    public Guid DataTableModuleId { get; set; }

    /// <summary>数据源（取自数据表模块）</summary>
    public Guid DataSourceId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>表名</summary>
    public string Code { get; set; }

    /// <summary>是否业务表</summary>
    public bool IsBusinessTable { get; set; }

    /// <summary>是否数据视图（不建物理表）</summary>
    public bool IsDataView { get; set; }

    /// <summary>是否工作流表</summary>
    public bool IsWorkFlowTable { get; set; }

    /// <summary>字段</summary>
    public List<DataTableField> DataTableFields { get; set; } = new();
}
