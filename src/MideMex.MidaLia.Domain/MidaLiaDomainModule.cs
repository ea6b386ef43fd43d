/*
 * Registers domain-layer services by binding FileStorageOptions to the "FileStorage" configuration
 * section and adding the HTTP client factory.
 */
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.BusinessBase;
using Volo.Abp.Modularity;

namespace MideMex.MidaLia;

public class MidaLiaDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddOptions<FileStorageOptions>().BindConfiguration("FileStorage");
        context.Services.AddHttpClient();
    }
}
