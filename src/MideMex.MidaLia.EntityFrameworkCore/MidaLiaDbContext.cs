using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace MideMex.MidaLia.EntityFrameworkCore;

/// <summary>The platform's database: every entity of the domain and of ABP's modules (found by AbpDbContext).</summary>
public class MidaLiaDbContext : AbpDbContext<MidaLiaDbContext>
{
    public MidaLiaDbContext(DbContextOptions<MidaLiaDbContext> options, ICurrentTenant currentTenant, ICurrentUser currentUser, IDataFilter dataFilter)
        : base(options, currentTenant, currentUser, dataFilter)
    {
    }
}
