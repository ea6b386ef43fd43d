/*
 * Groups data tables of one app module under a data source, linked through DataSourceDefinitionId.
 * Prefix is a table-name prefix, and SortNo orders the modules.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataModule;

/// <summary>
/// 数据源中的数据表模块
/// </summary>
public class DataTableModule : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>数据源</summary>
    public Guid DataSourceDefinitionId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>表名前缀</summary>
    public string Prefix { get; set; }

    /// <summary>排序号</summary>
    public int SortNo { get; set; }
}
