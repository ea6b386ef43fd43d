/*
 * Transfer objects for data table definitions and their fields. A table belongs to a data table
 * module and a data source, optionally to an app module, and carries flags for business table,
 * data view and workflow table; the detail and input forms add a field list with code, data type,
 * length and a system-field flag. Further types list the fields of a view or table, flatten a
 * source, module and table title into one lookup row, and page that lookup by title.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

public class DataTableFieldDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public string Code { get; set; }
    public FieldDataType DataType { get; set; }
    public int Length { get; set; }
    public bool IsSystemField { get; set; }
    public int SortNo { get; set; }
}

public class OutDataTableFieldDto : DataTableFieldDto
{
}

public class CreateOrUpdateDataTableFieldDto : DataTableFieldDto
{
}

public class DataTableDefinitionDto : EntityDto<Guid>
{
    public Guid? AppModuleId { get; set; }
    public Guid DataTableModuleId { get; set; }
    public Guid DataSourceId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public bool IsBusinessTable { get; set; }
    public bool IsDataView { get; set; }
    public bool IsWorkFlowTable { get; set; }
}

public class OutListDataTableDefinitionDto : DataTableDefinitionDto
{
}

public class OutDataTableDefinitionDto : DataTableDefinitionDto
{
    public List<DataTableFieldDto> DataTableFields { get; set; } = new();
}

/// <summary>
/// Unlike the output form it has no DataSourceId, and its field list uses DataTableFieldDto, so an
/// inherited Id can be sent with each field.
/// </summary>
public class CreateOrUpdateDataTableDefinitionDto
{
    public Guid? AppModuleId { get; set; }
    public Guid DataTableModuleId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public bool IsBusinessTable { get; set; }
    public bool IsDataView { get; set; }
    public bool IsWorkFlowTable { get; set; }
    public List<DataTableFieldDto> DataTableFields { get; set; } = new();
}

public class GetListDataTableDefinitionDto : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// Every filter here is nullable, so any of them can be left unset.
    /// </summary>
    public Guid? AppModuleId { get; set; }
    public Guid? DataTableModuleId { get; set; }
    public Guid? DataSourceId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public bool? IsBusinessTable { get; set; }
    public bool? IsDataView { get; set; }
    public bool? IsWorkFlowTable { get; set; }
}

/// <summary>视图（或数据表）的字段</summary>
public class DataFieldDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public int SortNo { get; set; }
    public Guid DataFieldId { get; set; }
    public Guid? ViewId { get; set; }
}

/// <summary>数据源 / 模块 / 数据表</summary>
public class OutDataTableListDto
{
    public Guid Id { get; set; }
    public string DataBaseTitle { get; set; }
    public string DataModelTitle { get; set; }
    public string DataTableTitle { get; set; }
}

public class GetDataTableListPageAndRequestDto : PagedResultRequestDto
{
    public string Title { get; set; }
}

public interface IDataTableDefinitionAppService : IApplicationService
{
}
