namespace MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

/// <summary>
/// 数据库类型
/// </summary>
public enum DataBaseType
{
    PostgreSQL = 0
}
