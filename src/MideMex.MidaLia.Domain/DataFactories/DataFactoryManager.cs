/*
 * Creates or replaces the database view for a data factory, using the factory's Code as the view
 * name, its stored DataFactoryQuery and its DataSourceId.
 */
using MideMex.MidaLia.BusinessOperations.SchemaOperations;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// 把数据工厂的查询建为数据源中的视图
/// </summary>
public class DataFactoryManager : DomainService
{
    private readonly ISchemaOperationFactory _schemaOperationFactory;

    public DataFactoryManager(ISchemaOperationFactory schemaOperationFactory)
    {
        _schemaOperationFactory = schemaOperationFactory;
    }

    /// <summary>
    /// Uses the query already stored on the factory, so DataFactoryQuery has to be resolved and
    /// assigned before this is called.
    /// </summary>
    public Task CreateOrUpdateView(DataFactory dataFactory) =>
        _schemaOperationFactory.CreateOrReplaceView(dataFactory.Code, dataFactory.DataFactoryQuery, dataFactory.DataSourceId);
}
