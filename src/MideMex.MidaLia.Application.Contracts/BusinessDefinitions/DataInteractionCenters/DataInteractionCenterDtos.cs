/*
 * Contracts for registering external systems and the HTTP endpoints they expose. An external
 * system holds a base URL plus an authentication type and a credential. Each external API belongs
 * to one system through ExternalSystemId and adds a method and a path. Both use ABP's
 * four-argument CRUD service, in which one DTO serves get and list and one input serves create and
 * update.
 */
using MideMex.MidaLia.SystemDictionaries.DataInteractionCenters;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

public class CreateOrUpdateExternalSystemDto
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string BaseUrl { get; set; }
    public AuthType AuthType { get; set; }
    public string Credential { get; set; }
}

public class ExternalSystemDto : CreateOrUpdateExternalSystemDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

/// <summary>
/// AuthType is nullable here, unlike in the create input, so a query can leave it unset.
/// </summary>
public class PagedExternalSystemDto : PagedAndSortedResultRequestDto
{
    public AuthType? AuthType { get; set; }
    public string BaseUrl { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}

public interface IExternalSystemAppService : ICrudAppService<ExternalSystemDto, Guid, PagedExternalSystemDto, CreateOrUpdateExternalSystemDto>
{
}

public class CreateOrUpdateExternalApiDto
{
    public Guid ExternalSystemId { get; set; }
    public string Name { get; set; }
    public HttpMethodType HttpMethod { get; set; }
    public string Path { get; set; }
}

public class ExternalApiDto : CreateOrUpdateExternalApiDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class PagedExternalApiDto : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// Nullable, so an API query need not be limited to one external system.
    /// </summary>
    public Guid? ExternalSystemId { get; set; }
    public HttpMethodType? HttpMethod { get; set; }
    public string Path { get; set; }
    public string Name { get; set; }
}

public interface IExternalApiAppService : ICrudAppService<ExternalApiDto, Guid, PagedExternalApiDto, CreateOrUpdateExternalApiDto>
{
}
