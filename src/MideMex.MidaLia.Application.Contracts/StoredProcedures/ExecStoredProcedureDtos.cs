/*
 * Stored procedure execution: a request names a procedure definition by Id and gives values keyed
 * by parameter code, and ExecParameterDto holds one parameter's code, type, value, output flag and
 * order.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.StoredProcedures;

/// <summary>执行存储过程：过程定义 Id 与参数值（参数编码 → 值）</summary>
public class ExecProcedureDto
{
    public Guid Id { get; set; }
    public Dictionary<string, object> Parameters { get; set; } = new();
}

public class ExecParameterDto
{
    public string Code { get; set; }
    public FieldDataType DataType { get; set; }
    public object Value { get; set; }
    public bool IsOutPut { get; set; }
    public int SortNo { get; set; }
}

public interface IExecStoredProcedureAppService : IApplicationService
{
}
