/*
 * Kinds of data factory node; the resolver handles every value other than Table and Join the way
 * it handles ViewNode.
 */
namespace MideMex.MidaLia.SystemDictionaries.DataFactories;

/// <summary>
/// 数据节点类型
/// </summary>
public enum DataNodeType
{
    Table = 0,
    Join = 1,
    ViewNode = 2
}
