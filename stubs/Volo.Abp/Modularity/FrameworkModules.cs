// Stand-in for the ABP framework: the ABP module classes that the application's modules depend on.
using Volo.Abp.Modularity;

namespace Volo.Abp.Account { public class AbpAccountApplicationModule : AbpModule { } }
namespace Volo.Abp.FeatureManagement { public class AbpFeatureManagementApplicationModule : AbpModule { } }
namespace Volo.Abp.PermissionManagement { public class AbpPermissionManagementApplicationModule : AbpModule { } }
namespace Volo.Abp.SettingManagement { public class AbpSettingManagementApplicationModule : AbpModule { } }
namespace Volo.Abp.TenantManagement { public class AbpTenantManagementApplicationModule : AbpModule { } }
