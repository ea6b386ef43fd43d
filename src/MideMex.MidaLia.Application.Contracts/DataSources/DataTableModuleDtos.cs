/*
 * Transfer objects for data table modules, each tied to an app module and a data source definition
 * and carrying a title, a prefix and a sort number. The list filter keeps both ids as plain Guids,
 * so an omitted id arrives as Guid.Empty; no service interface is declared here.
 */
using Volo.Abp.Application.Dtos;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataModule;

public class DataTableModuleDto : EntityDto<Guid>
{
    public Guid AppModuleId { get; set; }
    public Guid DataSourceDefinitionId { get; set; }
    public string Title { get; set; }
    public string Prefix { get; set; }
    public int SortNo { get; set; }
}

public class OutDataTableModuleDto : DataTableModuleDto
{
}

public class CreateOrUpdateDataTableModuleDto
{
    public Guid AppModuleId { get; set; }
    public Guid DataSourceDefinitionId { get; set; }
    public string Title { get; set; }
    public string Prefix { get; set; }
    public int SortNo { get; set; }
}

public class GetListDataTableModuleDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }
    public Guid DataSourceDefinitionId { get; set; }
    public string Title { get; set; }
    public string Prefix { get; set; }
}
