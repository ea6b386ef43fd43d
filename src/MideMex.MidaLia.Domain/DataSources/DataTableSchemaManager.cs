/*
 * Brings the physical table in a data source in line with a DataTableDefinition by handing its
 * Code, fields and DataSourceId to the schema operation factory.
 */
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.SchemaOperations;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 使数据源数据库中的物理表与数据表定义一致
/// </summary>
public class DataTableSchemaManager : DomainService
{
    private readonly ISchemaOperationFactory _schemaOperationFactory;

    public DataTableSchemaManager(ISchemaOperationFactory schemaOperationFactory)
    {
        _schemaOperationFactory = schemaOperationFactory;
    }

    public async Task CompareTables(DataTableDefinition table)
    {
        // Data views have no physical table, so nothing is compared for them.
        if (table.IsDataView) return;
        await _schemaOperationFactory.CompareTable(table.Code, table.DataTableFields, table.DataSourceId);
    }
}
