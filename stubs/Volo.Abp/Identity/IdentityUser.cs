// Stand-in for the ABP framework (Volo.Abp.Identity): users, roles and their logins, kept in the application's DbContext.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Identity
{
    public class IdentityUser : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public virtual Guid? TenantId { get; protected set; }
        public virtual string UserName { get; protected internal set; }
        public virtual string NormalizedUserName { get; protected internal set; }
        public virtual string Name { get; set; }
        public virtual string Email { get; protected internal set; }
        public virtual string NormalizedEmail { get; protected internal set; }
        public virtual string PasswordHash { get; protected internal set; }
        public virtual string PhoneNumber { get; protected internal set; }
        public virtual bool IsActive { get; protected internal set; } = true;
        public virtual ICollection<IdentityUserRole> Roles { get; protected set; } = new List<IdentityUserRole>();
        public virtual ICollection<IdentityUserLogin> Logins { get; protected set; } = new List<IdentityUserLogin>();
        public virtual ICollection<IdentityUserOrganizationUnit> OrganizationUnits { get; protected set; } = new List<IdentityUserOrganizationUnit>();

        protected IdentityUser() { }

        /// <summary>
        /// This stub accepts a null userName or email and leaves the normalized value null. ABP's
        /// constructor checks both with Check.NotNull and throws, and it also sets a new security
        /// stamp.
        /// </summary>
        public IdentityUser(Guid id, string userName, string email, Guid? tenantId = null) : base(id)
        {
            TenantId = tenantId;
            SetUserName(userName);
            Email = email;
            NormalizedEmail = email?.ToUpperInvariant();
        }

        public void SetUserName(string userName)
        {
            UserName = userName;
            NormalizedUserName = userName?.ToUpperInvariant();
        }

        public void SetPasswordHash(string passwordHash) => PasswordHash = passwordHash;

        public void AddRole(Guid roleId)
        {
            if (Roles.All(r => r.RoleId != roleId)) Roles.Add(new IdentityUserRole(Id, roleId, TenantId));
        }

        public void AddLogin(Microsoft.AspNetCore.Identity.UserLoginInfo login)
            => Logins.Add(new IdentityUserLogin(Id, login.LoginProvider, login.ProviderKey, login.ProviderDisplayName, TenantId));

        public void RemoveLogin(string loginProvider, string providerKey)
            => Logins.RemoveAll(l => l.LoginProvider == loginProvider && l.ProviderKey == providerKey);

        public void AddOrganizationUnit(Guid organizationUnitId)
        {
            if (OrganizationUnits.All(o => o.OrganizationUnitId != organizationUnitId))
                OrganizationUnits.Add(new IdentityUserOrganizationUnit(Id, organizationUnitId, TenantId));
        }

        public void RemoveOrganizationUnit(Guid organizationUnitId) => OrganizationUnits.RemoveAll(o => o.OrganizationUnitId == organizationUnitId);
    }

    public class IdentityRole : AggregateRoot<Guid>, IMultiTenant
    {
        public virtual Guid? TenantId { get; protected set; }
        public virtual string Name { get; protected internal set; }
        public virtual string NormalizedName { get; protected internal set; }

        protected IdentityRole() { }

        /// <summary>
        /// This stub keeps a null name, while ABP's constructor throws for it.
        /// </summary>
        public IdentityRole(Guid id, string name, Guid? tenantId = null) : base(id)
        {
            TenantId = tenantId;
            ChangeName(name);
        }

        public void ChangeName(string name)
        {
            Name = name;
            NormalizedName = name?.ToUpperInvariant();
        }
    }

    public class IdentityUserRole : Entity, IMultiTenant
    {
        public virtual Guid? TenantId { get; protected set; }
        public virtual Guid UserId { get; protected set; }
        public virtual Guid RoleId { get; protected set; }

        protected IdentityUserRole() { }
        protected internal IdentityUserRole(Guid userId, Guid roleId, Guid? tenantId)
        {
            UserId = userId;
            RoleId = roleId;
            TenantId = tenantId;
        }

        public override object[] GetKeys() => new object[] { UserId, RoleId };
    }

    public class IdentityUserLogin : Entity, IMultiTenant
    {
        public virtual Guid? TenantId { get; protected set; }
        public virtual Guid UserId { get; protected set; }
        public virtual string LoginProvider { get; protected set; }
        public virtual string ProviderKey { get; protected set; }
        public virtual string ProviderDisplayName { get; protected set; }

        protected IdentityUserLogin() { }
        protected internal IdentityUserLogin(Guid userId, string loginProvider, string providerKey, string providerDisplayName, Guid? tenantId)
        {
            UserId = userId;
            LoginProvider = loginProvider;
            ProviderKey = providerKey;
            ProviderDisplayName = providerDisplayName;
            TenantId = tenantId;
        }

        public override object[] GetKeys() => new object[] { UserId, LoginProvider };
    }

    public class IdentityEntityConfiguration : IEntityTypeConfiguration<IdentityUser>, IEntityTypeConfiguration<IdentityUserRole>, IEntityTypeConfiguration<IdentityUserLogin>
    {
        public void Configure(EntityTypeBuilder<IdentityUser> b)
        {
            b.HasMany(u => u.Roles).WithOne().HasForeignKey(r => r.UserId);
            b.HasMany(u => u.Logins).WithOne().HasForeignKey(l => l.UserId);
            b.HasMany(u => u.OrganizationUnits).WithOne().HasForeignKey(o => o.UserId);
        }
        public void Configure(EntityTypeBuilder<IdentityUserRole> b) => b.HasKey(r => new { r.UserId, r.RoleId });
        public void Configure(EntityTypeBuilder<IdentityUserLogin> b) => b.HasKey(l => new { l.UserId, l.LoginProvider });
    }
}
