using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;
using MideMex.MidaLia.SystemBase.Users;

namespace MideMex.MidaLia.SystemBase.OrganizationUnits;

public class OrganizationUnitDto : EntityDto<Guid>
{
    public Guid? ParentId { get; set; }

    /// <summary>层级编码，如 00001.00002</summary>
    public string Code { get; set; }

    public string DisplayName { get; set; }
}

public class OutOrganizationUnitDto : OrganizationUnitDto
{
}

public class CreateOrUpdateOrganizationUnitDto
{
    public Guid? ParentId { get; set; }
    public string DisplayName { get; set; }
}

public interface IOrganizationUnitAppService : IApplicationService
{
    Task MoveAsync(Guid id, Guid? parentId);
    Task<List<OrganizationUnitDto>> GetListAsync(Guid? parentId);
    Task<OutOrganizationUnitDto> GetAsync(Guid id);
    Task DeleteAsync(Guid id);
    Task<OutOrganizationUnitDto> CreateAsync(CreateOrUpdateOrganizationUnitDto input);
    Task<OutOrganizationUnitDto> UpdateAsync(Guid id, CreateOrUpdateOrganizationUnitDto input);
    Task<List<UserDto>> GetUsersByOrgId(Guid id);
    Task<List<IdentityRoleDto>> GetRoleByOrgId(Guid id);
    Task AddOrgUser(Guid id, List<Guid> userIds);
    Task RemoveOrgUser(Guid id, Guid userId);
    Task AddOrgRole(Guid id, List<Guid> roleIds);
    Task RemoveOrgRole(Guid id, Guid roleId);
}
