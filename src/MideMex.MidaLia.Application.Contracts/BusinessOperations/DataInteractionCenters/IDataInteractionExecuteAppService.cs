/*
 * Exposes one operation that takes a single id and returns no data.
 */
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;

public interface IDataInteractionExecuteAppService : IApplicationService
{
    /// <summary>
    /// 试调外部接口
    /// </summary>
    Task Test(Guid id);
}
