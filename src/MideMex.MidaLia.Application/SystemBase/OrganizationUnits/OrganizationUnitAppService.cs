/*
 * Manages organization units: tree queries, create, update, move and delete, plus assigning users
 * and roles to a unit. Tree changes and role links go through OrganizationUnitManager. Reads load
 * entities from the repository or identity stores and convert them with ObjectMapper, using the
 * maps in OrganizationUnitProfile. User membership is changed through IdentityUserManager, keyed
 * by user id and unit id.
 */
using Volo.Abp.Identity;
using MideMex.MidaLia.SystemBase.Users;

namespace MideMex.MidaLia.SystemBase.OrganizationUnits;

public class OrganizationUnitAppService : MidaLiaAppService, IOrganizationUnitAppService
{
    private readonly OrganizationUnitManager _organizationUnitManager;
    private readonly IOrganizationUnitRepository _organizationUnitRepository;
    private readonly IdentityUserManager _userManager;
    private readonly IIdentityRoleRepository _roleRepository;

    public OrganizationUnitAppService(OrganizationUnitManager organizationUnitManager,
        IOrganizationUnitRepository organizationUnitRepository,
        IdentityUserManager userManager, IIdentityRoleRepository roleRepository)
    {
        _organizationUnitManager = organizationUnitManager;
        _organizationUnitRepository = organizationUnitRepository;
        _userManager = userManager;
        _roleRepository = roleRepository;
    }

    public async Task MoveAsync(Guid id, Guid? parentId)
    {
        await _organizationUnitManager.MoveAsync(id,
            parentId);
    }

    public async Task<List<OrganizationUnitDto>> GetListAsync(Guid? parentId)
    {
        // Returns only the direct children of parentId, so the tree is loaded one level per call.
        // A null parentId gives the top-level units.
        var organizationUnits = await _organizationUnitRepository.GetChildrenAsync(parentId);

        return ObjectMapper.Map<List<OrganizationUnit>, List<OrganizationUnitDto>>(organizationUnits);
    }

    public async Task<OutOrganizationUnitDto> GetAsync(Guid id)
    {
        var organizationUnit = await _organizationUnitRepository.GetAsync(id);

        return ObjectMapper.Map<OrganizationUnit, OutOrganizationUnitDto>(organizationUnit);
    }

    public async Task DeleteAsync(Guid id)
    {
        await _organizationUnitManager.DeleteAsync(id);
    }

    public async Task<OutOrganizationUnitDto> CreateAsync(CreateOrUpdateOrganizationUnitDto input)
    {
        // The profile ignores Id, the concurrency stamp and the audit fields, so the client cannot
        // set them.
        var organizationUnit = ObjectMapper.Map<CreateOrUpdateOrganizationUnitDto, OrganizationUnit>(input);
        // The manager derives the unit's hierarchical code from its parent and validates the unit
        // before inserting it.
        await _organizationUnitManager.CreateAsync(organizationUnit);
        return ObjectMapper.Map<OrganizationUnit, OutOrganizationUnitDto>(organizationUnit);
    }

    public async Task<OutOrganizationUnitDto> UpdateAsync(Guid id, CreateOrUpdateOrganizationUnitDto input)
    {
        var organizationUnit = await _organizationUnitRepository.GetAsync(id);
        // The input is mapped onto the loaded instance in place, so the manager updates that same
        // tracked entity.
        ObjectMapper.Map(input, organizationUnit);
        await _organizationUnitManager.UpdateAsync(organizationUnit);
        return ObjectMapper.Map<OrganizationUnit, OutOrganizationUnitDto>(organizationUnit);
    }

    public async Task<List<UserDto>> GetUsersByOrgId(Guid id)
    {
        var organizationUnit = await _organizationUnitRepository.GetAsync(id);
        // Passing false limits the result to users assigned directly to this unit. Members of its
        // sub-units are excluded.
        var users = await _userManager.GetUsersInOrganizationUnitAsync(organizationUnit,false);
        return ObjectMapper.Map<List<IdentityUser>, List<UserDto>>(users);
    }

    public async Task<List<IdentityRoleDto>> GetRoleByOrgId(Guid id)
    {
        // The role ids come from the unit's own role links, so a unit with no roles yields an
        // empty list.
        var roleIds = (await _organizationUnitRepository.GetAsync(id)).Roles
            .Select(r => r.RoleId).ToList();
        var roles = await _roleRepository.GetListAsync(roleIds);
        return ObjectMapper.Map<List<IdentityRole>, List<IdentityRoleDto>>(roles);
    }


    /// <summary>
    /// Users are added one at a time, and an empty list does nothing. Note the argument order: user
    /// id first, then unit id.
    /// </summary>
    public async Task AddOrgUser(Guid id, List<Guid> userIds)
    {
        foreach (var userId in userIds)
        {
            await _userManager.AddToOrganizationUnitAsync(
                userId,id
            );
        }
    }

    public async Task RemoveOrgUser(Guid id, Guid userId)
    {
        await _userManager.RemoveFromOrganizationUnitAsync(userId, id);
    }

    public async Task AddOrgRole(Guid id, List<Guid> roleIds)
    {
        foreach (var roleId in roleIds)
        {
            // The manager takes the role id first and the unit id second, the reverse of this
            // method's parameters.
            await _organizationUnitManager.AddRoleToOrganizationUnitAsync(
                roleId,id
            );
        }
    }

    public async Task RemoveOrgRole(Guid id, Guid roleId)
    {
        await _organizationUnitManager.RemoveRoleFromOrganizationUnitAsync(roleId, id);
        }
}
