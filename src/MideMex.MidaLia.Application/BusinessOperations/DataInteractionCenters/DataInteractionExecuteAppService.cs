
/*
 * Exposes a test entry point that runs the external API call identified by an id through
 * ExternalApiExecutor, passing null as the second argument.
 */
namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;

public class DataInteractionExecuteAppService: MidaLiaAppService,IDataInteractionExecuteAppService
{
    private readonly ExternalApiExecutor _externalApiExecutor;

    public DataInteractionExecuteAppService(ExternalApiExecutor externalApiExecutor)
    {
        _externalApiExecutor = externalApiExecutor;
    }
    public async Task Test(Guid id)
    {
        await _externalApiExecutor.ExecuteApiAsync(id, null);
    }
}
