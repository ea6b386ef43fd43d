/*
 * Describes a data factory: a flat graph of nodes (tables, joins, view nodes) plus field maps that
 * say which columns each node outputs. DataFactoryResolver turns the graph into a DynamicQuery,
 * and DataFactoryManager creates it as a view named Code in the data source DataSourceId. Nodes
 * refer to each other only by Guid, so every referenced node must be present in DataNodes.
 */
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// 数据工厂：由数据节点组成的查询，提交后在数据源中建为视图 Code
/// </summary>
public class DataFactory : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public Guid AppModuleId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    /// <summary>视图名</summary>
    public string Code { get; set; }

    public Guid DataSourceId { get; set; }

    public List<DataNode> DataNodes { get; set; } = new();

    public List<DataNodeMap> DataNodeMaps { get; set; } = new();

    /// <summary>视图节点解析出的查询</summary>
    public DynamicQuery DataFactoryQuery { get; set; }
}

/// <summary>
/// 数据节点：表（TableName）、关联（LeftNodeId.LeftField = RightNodeId.RightField）或视图节点（LeftNodeId 为输入）
/// </summary>
public class DataNode : Entity<Guid>
{
    public Guid DataFactoryId { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// Decides which other fields apply: Table uses TableName; Join uses JoinConditionMethod and
    /// both left and right node and field pairs; any other type uses only LeftNodeId as its input.
    /// </summary>
    public DataNodeType DataNodeType { get; set; }

    public string TableName { get; set; }

    public JoinConditionMethod JoinConditionMethod { get; set; }

    public Guid? LeftNodeId { get; set; }

    public string LeftField { get; set; }

    public Guid? RightNodeId { get; set; }

    public string RightField { get; set; }
}

/// <summary>
/// 节点输出的字段：来自 SourceNodeId（表节点为空）的 SourceField，输出名 TargetField
/// </summary>
public class DataNodeMap : Entity<Guid>
{
    public Guid DataFactoryId { get; set; }

    public Guid DataNodeId { get; set; }

    /// <summary>
    /// Null means the column is read from the node itself, because the resolver then uses
    /// DataNodeId's alias, which is how table nodes map their own columns.
    /// </summary>
    public Guid? SourceNodeId { get; set; }

    public string SourceField { get; set; }

    /// <summary>
    /// When empty, the resolver falls back to SourceField as the output column name.
    /// </summary>
    public string TargetField { get; set; }

    /// <summary>
    /// Sets the output column order within one node.
    /// </summary>
    public int SortNo { get; set; }
}
