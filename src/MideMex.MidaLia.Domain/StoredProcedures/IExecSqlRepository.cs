/*
 * Contract for running a named stored procedure and returning its output parameters.
 */
using MideMex.MidaLia.BusinessOperations.StoredProcedures;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 在存储过程所在的数据源中执行存储过程，返回输出参数（参数名 → 值）
/// </summary>
public interface IExecSqlRepository
{
    Task<Dictionary<string, object>> ExecStoredProcedure(string name, List<ParameterEto> parameters);
}
