/*
 * ABP module for the contracts layer; DependsOn makes the domain module initialize before it.
 */
using Volo.Abp.Modularity;

namespace MideMex.MidaLia;

[DependsOn(typeof(MidaLiaDomainModule))]
public class MidaLiaApplicationContractsModule : AbpModule
{
}
