/*
 * Stored procedure definitions within an app module and a data module: a title, a procedure name
 * and parameters, each with a code, title, data type, output flag and sort number. The plain form
 * omits parameters, while the output and create/update forms carry them; the list query filters by
 * the same ids, title and name, and the service interface declares no members.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.StoredProcedures;

public class ParameterDto : EntityDto<Guid>
{
    public string Code { get; set; }
    public string Title { get; set; }
    public FieldDataType ParameterType { get; set; }
    public bool IsOutPut { get; set; }
    public int SortNo { get; set; }
}

public class StoredProcedureDto : EntityDto<Guid>
{
    public Guid AppModuleId { get; set; }
    public Guid DataModuleId { get; set; }
    public string Title { get; set; }
    public string Name { get; set; }
}

public class OutStoredProcedureDto : StoredProcedureDto
{
    public List<ParameterDto> Parameters { get; set; } = new();
}

public class CreateOrUpdateStoredProcedureDto
{
    public Guid AppModuleId { get; set; }
    public Guid DataModuleId { get; set; }
    public string Title { get; set; }
    public string Name { get; set; }
    public List<ParameterDto> Parameters { get; set; } = new();
}

/// <summary>存储过程（及业务引擎）列表查询</summary>
public class GetListStoredProcedureDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }
    public Guid DataModuleId { get; set; }
    public string Title { get; set; }
    public string Name { get; set; }
}

public interface IStoredProcedureAppService : IApplicationService
{
}
