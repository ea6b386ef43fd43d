/*
 * Registers the platform's EF Core context on Npgsql with the "Default" connection string, and
 * maps ABP's repository interfaces to EfCoreRepository.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace MideMex.MidaLia.EntityFrameworkCore;

[DependsOn(typeof(MidaLiaDomainModule))]
public class MidaLiaEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // DateTime values are written as they are (timestamp without time zone), as the domain uses DateTime.Now
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        // Split queries load each included collection with its own SQL instead of one joined
        // query.
        context.Services.AddDbContext<MidaLiaDbContext>((sp, options) =>
            options.UseNpgsql(sp.GetRequiredService<IConfiguration>().GetConnectionString("Default"),
                npgsql => npgsql.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery)));
        // A request for the base DbContext, such as the job runner's, gets the scope's
        // MidaLiaDbContext instance.
        context.Services.AddScoped<DbContext>(sp => sp.GetRequiredService<MidaLiaDbContext>());
        // Open generic mappings: each repository interface, with or without a key type, resolves
        // to EfCoreRepository with the same type arguments.
        context.Services.AddTransient(typeof(IRepository<>), typeof(EfCoreRepository<>));
        context.Services.AddTransient(typeof(IReadOnlyRepository<>), typeof(EfCoreRepository<>));
        context.Services.AddTransient(typeof(IRepository<,>), typeof(EfCoreRepository<,>));
        context.Services.AddTransient(typeof(IReadOnlyRepository<,>), typeof(EfCoreRepository<,>));
        context.Services.AddTransient(typeof(IBasicRepository<,>), typeof(EfCoreRepository<,>));
    }
}
