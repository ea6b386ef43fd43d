// Stand-in for the ABP framework (Volo.Abp.Identity): the user, role and organization unit managers and repositories
// over the application's DbContext, the DTOs of the Identity application module and its object maps.
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Modularity;

namespace Volo.Abp.Identity
{
    public interface IIdentityUserRepository : IBasicRepository<IdentityUser, Guid>
    {
        Task<List<IdentityUser>> GetListByIdsAsync(IEnumerable<Guid> ids, bool includeDetails = false, CancellationToken cancellationToken = default);
    }

    public interface IIdentityRoleRepository : IBasicRepository<IdentityRole, Guid>
    {
        Task<List<IdentityRole>> GetListAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);
    }

    public interface IOrganizationUnitRepository : IBasicRepository<OrganizationUnit, Guid>
    {
        Task<List<OrganizationUnit>> GetChildrenAsync(Guid? parentId, bool includeDetails = false, CancellationToken cancellationToken = default);
        Task<List<OrganizationUnit>> GetAllChildrenWithParentCodeAsync(string code, Guid? parentId, bool includeDetails = false, CancellationToken cancellationToken = default);
    }

    public class EfCoreIdentityUserRepository : EfCoreRepository<IdentityUser, Guid>, IIdentityUserRepository, ITransientDependency
    {
        public EfCoreIdentityUserRepository(DbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// In this stub includeDetails is ignored, so only the user rows load. ABP's repository
        /// also loads the user's navigation collections when it is true.
        /// </summary>
        public Task<List<IdentityUser>> GetListByIdsAsync(IEnumerable<Guid> ids, bool includeDetails = false, CancellationToken cancellationToken = default)
            => DbSet.Where(u => ids.Contains(u.Id)).ToListAsync(cancellationToken);
    }

    public class EfCoreIdentityRoleRepository : EfCoreRepository<IdentityRole, Guid>, IIdentityRoleRepository, ITransientDependency
    {
        public EfCoreIdentityRoleRepository(DbContext dbContext) : base(dbContext) { }

        public Task<List<IdentityRole>> GetListAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default)
            => DbSet.Where(r => ids.Contains(r.Id)).ToListAsync(cancellationToken);
    }

    public class EfCoreOrganizationUnitRepository : EfCoreRepository<OrganizationUnit, Guid>, IOrganizationUnitRepository, ITransientDependency
    {
        public EfCoreOrganizationUnitRepository(DbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// As in the user repository, includeDetails has no effect in this stub, though ABP honours
        /// it here as well.
        /// </summary>
        public Task<List<OrganizationUnit>> GetChildrenAsync(Guid? parentId, bool includeDetails = false, CancellationToken cancellationToken = default)
            => DbSet.Where(o => o.ParentId == parentId).OrderBy(o => o.Code).ToListAsync(cancellationToken);

        public Task<List<OrganizationUnit>> GetAllChildrenWithParentCodeAsync(string code, Guid? parentId, bool includeDetails = false, CancellationToken cancellationToken = default)
            => DbSet.Where(o => o.Code.StartsWith(code) && o.Id != parentId).ToListAsync(cancellationToken);
    }

    public class IdentityUserManager : DomainService
    {
        protected IIdentityUserRepository UserRepository { get; }
        protected IIdentityRoleRepository RoleRepository { get; }
        protected IOrganizationUnitRepository OrganizationUnitRepository { get; }

        public IdentityUserManager(IIdentityUserRepository userRepository, IIdentityRoleRepository roleRepository, IOrganizationUnitRepository organizationUnitRepository)
        {
            UserRepository = userRepository;
            RoleRepository = roleRepository;
            OrganizationUnitRepository = organizationUnitRepository;
        }

        public virtual Task<IdentityUser> GetByIdAsync(Guid id) => UserRepository.GetAsync(id);

        public virtual Task<IdentityUser> FindByNameAsync(string userName)
            => UserRepository.FindAsync(u => u.NormalizedUserName == userName.ToUpperInvariant());

        /// <summary>
        /// This stub always returns Success and runs no checks. ABP's manager, built on ASP.NET
        /// Core Identity's UserManager, runs the password and user validators, so a weak password
        /// or a taken user name gives a failed result.
        /// </summary>
        public virtual async Task<IdentityResult> CreateAsync(IdentityUser user, string password)
        {
            user.SetPasswordHash(new PasswordHasher<IdentityUser>().HashPassword(user, password));
            await UserRepository.InsertAsync(user);
            return IdentityResult.Success;
        }

        /// <summary>
        /// This stub always returns Success, and the user is changed but not saved. UserManager in
        /// ASP.NET Core Identity returns a failed result when the user already has the role, and
        /// updates the user in the store.
        /// </summary>
        public virtual async Task<IdentityResult> AddToRoleAsync(IdentityUser user, string role)
        {
            user.AddRole((await RoleRepository.GetAsync(r => r.NormalizedName == role.ToUpperInvariant())).Id);
            return IdentityResult.Success;
        }

        public virtual async Task<IList<string>> GetRolesAsync(IdentityUser user)
            => (await RoleRepository.GetListAsync(user.Roles.Select(r => r.RoleId).ToList())).Select(r => r.Name).ToList();

        public virtual async Task<List<IdentityUser>> GetUsersInOrganizationUnitAsync(OrganizationUnit organizationUnit, bool includeChildren = false)
        {
            var ids = includeChildren
                ? (await OrganizationUnitRepository.GetAllChildrenWithParentCodeAsync(organizationUnit.Code, null)).Select(o => o.Id).ToList()
                : new List<Guid> { organizationUnit.Id };
            return await UserRepository.GetListAsync(u => u.OrganizationUnits.Any(o => ids.Contains(o.OrganizationUnitId)));
        }

        public virtual async Task AddToOrganizationUnitAsync(Guid userId, Guid ouId)
            => (await UserRepository.GetAsync(userId)).AddOrganizationUnit((await OrganizationUnitRepository.GetAsync(ouId)).Id);

        public virtual async Task RemoveFromOrganizationUnitAsync(Guid userId, Guid ouId)
            => (await UserRepository.GetAsync(userId)).RemoveOrganizationUnit(ouId);
    }

    public class IdentityRoleManager : DomainService
    {
        protected IIdentityRoleRepository RoleRepository { get; }
        public IdentityRoleManager(IIdentityRoleRepository roleRepository) => RoleRepository = roleRepository;

        public virtual Task<IdentityRole> FindByNameAsync(string roleName)
            => RoleRepository.FindAsync(r => r.NormalizedName == roleName.ToUpperInvariant());
    }

    public class OrganizationUnitManager : DomainService
    {
        protected IOrganizationUnitRepository OrganizationUnitRepository { get; }
        protected IRepository<IdentityUserOrganizationUnit> UserOrganizationUnitRepository { get; }

        public OrganizationUnitManager(IOrganizationUnitRepository organizationUnitRepository, IRepository<IdentityUserOrganizationUnit> userOrganizationUnitRepository)
        {
            OrganizationUnitRepository = organizationUnitRepository;
            UserOrganizationUnitRepository = userOrganizationUnitRepository;
        }

        public virtual async Task CreateAsync(OrganizationUnit organizationUnit)
        {
            organizationUnit.Code = await GetNextChildCodeAsync(organizationUnit.ParentId);
            await OrganizationUnitRepository.InsertAsync(organizationUnit);
        }

        public virtual Task UpdateAsync(OrganizationUnit organizationUnit) => OrganizationUnitRepository.UpdateAsync(organizationUnit);

        public virtual async Task<string> GetNextChildCodeAsync(Guid? parentId)
        {
            var lastChild = (await OrganizationUnitRepository.GetChildrenAsync(parentId)).LastOrDefault();
            if (lastChild != null) return OrganizationUnit.CalculateNextCode(lastChild.Code);
            var parentCode = parentId == null ? null : (await OrganizationUnitRepository.GetAsync(parentId.Value)).Code;
            return OrganizationUnit.AppendCode(parentCode, OrganizationUnit.CreateCode(1));
        }

        /// <summary>Deletes the unit with all its children, their roles and their users' memberships.</summary>
        public virtual async Task DeleteAsync(Guid id)
        {
            var organizationUnit = await OrganizationUnitRepository.GetAsync(id);
            var units = (await OrganizationUnitRepository.GetAllChildrenWithParentCodeAsync(organizationUnit.Code, id)).Append(organizationUnit).ToList();
            var ids = units.Select(o => o.Id).ToList();
            await UserOrganizationUnitRepository.DeleteAsync(m => ids.Contains(m.OrganizationUnitId));
            foreach (var unit in units) unit.Roles.Clear();
            await OrganizationUnitRepository.DeleteManyAsync(units);
        }

        /// <summary>Puts the unit under another parent (null: at the root); it and its children take codes under the new parent.</summary>
        public virtual async Task MoveAsync(Guid id, Guid? parentId)
        {
            var organizationUnit = await OrganizationUnitRepository.GetAsync(id);
            if (organizationUnit.ParentId == parentId) return;
            var oldCode = organizationUnit.Code;
            var children = await OrganizationUnitRepository.GetAllChildrenWithParentCodeAsync(oldCode, id);
            organizationUnit.Code = await GetNextChildCodeAsync(parentId);
            organizationUnit.ParentId = parentId;
            foreach (var child in children)
                child.Code = OrganizationUnit.AppendCode(organizationUnit.Code, OrganizationUnit.GetRelativeCode(child.Code, oldCode));
        }

        public virtual async Task AddRoleToOrganizationUnitAsync(Guid roleId, Guid ouId) => (await OrganizationUnitRepository.GetAsync(ouId)).AddRole(roleId);

        public virtual async Task RemoveRoleFromOrganizationUnitAsync(Guid roleId, Guid ouId) => (await OrganizationUnitRepository.GetAsync(ouId)).RemoveRole(roleId);
    }

    public class IdentityUserDto : EntityDto<Guid>
    {
        public Guid? TenantId { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool IsActive { get; set; }
    }

    public class IdentityRoleDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }

    public class IdentityApplicationModuleAutoMapperProfile : global::AutoMapper.Profile
    {
        public IdentityApplicationModuleAutoMapperProfile()
        {
            CreateMap<IdentityUser, IdentityUserDto>();
            CreateMap<IdentityRole, IdentityRoleDto>();
        }
    }

    public class AbpIdentityApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
            => Configure<AbpAutoMapperOptions>(options => options.AddProfile<IdentityApplicationModuleAutoMapperProfile>());
    }
}

namespace Microsoft.AspNetCore.Identity
{
    public static class AbpIdentityResultExtensions
    {
        public static void CheckErrors(this IdentityResult identityResult)
        {
            // This stub throws UserFriendlyException with the error descriptions joined by commas.
            // ABP throws AbpIdentityResultException, a BusinessException that carries the identity
            // result.
            if (!identityResult.Succeeded) throw new Volo.Abp.UserFriendlyException(string.Join(", ", identityResult.Errors.Select(e => e.Description)));
        }
    }
}
