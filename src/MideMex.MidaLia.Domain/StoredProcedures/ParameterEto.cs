/*
 * One stored-procedure argument passed to ExecStoredProcedure, with its name in Code and its
 * position in SortNo.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessOperations.StoredProcedures;

/// <summary>
/// 执行存储过程的一个参数
/// </summary>
public class ParameterEto
{
    public string Code { get; set; }

    public FieldDataType DataType { get; set; }

    public object Value { get; set; }

    public bool IsOutPut { get; set; }

    public int SortNo { get; set; }
}
