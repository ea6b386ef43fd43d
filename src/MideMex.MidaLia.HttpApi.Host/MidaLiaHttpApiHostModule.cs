/*
 * Sets up the web host: MVC controllers, the Quartz scheduler and the job starter. At
 * initialization it creates and seeds the database, then adds routing, authentication and
 * authorization.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;
using MideMex.MidaLia.EntityFrameworkCore;
using Quartz;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Data;
using Volo.Abp.Modularity;

namespace MideMex.MidaLia;

[DependsOn(typeof(MidaLiaApplicationModule), typeof(MidaLiaEntityFrameworkCoreModule))]
public class MidaLiaHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAbpMvc(typeof(MidaLiaHttpApiHostModule).Assembly);
        context.Services.AddQuartz();
        // On shutdown the host waits for running jobs to finish.
        context.Services.AddQuartzHostedService(options => options.WaitForJobsToComplete = true);
        // Hosted services start in registration order once the host runs, after
        // InitializeApplicationAsync, so the database exists by the time the starter reads jobs.
        context.Services.AddHostedService<ScheduledJobsStarter>();
    }

    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        using (var scope = context.ServiceProvider.CreateScope())
        {
            // EnsureCreated builds the schema from the model only when the database has no tables
            // yet; an existing schema is left as it is.
            await scope.ServiceProvider.GetRequiredService<MidaLiaDbContext>().Database.EnsureCreatedAsync();
            await scope.ServiceProvider.GetRequiredService<IDataSeeder>().SeedAsync();
        }

        var app = context.GetApplicationBuilder();
        app.UseRouting();
        app.UseAuthentication();
        app.UseAuthorization();
        ((WebApplication)app).MapControllers();
    }
}
