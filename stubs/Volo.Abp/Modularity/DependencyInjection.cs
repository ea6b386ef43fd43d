// Stand-in for the ABP framework (Volo.Abp.DependencyInjection): conventional registration and the lazy service provider.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Volo.Abp.DependencyInjection
{
    public interface ITransientDependency { }
    public interface IScopedDependency { }
    public interface ISingletonDependency { }

    public interface IAbpLazyServiceProvider
    {
        T LazyGetRequiredService<T>();
        T LazyGetService<T>();
    }

    public class AbpLazyServiceProvider : IAbpLazyServiceProvider
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly Dictionary<Type, object> _cache = new();
        public AbpLazyServiceProvider(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public object LazyGetRequiredService(Type serviceType)
        {
            if (!_cache.TryGetValue(serviceType, out var service))
                _cache[serviceType] = service = _serviceProvider.GetRequiredService(serviceType);
            return service;
        }
        public T LazyGetRequiredService<T>() => (T)LazyGetRequiredService(typeof(T));
        public T LazyGetService<T>()
        {
            if (!_cache.TryGetValue(typeof(T), out var service))
                _cache[typeof(T)] = service = _serviceProvider.GetService<T>();
            return (T)service;
        }
    }

    /// <summary>Classes whose base members (ObjectMapper, CurrentUser, …) come from the lazy service provider.</summary>
    public interface IHasLazyServiceProvider
    {
        IAbpLazyServiceProvider LazyServiceProvider { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using Volo.Abp.Application.Services;
    using Volo.Abp.DependencyInjection;
    using Volo.Abp.Domain.Services;

    public static class AbpConventionalRegistrationExtensions
    {
        private static readonly Type[] Markers = { typeof(ITransientDependency), typeof(IScopedDependency), typeof(ISingletonDependency), typeof(IHasLazyServiceProvider), typeof(IDisposable) };

        public static void AddConventionalServices(this IServiceCollection services, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition || type.IsNested && !type.IsNestedPublic) continue;
                ServiceLifetime lifetime;
                if (typeof(ISingletonDependency).IsAssignableFrom(type)) lifetime = ServiceLifetime.Singleton;
                else if (typeof(IScopedDependency).IsAssignableFrom(type)) lifetime = ServiceLifetime.Scoped;
                else if (typeof(ITransientDependency).IsAssignableFrom(type) || typeof(IApplicationService).IsAssignableFrom(type) || typeof(IDomainService).IsAssignableFrom(type)) lifetime = ServiceLifetime.Transient;
                else continue;

                if (typeof(IHasLazyServiceProvider).IsAssignableFrom(type))
                    services.Add(new ServiceDescriptor(type, sp =>
                    {
                        var instance = ActivatorUtilities.CreateInstance(sp, type);
                        ((IHasLazyServiceProvider)instance).LazyServiceProvider = new AbpLazyServiceProvider(sp);
                        return instance;
                    }, lifetime));
                else
                    services.Add(new ServiceDescriptor(type, type, lifetime));

                // This stub exposes every interface outside System namespaces and the markers.
                // ABP's default convention exposes the class itself and only the interfaces whose
                // names match the class name, such as IFoo for Foo, unless [ExposeServices] says
                // otherwise.
                foreach (var contract in type.GetInterfaces().Where(i => !Markers.Contains(i) && !i.IsGenericTypeDefinition && i.Namespace != null && !i.Namespace.StartsWith("System")))
                {
                    if (contract.ContainsGenericParameters) continue;
                    services.Add(new ServiceDescriptor(contract, sp => sp.GetRequiredService(type), lifetime));
                }
            }
        }
    }
}
