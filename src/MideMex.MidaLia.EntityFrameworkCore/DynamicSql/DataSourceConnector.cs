/*
 * Opens Npgsql connections to the PostgreSQL database described by a DataSourceDefinition and runs
 * SQL on them. QueryAsync reads rows into DynamicData, and ExecuteAsync runs several statements
 * inside one transaction. Each call opens and disposes its own connection, except OpenAsync, which
 * hands the open connection to the caller.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataBase;
using Npgsql;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.EntityFrameworkCore.DynamicSql;

/// <summary>
/// Runs SQL in the database that a DataSourceDefinition names.
/// </summary>
public class DataSourceConnector : ITransientDependency
{
    private readonly IReadOnlyRepository<DataSourceDefinition, Guid> _dataSourceRepository;

    public DataSourceConnector(IReadOnlyRepository<DataSourceDefinition, Guid> dataSourceRepository)
    {
        _dataSourceRepository = dataSourceRepository;
    }

    public async Task<NpgsqlConnection> OpenAsync(Guid dataSourceId)
    {
        var source = await _dataSourceRepository.GetAsync(dataSourceId);
        // The connection string is built only from the definition's host, port, database, user
        // name and password.
        var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
        {
            Host = source.ServerAddress, Port = source.Port, Database = source.DataBaseName,
            Username = source.UserName, Password = source.Password
        }.ConnectionString);
        await connection.OpenAsync();
        // The caller owns the returned connection and must dispose it.
        return connection;
    }

    public async Task<List<DynamicData>> QueryAsync(Guid dataSourceId, string sql, IEnumerable<NpgsqlParameter> parameters = null)
    {
        await using var connection = await OpenAsync(dataSourceId);
        await using var command = new NpgsqlCommand(sql, connection);
        if (parameters != null) command.Parameters.AddRange(parameters.ToArray());
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<DynamicData>();
        while (await reader.ReadAsync())
        {
            var row = new DynamicData();
            for (var i = 0; i < reader.FieldCount; i++)
                row.SetValue(reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i));
            rows.Add(row);
        }

        return rows;
    }

    /// <summary>Runs the statements in one transaction.</summary>
    public async Task ExecuteAsync(Guid dataSourceId, IEnumerable<string> statements)
    {
        await using var connection = await OpenAsync(dataSourceId);
        // If a statement throws, CommitAsync is never reached and disposing the uncommitted
        // transaction rolls back the statements already run.
        await using var transaction = await connection.BeginTransactionAsync();
        foreach (var sql in statements)
        {
            await using var command = new NpgsqlCommand(sql, connection, transaction);
            await command.ExecuteNonQueryAsync();
        }
        await transaction.CommitAsync();
    }
}
