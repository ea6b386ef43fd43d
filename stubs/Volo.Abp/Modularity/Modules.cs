// Stand-in for the ABP framework (Volo.Abp.Modularity): modules, [DependsOn], ConfigureServices and the start of the application.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependsOnAttribute : Attribute
    {
        public Type[] DependedTypes { get; }
        public DependsOnAttribute(params Type[] dependedTypes) => DependedTypes = dependedTypes ?? Type.EmptyTypes;
    }

    public class ServiceConfigurationContext
    {
        public IServiceCollection Services { get; }
        public ServiceConfigurationContext(IServiceCollection services) => Services = services;
    }

    public abstract class AbpModule
    {
        protected internal ServiceConfigurationContext ServiceConfigurationContext { get; internal set; }
        public virtual void ConfigureServices(ServiceConfigurationContext context) { }
        public virtual Task OnApplicationInitializationAsync(ApplicationInitializationContext context) => Task.CompletedTask;

        protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
            => ServiceConfigurationContext.Services.Configure(configureOptions);
    }

    public class ApplicationInitializationContext
    {
        public IServiceProvider ServiceProvider { get; }
        public IApplicationBuilder App { get; }
        public ApplicationInitializationContext(IServiceProvider serviceProvider, IApplicationBuilder app)
        {
            ServiceProvider = serviceProvider;
            App = app;
        }
        public IApplicationBuilder GetApplicationBuilder() => App;
    }

    public class AbpModuleList
    {
        public List<AbpModule> Modules { get; } = new();

        public static List<Type> Sort(Type startup)
        {
            var result = new List<Type>();
            void Visit(Type type)
            {
                if (result.Contains(type)) return;
                foreach (var attr in type.GetCustomAttributes<DependsOnAttribute>())
                    foreach (var dep in attr.DependedTypes) Visit(dep);
                result.Add(type);
            }
            Visit(startup);
            return result;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using Microsoft.AspNetCore.Builder;
    using Volo.Abp.Modularity;

    public static class AbpApplicationExtensions
    {
        public static async Task AddApplicationAsync<TStartupModule>(this WebApplicationBuilder builder) where TStartupModule : AbpModule
        {
            var services = builder.Services;
            services.AddSingleton(builder.Configuration);
            var list = new AbpModuleList();
            var context = new ServiceConfigurationContext(services);
            foreach (var type in AbpModuleList.Sort(typeof(TStartupModule)))
            {
                var module = (AbpModule)Activator.CreateInstance(type);
                module.ServiceConfigurationContext = context;
                list.Modules.Add(module);
            }
            services.AddSingleton(list);
            foreach (var assembly in list.Modules.Select(m => m.GetType().Assembly).Distinct())
                services.AddConventionalServices(assembly);
            // Only ConfigureServices runs in this stub. ABP also runs PreConfigureServices before
            // it and PostConfigureServices after it for every module.
            foreach (var module in list.Modules) module.ConfigureServices(context);
        }

        public static async Task InitializeApplicationAsync(this WebApplication app)
        {
            var context = new ApplicationInitializationContext(app.Services, app);
            // Only OnApplicationInitializationAsync runs in this stub. ABP also calls the pre- and
            // post-initialization hooks of every module around it.
            foreach (var module in app.Services.GetRequiredService<AbpModuleList>().Modules)
                await module.OnApplicationInitializationAsync(context);
        }
    }
}
