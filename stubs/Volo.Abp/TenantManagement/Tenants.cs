// Stand-in for the ABP framework (Volo.Abp.TenantManagement): tenants, their repository over the application's
// DbContext, the manager that creates them (refusing a name already taken) and the event of a created tenant.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace Volo.Abp.TenantManagement
{
    public class Tenant : FullAuditedAggregateRoot<Guid>
    {
        public virtual string Name { get; protected set; }
        public virtual string NormalizedName { get; protected set; }

        protected Tenant() { }
        protected internal Tenant(Guid id, string name, string normalizedName) : base(id)
        {
            Name = name;
            NormalizedName = normalizedName;
        }
    }

    public interface ITenantRepository : IBasicRepository<Tenant, Guid>
    {
        Task<Tenant> FindByNameAsync(string normalizedName, bool includeDetails = true, CancellationToken cancellationToken = default);
    }

    public class EfCoreTenantRepository : EfCoreRepository<Tenant, Guid>, ITenantRepository, ITransientDependency
    {
        public EfCoreTenantRepository(DbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// includeDetails is ignored here, unlike ABP's repository, which loads the tenant's
        /// connection strings when it is true; this stub's Tenant has no connection strings at all.
        /// </summary>
        public Task<Tenant> FindByNameAsync(string normalizedName, bool includeDetails = true, CancellationToken cancellationToken = default)
            => DbSet.FirstOrDefaultAsync(t => t.NormalizedName == normalizedName, cancellationToken);
    }

    public interface ITenantManager
    {
        Task<Tenant> CreateAsync(string name);
    }

    public class TenantManager : DomainService, ITenantManager
    {
        protected ITenantRepository TenantRepository { get; }
        public TenantManager(ITenantRepository tenantRepository) => TenantRepository = tenantRepository;

        public virtual async Task<Tenant> CreateAsync(string name)
        {
            var normalizedName = name.ToUpperInvariant();
            if (await TenantRepository.FindByNameAsync(normalizedName) != null)
                throw new BusinessException("Volo.Abp.TenantManagement:DuplicateTenantName", $"Tenant name already exists: {name}");
            return new Tenant(GuidGenerator.Create(), name, normalizedName);
        }
    }
}

namespace Volo.Abp.MultiTenancy
{
    public class TenantCreatedEto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new();
    }
}
