/*
 * An empty IUserExpandStore, registered as a transient service.
 */
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.SystemBase.User;

public class UserExpandStore : IUserExpandStore, ITransientDependency
{
}
