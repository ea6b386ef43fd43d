/*
 * Stores a tenant's database connection settings: server address, port, database name, user name
 * and password, plus the database kind, whose only value is PostgreSQL. Data table definitions and
 * data factories refer to a source by its Id when their schema operations run. SortNo orders
 * sources.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataBase;

/// <summary>
/// 数据源定义（数据库连接）
/// </summary>
public class DataSourceDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>数据库类型</summary>
    public DataBaseType DataBaseType { get; set; }

    /// <summary>服务器地址</summary>
    public string ServerAddress { get; set; }

    /// <summary>端口</summary>
    public int Port { get; set; }

    /// <summary>数据库名</summary>
    public string DataBaseName { get; set; }

    /// <summary>用户名</summary>
    public string UserName { get; set; }

    /// <summary>密码</summary>
    public string Password { get; set; }

    /// <summary>排序号</summary>
    public int SortNo { get; set; }
}
