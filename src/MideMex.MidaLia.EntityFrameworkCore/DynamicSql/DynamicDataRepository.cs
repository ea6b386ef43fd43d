/*
 * Answers dynamic data reads and writes by turning a DynamicQuery or DynamicCommand into
 * PostgreSQL text with PgSqlBuilder and running it through DataSourceConnector. Table-based reads
 * first load the DataTableDefinition to get the table code and its data source. Every SQL text
 * gets its own builder, so each statement is paired with its own Parameters list.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataDashboards;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.EntityFrameworkCore.DynamicSql;

/// <summary>
/// Reads dynamic data through the query model, from a data source or from a defined table's data source.
/// </summary>
public class DynamicDataRepository : IDynamicDataRepository, IDynamicRepository, IDashboardDataRepository, ITransientDependency
{
    private readonly DataSourceConnector _connector;
    private readonly IReadOnlyRepository<DataTableDefinition, Guid> _tableRepository;

    public DynamicDataRepository(DataSourceConnector connector, IReadOnlyRepository<DataTableDefinition, Guid> tableRepository)
    {
        _connector = connector;
        _tableRepository = tableRepository;
    }

    public async Task<DynamicDataPage> GetAllAsync(DynamicQuery query, Guid dataSourceId)
    {
        // The count and the page run as two separate queries on two connections, each with its own
        // builder.
        var countBuilder = new PgSqlBuilder();
        var countRows = await _connector.QueryAsync(dataSourceId, countBuilder.Count(query), countBuilder.Parameters);
        // Reads the first row's "count" column as long, so the count query must return one row.
        return new DynamicDataPage
        {
            TotalCount = countRows[0].GetValue<long>("count"),
            DataItems = await ListAsync(query, dataSourceId)
        };
    }

    /// <summary>
    /// Insert, update and delete also run through the reading path; any rows they return are
    /// dropped, and the call completes as a plain Task.
    /// </summary>
    public Task InsertData(DynamicCommand command, Guid dataSourceId) => ExecuteAsync(dataSourceId, b => b.Insert(command));

    public Task UpdateData(DynamicCommand command, Guid dataSourceId) => ExecuteAsync(dataSourceId, b => b.Update(command));

    public Task DeleteData(DynamicCommand command, Guid dataSourceId) => ExecuteAsync(dataSourceId, b => b.Delete(command));

    public async Task<List<DynamicData>> GetDynamicDataAsync(Guid tableId, List<string> fields, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount)
    {
        var table = await _tableRepository.GetAsync(tableId);
        return await ListAsync(TableQuery(table, fields, filterConditions, sorting, skipCount, maxResultCount), table.DataSourceId);
    }

    public List<DynamicData> GetList(string tableCode, List<string> fields, List<SortingItem> sorting, int skipCount, int maxResultCount)
    {
        // Blocks on the async calls and applies no filter. An unknown table code fails at the
        // table lookup.
        var table = _tableRepository.GetAsync(a => a.Code == tableCode).GetAwaiter().GetResult();
        return ListAsync(TableQuery(table, fields, new List<FilterCondition>(), sorting, skipCount, maxResultCount), table.DataSourceId)
            .GetAwaiter().GetResult();
    }

    /// <summary>
    /// Null lists become empty lists. The table's Code serves as the SQL table name, and each field
    /// name becomes a DynamicField carrying only Key.
    /// </summary>
    private static DynamicQuery TableQuery(DataTableDefinition table, List<string> fields, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount) => new()
    {
        TableName = table.Code,
        Fields = (fields ?? new List<string>()).Select(a => new DynamicField { Key = a }).ToList(),
        FilterConditions = filterConditions ?? new List<FilterCondition>(),
        Sorting = sorting ?? new List<SortingItem>(),
        SkipCount = skipCount,
        MaxResultCount = maxResultCount
    };

    private Task<List<DynamicData>> ListAsync(DynamicQuery query, Guid dataSourceId) => ExecuteAsync(dataSourceId, b => b.Select(query));

    private Task<List<DynamicData>> ExecuteAsync(Guid dataSourceId, Func<PgSqlBuilder, string> sql)
    {
        var builder = new PgSqlBuilder();
        // C# evaluates arguments left to right, so sql(builder) runs before builder.Parameters is
        // read. Whatever building adds to Parameters is therefore in place when the list is
        // passed.
        return _connector.QueryAsync(dataSourceId, sql(builder), builder.Parameters);
    }
}
