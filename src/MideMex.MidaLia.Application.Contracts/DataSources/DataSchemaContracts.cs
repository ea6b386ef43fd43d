/*
 * Declares two member-less service interfaces, using block-scoped namespaces so that one file can
 * hold both.
 */
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources
{
    public interface IDataSchemaAppService : IApplicationService
    {
    }
}

namespace MideMex.MidaLia.DynamicDataTests
{
    public interface IDynamicDataTestAppService : IApplicationService
    {
    }
}
