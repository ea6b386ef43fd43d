/*
 * Builds a nested DynamicQuery from one node of a data factory by recursive descent. Each node
 * first resolves its input nodes and wraps them as aliased subqueries, then attaches its own
 * output fields from the node maps. Every node is aliased by its Id in the 32-hex-digit "N"
 * format, so field keys of the form alias.column stay distinct across the whole tree.
 */
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// 把数据工厂的一个节点解析为查询模型（每个节点以其 Id 为别名）
/// </summary>
public class DataFactoryResolver
{
    private readonly DataFactory _dataFactory;
    private readonly Guid _nodeId;

    /// <summary>
    /// One resolver serves one starting node; Resolver builds the query for it.
    /// </summary>
    public DataFactoryResolver(DataFactory dataFactory, Guid nodeId)
    {
        _dataFactory = dataFactory;
        _nodeId = nodeId;
    }

    public DynamicQuery Resolver() => Resolve(_nodeId);

    /// <summary>
    /// A null or unknown id throws a user-facing error naming the id, so a Join or view node
    /// without an input node fails here.
    /// </summary>
    private DataNode Node(Guid? id) => _dataFactory.DataNodes.FirstOrDefault(a => a.Id == id)
                                      ?? throw new UserFriendlyException($"数据节点不存在：{id}");

    private static string Alias(Guid id) => id.ToString("N");

    /// <summary>
    /// Wraps a node's resolved query as a subquery that carries the node's alias, so outer levels
    /// reference its columns as alias.field.
    /// </summary>
    private DynamicQuery Source(Guid id) => new() { SubQuery = Resolve(id), Alias = Alias(id) };

    private DynamicQuery Resolve(Guid id)
    {
        var node = Node(id);
        DynamicQuery query;
        switch (node.DataNodeType)
        {
            // A table node reads its table directly, aliased by its own Id.
            case DataNodeType.Table:
                query = new DynamicQuery { TableName = node.TableName, Alias = Alias(node.Id) };
                break;
            // The left input becomes the base subquery and the right input is joined to it; each
            // key is prefixed with its input's alias, e.g. LeftField "OrderId" gives "<left
            // alias>.OrderId".
            case DataNodeType.Join:
                var left = Node(node.LeftNodeId);
                var right = Node(node.RightNodeId);
                query = Source(left.Id);
                query.Joins.Add(new DynamicJoin
                {
                    JoinConditionMethod = node.JoinConditionMethod,
                    Source = Source(right.Id),
                    LeftKey = Alias(left.Id) + "." + node.LeftField,
                    RightKey = Alias(right.Id) + "." + node.RightField
                });
                break;
            // Any type other than Table and Join just wraps its LeftNodeId input as a subquery.
            default:
                query = Source(Node(node.LeftNodeId).Id);
                break;
        }

        // Takes the maps whose DataNodeId is this node, in SortNo order; a null SourceNodeId falls
        // back to this node's own alias.
        query.Fields = _dataFactory.DataNodeMaps.Where(a => a.DataNodeId == id).OrderBy(a => a.SortNo)
            .Select(a => new DynamicField
            {
                Key = Alias(a.SourceNodeId ?? id) + "." + a.SourceField,
                Alias = a.TargetField.IsNullOrEmpty() ? a.SourceField : a.TargetField
            }).ToList();
        return query;
    }
}
