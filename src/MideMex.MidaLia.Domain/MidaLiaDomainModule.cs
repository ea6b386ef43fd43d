using Volo.Abp.Modularity;

namespace MideMex.MidaLia;

public class MidaLiaDomainModule : AbpModule
{
}
