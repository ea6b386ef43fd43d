/*
 * Column types a data table field can declare; String is 0, the default value.
 */
namespace MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

/// <summary>
/// 字段数据类型
/// </summary>
public enum FieldDataType
{
    String = 0,
    Int = 1,
    Decimal = 2,
    DateTime = 3,
    Bool = 4,
    Guid = 5
}
