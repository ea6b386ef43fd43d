// Stand-in for the ABP framework (Volo.Abp.Identity): organization units, a tree whose codes follow the parent's
// ("00001.00002"), with their roles and the users' memberships.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Identity
{
    public class OrganizationUnit : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public const int CodeUnitLength = 5;

        public virtual Guid? TenantId { get; protected set; }
        public virtual Guid? ParentId { get; internal set; }
        public virtual string Code { get; internal set; }
        public virtual string DisplayName { get; set; }
        public virtual ICollection<OrganizationUnitRole> Roles { get; protected set; } = new List<OrganizationUnitRole>();

        public OrganizationUnit() { }

        public static string CreateCode(int number) => number.ToString(new string('0', CodeUnitLength));

        public static string AppendCode(string parentCode, string childCode) => string.IsNullOrEmpty(parentCode) ? childCode : parentCode + "." + childCode;

        /// <summary>
        /// In this stub a code as long as parentCode throws, because Substring starts past the end.
        /// ABP returns null in that case.
        /// </summary>
        public static string GetRelativeCode(string code, string parentCode) => string.IsNullOrEmpty(parentCode) ? code : code.Substring(parentCode.Length + 1);

        public static string CalculateNextCode(string code)
        {
            var dot = code.LastIndexOf('.');
            return AppendCode(dot < 0 ? null : code[..dot], CreateCode(int.Parse(code[(dot + 1)..]) + 1));
        }

        public void AddRole(Guid roleId)
        {
            if (Roles.All(r => r.RoleId != roleId)) Roles.Add(new OrganizationUnitRole(roleId, Id, TenantId));
        }

        public void RemoveRole(Guid roleId) => Roles.RemoveAll(r => r.RoleId == roleId);
    }

    public class OrganizationUnitRole : Entity, IMultiTenant
    {
        public virtual Guid? TenantId { get; protected set; }
        public virtual Guid RoleId { get; protected set; }
        public virtual Guid OrganizationUnitId { get; protected set; }

        protected OrganizationUnitRole() { }
        protected internal OrganizationUnitRole(Guid roleId, Guid organizationUnitId, Guid? tenantId)
        {
            RoleId = roleId;
            OrganizationUnitId = organizationUnitId;
            TenantId = tenantId;
        }

        public override object[] GetKeys() => new object[] { OrganizationUnitId, RoleId };
    }

    public class IdentityUserOrganizationUnit : Entity, IMultiTenant
    {
        public virtual Guid? TenantId { get; protected set; }
        public virtual Guid UserId { get; protected set; }
        public virtual Guid OrganizationUnitId { get; protected set; }

        protected IdentityUserOrganizationUnit() { }
        protected internal IdentityUserOrganizationUnit(Guid userId, Guid organizationUnitId, Guid? tenantId)
        {
            UserId = userId;
            OrganizationUnitId = organizationUnitId;
            TenantId = tenantId;
        }

        public override object[] GetKeys() => new object[] { UserId, OrganizationUnitId };
    }

    public class OrganizationUnitEntityConfiguration : IEntityTypeConfiguration<OrganizationUnit>, IEntityTypeConfiguration<OrganizationUnitRole>, IEntityTypeConfiguration<IdentityUserOrganizationUnit>
    {
        public void Configure(EntityTypeBuilder<OrganizationUnit> b) => b.HasMany(o => o.Roles).WithOne().HasForeignKey(r => r.OrganizationUnitId);
        public void Configure(EntityTypeBuilder<OrganizationUnitRole> b) => b.HasKey(r => new { r.OrganizationUnitId, r.RoleId });
        public void Configure(EntityTypeBuilder<IdentityUserOrganizationUnit> b) => b.HasKey(o => new { o.UserId, o.OrganizationUnitId });
    }
}
