/*
 * Transfer objects for data factories, which tie a data source to a set of nodes and field maps.
 * Each node has a type, a table name and join settings naming a left and a right node with a field
 * on each side, and each map copies a source node's field to a target field for one node, in sort
 * order. The output form adds a built DynamicQuery, and the preview request carries a whole
 * factory together with the node to show.
 */
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class DataNodeDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public DataNodeType DataNodeType { get; set; }
    public string TableName { get; set; }
    public JoinConditionMethod JoinConditionMethod { get; set; }
    public Guid? LeftNodeId { get; set; }
    public string LeftField { get; set; }
    public Guid? RightNodeId { get; set; }
    public string RightField { get; set; }
}

public class DataNodeMapDto : EntityDto<Guid>
{
    public Guid DataNodeId { get; set; }
    public Guid? SourceNodeId { get; set; }
    public string SourceField { get; set; }
    public string TargetField { get; set; }
    public int SortNo { get; set; }
}

/// <summary>数据工厂；节点 Id 由调用方给出，字段映射以之引用节点</summary>
public class CreateOrUpdateDataFactoryDto : EntityDto<Guid>
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public Guid DataSourceId { get; set; }
    public List<DataNodeDto> DataNodes { get; set; } = new();
    public List<DataNodeMapDto> DataNodeMaps { get; set; } = new();
}

public class DataFactoryDto : CreateOrUpdateDataFactoryDto
{
    public DynamicQuery DataFactoryQuery { get; set; }
}

public class GetListDataFactoryDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
}

/// <summary>预览数据工厂（未保存的亦可）中一个节点的数据</summary>
public class PreviewDataDto : PagedResultRequestDto
{
    public CreateOrUpdateDataFactoryDto DataFactory { get; set; }
    /// <summary>
    /// Names one node within DataFactory.DataNodes and is matched through the node Ids the caller
    /// supplies.
    /// </summary>
    public Guid PreviewNodeId { get; set; }
}

public interface IDataFactoryAppService : IApplicationService
{
}
