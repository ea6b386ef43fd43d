/*
 * Runs a stored procedure from the platform's catalogue on the data source of the module it
 * belongs to. The parameters are sorted by SortNo and bound as text, each cast to its declared
 * type. The CALL runs as a query, and the first returned row is matched by position with the
 * output parameters to give a dictionary keyed by parameter code.
 */
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataModule;
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.StoredProcedures;
using NpgsqlTypes;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.EntityFrameworkCore.DynamicSql;

/// <summary>
/// Calls a defined procedure in the data source of its data module; the output parameters come back by code.
/// </summary>
public class ExecSqlRepository : IExecSqlRepository, ITransientDependency
{
    private readonly DataSourceConnector _connector;
    private readonly IReadOnlyRepository<StoredProcedure, Guid> _procedureRepository;
    private readonly IReadOnlyRepository<DataTableModule, Guid> _moduleRepository;

    public ExecSqlRepository(DataSourceConnector connector, IReadOnlyRepository<StoredProcedure, Guid> procedureRepository,
        IReadOnlyRepository<DataTableModule, Guid> moduleRepository)
    {
        _connector = connector;
        _procedureRepository = procedureRepository;
        _moduleRepository = moduleRepository;
    }

    public async Task<Dictionary<string, object>> ExecStoredProcedure(string name, List<ParameterEto> parameters)
    {
        var procedure = await _procedureRepository.FirstOrDefaultAsync(a => a.Name == name)
                        ?? throw new Volo.Abp.Domain.Entities.EntityNotFoundException(typeof(StoredProcedure), name);
        var module = await _moduleRepository.GetAsync(procedure.DataModuleId);
        var builder = new PgSqlBuilder();
        var ordered = parameters.OrderBy(a => a.SortNo).ToList();
        // Values are sent as invariant-culture text (null stays null) and PostgreSQL casts them,
        // so 1.5 goes as "1.5" whatever the process culture. The Select is lazy, so its
        // placeholders are added while string.Join runs, before builder.Parameters is read.
        var arguments = ordered.Select(a => $"CAST({builder.Parameter(a.Value == null ? null : Convert.ToString(a.Value, System.Globalization.CultureInfo.InvariantCulture), NpgsqlDbType.Text)} AS {PgSqlBuilder.ColumnType(a.DataType, 0)})");
        var rows = await _connector.QueryAsync(module.DataSourceDefinitionId,
            $"CALL {PgSqlBuilder.QuoteKey(name)}({string.Join(", ", arguments)})", builder.Parameters);

        var outputs = ordered.Where(a => a.IsOutPut).ToList();
        var result = new Dictionary<string, object>();
        if (rows.Count == 0) return result;
        var values = rows[0].Values.ToList();
        // Outputs pair with row values by position: outputs Total and Msg with values 5 and "ok"
        // give Total = 5 and Msg = "ok". Whichever list is longer has its extras dropped.
        for (var i = 0; i < outputs.Count && i < values.Count; i++) result[outputs[i].Code] = values[i];
        return result;
    }
}
