/*
 * Contracts for business engines, each a title and a name within an application module, served
 * through ABP's generic CRUD service.
 */
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessEngines;

public class CreateOrUpdateBusinessEngineDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public string Name { get; set; }
}

public class BusinessEngineDto : CreateOrUpdateBusinessEngineDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class OutBusinessEngineDto : BusinessEngineDto
{
}

/// <summary>
/// Generic arguments follow ABP's order: OutBusinessEngineDto for get, BusinessEngineDto for list
/// items, a Guid key, GetListStoredProcedureDto as the list input, and one DTO for both create and
/// update.
/// </summary>
public interface IBusinessEngineAppService : ICrudAppService<OutBusinessEngineDto, BusinessEngineDto, Guid, GetListStoredProcedureDto, CreateOrUpdateBusinessEngineDto, CreateOrUpdateBusinessEngineDto>
{
}
