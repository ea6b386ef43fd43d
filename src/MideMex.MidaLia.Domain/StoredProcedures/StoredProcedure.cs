/*
 * Stored-procedure definitions registered per tenant and application module. DataModuleId points
 * to the data table module whose data source holds the procedure. Each definition owns Parameter
 * rows linked by StoredProcedureId, which carry the same name, type, direction and order as
 * ParameterEto.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.StoredProcedures;

/// <summary>
/// 存储过程定义
/// </summary>
public class StoredProcedure : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>数据表模块（所在数据源）</summary>
    public Guid DataModuleId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>数据库中的过程名</summary>
    public string Name { get; set; }

    /// <summary>参数</summary>
    public List<Parameter> Parameters { get; set; } = new();
}

/// <summary>
/// 存储过程参数
/// </summary>
public class Parameter : Entity<Guid>
{
    public Guid StoredProcedureId { get; set; }

    /// <summary>参数名</summary>
    public string Code { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>数据类型</summary>
    public FieldDataType ParameterType { get; set; }

    /// <summary>是否输出参数</summary>
    public bool IsOutPut { get; set; }

    /// <summary>排序号</summary>
    public int SortNo { get; set; }
}
