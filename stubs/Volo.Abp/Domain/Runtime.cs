// Stand-in for the ABP framework: the current user and tenant (read from the sign-in cookie), GUIDs, the data filter,
// the unit of work, the in-process event bus, data seeding and exceptions.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp
{
    public class BusinessException : Exception
    {
        public string Code { get; set; }
        public string Details { get; set; }
        public BusinessException(string code = null, string message = null, string details = null, Exception innerException = null)
            : base(message ?? code, innerException)
        {
            Code = code;
            Details = details;
        }
    }

    public class UserFriendlyException : BusinessException
    {
        /// <summary>
        /// The logLevel argument is dropped here, while ABP's exception keeps it in a LogLevel
        /// property.
        /// </summary>
        public UserFriendlyException(string message, string code = null, string details = null, Exception innerException = null,
            Microsoft.Extensions.Logging.LogLevel logLevel = Microsoft.Extensions.Logging.LogLevel.Warning)
            : base(code, message, details, innerException) { }
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : Exception
    {
        public AbpAuthorizationException(string message = null) : base(message ?? "Authorization failed!") { }
    }
}

namespace Volo.Abp.Security.Claims
{
    public static class AbpClaimTypes
    {
        public const string UserId = ClaimTypes.NameIdentifier;
        public const string UserName = ClaimTypes.Name;
        public const string Role = ClaimTypes.Role;
        public const string TenantId = "tenantid";
    }
}

namespace Volo.Abp.Users
{
    using Volo.Abp.Security.Claims;

    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }
        Guid? Id { get; }
        string UserName { get; }
        Guid? TenantId { get; }
        string[] Roles { get; }
        bool IsInRole(string roleName);
    }

    public class CurrentUser : ICurrentUser, ITransientDependency
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        public CurrentUser(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        private ClaimsPrincipal Principal => _httpContextAccessor.HttpContext?.User;
        private string Find(string type) => Principal?.FindFirst(type)?.Value;

        public bool IsAuthenticated => Id.HasValue;
        public Guid? Id => Guid.TryParse(Find(AbpClaimTypes.UserId), out var id) ? id : null;
        public string UserName => Find(AbpClaimTypes.UserName);
        public Guid? TenantId => Guid.TryParse(Find(AbpClaimTypes.TenantId), out var id) ? id : null;
        public string[] Roles => Principal?.FindAll(AbpClaimTypes.Role).Select(c => c.Value).ToArray() ?? Array.Empty<string>();
        public bool IsInRole(string roleName) => Roles.Contains(roleName);
    }

    public static class CurrentUserExtensions
    {
        public static Guid GetId(this ICurrentUser currentUser) => currentUser.Id ?? throw new Volo.Abp.Authorization.AbpAuthorizationException("The user is not signed in.");
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }
        IDisposable Change(Guid? id, string name = null);
    }

    public class CurrentTenant : ICurrentTenant, ITransientDependency
    {
        private static readonly AsyncLocal<(bool Changed, Guid? Id)> Override = new();
        private readonly Volo.Abp.Users.ICurrentUser _currentUser;
        public CurrentTenant(Volo.Abp.Users.ICurrentUser currentUser) => _currentUser = currentUser;

        /// <summary>
        /// Without an active Change, the tenant comes only from the signed-in user's tenant claim;
        /// ABP can also resolve it from the query string, route, header or cookie.
        /// </summary>
        public Guid? Id => Override.Value.Changed ? Override.Value.Id : _currentUser.TenantId;

        public IDisposable Change(Guid? id, string name = null)
        {
            var previous = Override.Value;
            Override.Value = (true, id);
            return new DisposeAction(() => Override.Value = previous);
        }
    }
}

namespace Volo.Abp
{
    public class DisposeAction : IDisposable
    {
        private Action _action;
        public DisposeAction(Action action) => _action = action;
        public void Dispose() { _action?.Invoke(); _action = null; }
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator { Guid Create(); }
    public class SimpleGuidGenerator : IGuidGenerator, ISingletonDependency
    {
        /// <summary>
        /// ABP's SimpleGuidGenerator returns Guid.NewGuid(), while this one returns time-ordered
        /// version 7 GUIDs.
        /// </summary>
        public Guid Create() => Guid.CreateVersion7();
    }
}

namespace Volo.Abp.Data
{
    /// <summary>
    /// No Enable method, which ABP's IDataFilter has, so a filter can only be disabled for a scope.
    /// </summary>
    public interface IDataFilter
    {
        IDisposable Disable<TFilter>() where TFilter : class;
        bool IsEnabled<TFilter>() where TFilter : class;
    }

    public class DataFilter : IDataFilter, ISingletonDependency
    {
        private static readonly AsyncLocal<Dictionary<Type, bool>> States = new();

        public bool IsEnabled<TFilter>() where TFilter : class => States.Value == null || !States.Value.TryGetValue(typeof(TFilter), out var on) || on;
        public IDisposable Disable<TFilter>() where TFilter : class => Set(typeof(TFilter), false);

        private static IDisposable Set(Type filter, bool enabled)
        {
            var previous = States.Value;
            States.Value = new Dictionary<Type, bool>(previous ?? new Dictionary<Type, bool>()) { [filter] = enabled };
            return new DisposeAction(() => States.Value = previous);
        }
    }

    public class DataSeedContext
    {
        public Guid? TenantId { get; set; }
        public Dictionary<string, object> Properties { get; } = new();
        public DataSeedContext(Guid? tenantId = null) => TenantId = tenantId;
        public DataSeedContext WithProperty(string key, object value) { Properties[key] = value; return this; }
    }

    public interface IDataSeedContributor { Task SeedAsync(DataSeedContext context); }
    public interface IDataSeeder { Task SeedAsync(DataSeedContext context = null); }

    public class DataSeeder : IDataSeeder, ITransientDependency
    {
        private readonly IServiceProvider _serviceProvider;
        public DataSeeder(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public async Task SeedAsync(DataSeedContext context = null)
        {
            context ??= new DataSeedContext();
            using (_serviceProvider.GetRequiredService<Volo.Abp.MultiTenancy.ICurrentTenant>().Change(context.TenantId))
            {
                foreach (var contributor in _serviceProvider.GetServices<IDataSeedContributor>())
                    await contributor.SeedAsync(context);
                await _serviceProvider.GetRequiredService<DbContext>().SaveChangesAsync();
            }
        }
    }
}

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork
    {
        Task SaveChangesAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>One DbContext per request: its changes are the unit of work.</summary>
    public class UnitOfWork : IUnitOfWork, IScopedDependency
    {
        private readonly DbContext _dbContext;
        public UnitOfWork(DbContext dbContext) => _dbContext = dbContext;
        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => _dbContext.SaveChangesAsync(cancellationToken);
    }

    public interface IUnitOfWorkManager { IUnitOfWork Current { get; } }

    public class UnitOfWorkManager : IUnitOfWorkManager, IScopedDependency
    {
        public IUnitOfWork Current { get; }
        public UnitOfWorkManager(IUnitOfWork current) => Current = current;
    }

    /// <summary>
    /// An empty marker: ABP's attribute has IsTransactional, Timeout, IsolationLevel and IsDisabled
    /// options.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public class UnitOfWorkAttribute : Attribute
    {
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent> { Task HandleEventAsync(TEvent eventData); }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true) where TEvent : class;
    }

    /// <summary>Dispatches each event in process to the handlers registered for its type.</summary>
    public class LocalDistributedEventBus : IDistributedEventBus, ITransientDependency
    {
        private readonly IServiceProvider _serviceProvider;
        public LocalDistributedEventBus(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public async Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true) where TEvent : class
        {
            // Both flags are ignored and the handlers run at once; with onUnitOfWorkComplete true,
            // ABP waits until the unit of work completes, and useOutbox can send the event through
            // an outbox.
            foreach (var handler in _serviceProvider.GetServices<IDistributedEventHandler<TEvent>>())
                await handler.HandleEventAsync(eventData);
        }
    }
}
