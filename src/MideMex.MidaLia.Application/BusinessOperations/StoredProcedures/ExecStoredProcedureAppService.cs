/*
 * Runs a configured stored procedure by id with values supplied by the caller. The parameter list
 * comes from the stored definition, not the input. Each defined parameter takes its value by code
 * from input.Parameters, or the default when the code is absent, and carries its type, output flag
 * and sort number. An unknown id yields an empty dictionary instead of an error.
 */
using System.ComponentModel.DataAnnotations;
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using StoredProcedure = MideMex.MidaLia.BusinessDefinitions.StoredProcedures.StoredProcedure;

namespace MideMex.MidaLia.BusinessOperations.StoredProcedures;

public class ExecStoredProcedureAppService:MidaLiaAppService,IExecStoredProcedureAppService
{
    private readonly IReadOnlyRepository<StoredProcedure, Guid> _storedProcedureRepository;
    private readonly IExecSqlRepository _execSqlRepository;

    public ExecStoredProcedureAppService(IReadOnlyRepository<StoredProcedure, Guid> storedProcedureRepository,IExecSqlRepository execSqlRepository)
    {
        _storedProcedureRepository = storedProcedureRepository;
        _execSqlRepository = execSqlRepository;
    }
    public async Task<Dictionary<string,object>> ExecutionStoredProcedure(ExecProcedureDto input)
    {
        var storedProcedure = await _storedProcedureRepository.FirstOrDefaultAsync(it=>it.Id==input.Id);
        if (storedProcedure != null)
        {
            List<ParameterEto> parameter = new();
            foreach (var item in storedProcedure.Parameters)
            {
                // Input keys that match no defined parameter code are ignored.
                var value = input.Parameters.GetOrDefault(item.Code);
                parameter.Add(new ParameterEto()
                {
                    Code = item.Code,
                    DataType = item.ParameterType,
                    Value = value,
                    IsOutPut = item.IsOutPut,
                    SortNo = item.SortNo,
                });
            }
            // The procedure is invoked by its stored Name, not its id.
            return await _execSqlRepository.ExecStoredProcedure(storedProcedure.Name, parameter);
        }
        else
        {
            return new Dictionary<string, object>();
        }
    }
}
