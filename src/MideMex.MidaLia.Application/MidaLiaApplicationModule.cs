/*
 * Declares the application module, its dependency on the domain and contracts modules and on ABP's
 * account, identity, tenant, permission, feature and setting application modules, and registers
 * object mappings.
 */
using Volo.Abp.Account;
using Volo.Abp.AutoMapper;
using Volo.Abp.FeatureManagement;
using Volo.Abp.Identity;
using Volo.Abp.Modularity;
using Volo.Abp.PermissionManagement;
using Volo.Abp.SettingManagement;
using Volo.Abp.TenantManagement;

namespace MideMex.MidaLia;

[DependsOn(
    typeof(MidaLiaDomainModule),
    typeof(MidaLiaApplicationContractsModule),
    typeof(AbpPermissionManagementApplicationModule),
    typeof(AbpFeatureManagementApplicationModule),
    typeof(AbpIdentityApplicationModule),
    typeof(AbpAccountApplicationModule),
    typeof(AbpTenantManagementApplicationModule),
    typeof(AbpSettingManagementApplicationModule)
)]
public class MidaLiaApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpAutoMapperOptions>(options =>
        {
            // AddMaps scans this module's assembly for AutoMapper profiles; validate: false skips
            // configuration validation, so unmapped members do not fail at startup.
            options.AddMaps<MidaLiaApplicationModule>(validate: false);
        });
    }
}
