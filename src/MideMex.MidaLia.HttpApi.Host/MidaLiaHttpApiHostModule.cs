using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.EntityFrameworkCore;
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
    }

    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        using (var scope = context.ServiceProvider.CreateScope())
        {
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
