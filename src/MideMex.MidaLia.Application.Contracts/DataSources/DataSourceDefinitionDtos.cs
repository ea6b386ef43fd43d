/*
 * Data source connection definitions for an app module: database type, server, port, database
 * name, user and sort number. Only the create/update form has a Password; the base and output
 * forms have none, so data mapped into them carries no password. The list filter makes type and
 * port nullable so either can be omitted.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataBase;

/// <summary>数据源（不含密码）</summary>
public class DataSourceDefinitionDto : EntityDto<Guid>
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public DataBaseType DataBaseType { get; set; }
    public string ServerAddress { get; set; }
    public int Port { get; set; }
    public string DataBaseName { get; set; }
    public string UserName { get; set; }
    public int SortNo { get; set; }
}

public class OutDataSourceDefinitionDto : DataSourceDefinitionDto
{
}

public class CreateOrUpdateDataSourceDefinitionDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public DataBaseType DataBaseType { get; set; }
    public string ServerAddress { get; set; }
    public int Port { get; set; }
    public string DataBaseName { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public int SortNo { get; set; }
}

public class GetListDataSourceDefinitionDto : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// A plain Guid, so a request that leaves it out binds Guid.Empty rather than null.
    /// </summary>
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public DataBaseType? DataBaseType { get; set; }
    public string ServerAddress { get; set; }
    public int? Port { get; set; }
    public string DataBaseName { get; set; }
    public string UserName { get; set; }
}

public interface IDataSourceDefinitionAppService : IApplicationService
{
}
