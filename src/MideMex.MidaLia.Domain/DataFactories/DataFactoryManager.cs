using MideMex.MidaLia.BusinessOperations.SchemaOperations;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// 把数据工厂的查询建为数据源中的视图
/// </summary>
public class DataFactoryManager : DomainService
{
    private readonly ISchemaOperationFactory _schemaOperation;

    public DataFactoryManager(ISchemaOperationFactory schemaOperation)
    {
        _schemaOperation = schemaOperation;
    }

    public Task CreateOrUpdateView(DataFactory dataFactory) =>
        _schemaOperation.CreateOrReplaceView(dataFactory.Code, dataFactory.DataFactoryQuery, dataFactory.DataSourceId);
}
