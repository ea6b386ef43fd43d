/*
 * Contracts for authorization definitions. Each is a named grant in an application module that
 * targets a scope and, for a page, lists view read and edit rights and button rules. Create and
 * update share one input. The output type adds only an Id, and list results use a subclass of it.
 * GetAuthDefinitionByScope looks up one definition by scope id, authorization type and system
 * flag.
 */
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.Authorizations;

public class AuthButtonControlDto : EntityDto<Guid>
{
    public Guid PageButtonId { get; set; }
    /// <summary>
    /// Optional; OpenPageAuthName is the display text carried with it.
    /// </summary>
    public Guid? OpenPageAuthId { get; set; }
    public string OpenPageAuthName { get; set; }
}

public class AuthViewControlDto : EntityDto<Guid>
{
    public Guid ViewControlId { get; set; }
    public bool IsRead { get; set; }
    public bool IsEdit { get; set; }
    /// <summary>
    /// Button rules appear both here under a view and directly on the definition.
    /// </summary>
    public List<AuthButtonControlDto> AuthButtonControls { get; set; } = new();
}

public class CreateOrUpdateAuthorizationDefinitionDto
{
    public Guid AppModuleId { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Id of the scope, with AuthorizationScopeTitle as its display text.
    /// </summary>
    public Guid AuthorizationScope { get; set; }
    public string AuthorizationScopeTitle { get; set; }
    public AuthorizationType AuthorizationType { get; set; }
    public bool IsSystemAuthorization { get; set; }
    public Guid? PageId { get; set; }
    public List<AuthViewControlDto> AuthViewControls { get; set; } = new();
    public List<AuthButtonControlDto> AuthButtonControls { get; set; } = new();
}

/// <summary>
/// Implements IEntityDto&lt;Guid&gt; itself rather than inheriting EntityDto, because it already
/// extends the create and update input.
/// </summary>
public class OutAuthorizationDefinitionDto : CreateOrUpdateAuthorizationDefinitionDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class AuthorizationDefinitionDto : OutAuthorizationDefinitionDto
{
}

public class GetListAuthorizationDefinitionDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }
    public string Name { get; set; }
    public string AuthorizationScopeTitle { get; set; }
    public bool? IsSystemAuthorization { get; set; }
    public Guid? AuthorizationScope { get; set; }
}

public interface IAuthorizationDefinitionAppService : IApplicationService
{
    Task<OutAuthorizationDefinitionDto> GetAsync(Guid id);
    Task<PagedResultDto<AuthorizationDefinitionDto>> GetListAsync(GetListAuthorizationDefinitionDto input);
    Task<OutAuthorizationDefinitionDto> CreateAsync(CreateOrUpdateAuthorizationDefinitionDto input);
    Task<OutAuthorizationDefinitionDto> UpdateAsync(Guid id, CreateOrUpdateAuthorizationDefinitionDto input);
    Task DeleteAsync(Guid id);
    Task<OutAuthorizationDefinitionDto> GetAuthDefinitionByScope(Guid scopeId, AuthorizationType scopeType, bool isSysAuth);
}
