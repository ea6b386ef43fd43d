/*
 * Reads and changes the public schema of a PostgreSQL data source through DataSourceConnector.
 * Name lists come from information_schema, filtered by a substring match. Columns come from
 * pg_catalog by relation name and kind, and procedure parameters from
 * information_schema.parameters. CompareTable uses the column reader to choose between creating a
 * table and adding or retyping columns, and CreateOrReplaceView turns a DynamicQuery into a view.
 * Each method builds its own PgSqlBuilder, whose Parameter calls collect bind values in call
 * order.
 */
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.BusinessOperations.SchemaOperations;
using NpgsqlTypes;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.EntityFrameworkCore.DynamicSql;

/// <summary>
/// The schema of a data source's PostgreSQL database (schema public): its catalogue, its tables' columns and its views.
/// </summary>
public class SchemaOperationFactory : ISchemaOperationFactory, ITransientDependency
{
    private const string Columns =
        "SELECT a.attname AS \"Name\", format_type(a.atttypid, a.atttypmod) AS \"DataType\" FROM pg_attribute a " +
        "JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace " +
        "WHERE n.nspname = 'public' AND c.relkind = @p1 AND c.relname = @p0 AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum";

    private readonly DataSourceConnector _connector;

    public SchemaOperationFactory(DataSourceConnector connector)
    {
        _connector = connector;
    }

    public Task<List<string>> GetAllTables(string name, Guid dataSourceId) =>
        NamesAsync("SELECT table_name FROM information_schema.tables WHERE table_schema = 'public' AND table_type = 'BASE TABLE'", "table_name", name, dataSourceId);

    public Task<List<string>> GetAllViews(string name, Guid dataSourceId) =>
        NamesAsync("SELECT table_name FROM information_schema.views WHERE table_schema = 'public'", "table_name", name, dataSourceId);

    public Task<List<string>> GetAllProcedures(string name, Guid dataSourceId) =>
        NamesAsync("SELECT routine_name FROM information_schema.routines WHERE routine_schema = 'public' AND routine_type = 'PROCEDURE'", "routine_name", name, dataSourceId);

    public Task<List<FieldOperation>> GetTableFields(string name, Guid dataSourceId) => FieldsAsync(name, "r", dataSourceId);

    public Task<List<FieldOperation>> GetViewFields(string name, Guid dataSourceId) => FieldsAsync(name, "v", dataSourceId);

    public async Task<List<DefinitionParameter>> GetProcedureParameters(string name, Guid dataSourceId)
    {
        var builder = new PgSqlBuilder();
        var rows = await _connector.QueryAsync(dataSourceId,
            "SELECT p.parameter_name, p.data_type, p.parameter_mode, p.ordinal_position FROM information_schema.parameters p " +
            "JOIN information_schema.routines r ON r.specific_schema = p.specific_schema AND r.specific_name = p.specific_name " +
            $"WHERE r.routine_schema = 'public' AND r.routine_name = {builder.Parameter(name, NpgsqlDbType.Text)} ORDER BY p.ordinal_position",
            builder.Parameters);
        // Any mode other than IN, so OUT and INOUT alike, counts as output. Rows come in ordinal
        // order, which becomes SortNo.
        return rows.Select(a => new DefinitionParameter
        {
            Name = a.GetValue<string>("parameter_name"),
            DataType = a.GetValue<string>("data_type"),
            IsOutPut = a.GetValue<string>("parameter_mode") != "IN",
            SortNo = a.GetValue<int>("ordinal_position")
        }).ToList();
    }

    public async Task CompareTable(string tableName, List<DataTableField> fields, Guid dataSourceId)
    {
        var table = PgSqlBuilder.Quote(tableName);
        var columns = (await GetTableFields(tableName, dataSourceId)).ToDictionary(a => a.Name, a => a.DataType);
        var ordered = fields.OrderBy(a => a.SortNo).Select(a => (Column: PgSqlBuilder.Quote(a.Code), a.Code, Type: PgSqlBuilder.ColumnType(a.DataType, a.Length), Default: a.Code == "IsDeleted" ? " DEFAULT false" : "")).ToList();
        // No columns means there is no such table in public, so every field is created in SortNo
        // order, with Id as primary key and IsDeleted defaulting to false.
        if (columns.Count == 0)
        {
            await _connector.ExecuteAsync(dataSourceId, new[]
            {
                $"CREATE TABLE {table} ({string.Join(", ", ordered.Select(a => $"{a.Column} {a.Type}{a.Default}{(a.Code == "Id" ? " PRIMARY KEY" : "")}"))})"
            });
            return;
        }

        // Otherwise a statement is made only for a field that is missing (ADD COLUMN) or whose
        // type text differs from format_type's text (retyped with a USING cast). Columns not among
        // the fields stay, and if everything matches the statement list is empty.
        await _connector.ExecuteAsync(dataSourceId, ordered.Where(a => !columns.TryGetValue(a.Code, out var type) || type != a.Type)
            .Select(a => columns.ContainsKey(a.Code)
                ? $"ALTER TABLE {table} ALTER COLUMN {a.Column} TYPE {a.Type} USING CAST({a.Column} AS {a.Type})"
                : $"ALTER TABLE {table} ADD COLUMN {a.Column} {a.Type}{a.Default}"));
    }

    public async Task CreateOrReplaceView(string viewName, DynamicQuery query, Guid dataSourceId)
    {
        var builder = new PgSqlBuilder();
        var select = builder.Select(query);
        // Each filter value or paging bound becomes a bind parameter, which a view definition
        // cannot hold, so any collected parameter rejects the query.
        if (builder.Parameters.Count > 0) throw new UserFriendlyException("视图的查询不能带参数（过滤条件或分页）");
        var view = PgSqlBuilder.Quote(viewName);
        // Dropping first, instead of CREATE OR REPLACE, lets the view's columns be removed or
        // retyped, which PostgreSQL's replace does not allow.
        await _connector.ExecuteAsync(dataSourceId, new[] { $"DROP VIEW IF EXISTS {view}", $"CREATE VIEW {view} AS {select}" });
    }

    private async Task<List<string>> NamesAsync(string sql, string column, string name, Guid dataSourceId)
    {
        var builder = new PgSqlBuilder();
        // sql must end inside a WHERE clause, since the filter is appended with AND. The match is
        // a case-sensitive substring: "ord" becomes "%ord%" and matches "orders" and
        // "sales_order". An empty name lists everything, and a % or _ in the name acts as a
        // wildcard.
        var rows = await _connector.QueryAsync(dataSourceId,
            $"{sql} AND {column} LIKE {builder.Parameter("%" + name + "%", NpgsqlDbType.Text)} ORDER BY {column}", builder.Parameters);
        return rows.Select(a => a.GetValue<string>(column)).ToList();
    }

    private async Task<List<FieldOperation>> FieldsAsync(string name, string kind, Guid dataSourceId)
    {
        var builder = new PgSqlBuilder();
        // Call order sets the names: name becomes @p0 and kind @p1, as the Columns query expects.
        builder.Parameter(name, NpgsqlDbType.Text);
        builder.Parameter(kind);
        var rows = await _connector.QueryAsync(dataSourceId, Columns, builder.Parameters);
        return rows.Select(a => new FieldOperation { Name = a.GetValue<string>("Name"), DataType = a.GetValue<string>("DataType") }).ToList();
    }
}
