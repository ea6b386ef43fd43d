/*
 * Holds a named value list for an application module as an aggregate that owns its items. Each
 * item pairs a display Title with a stored Value.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessDictionaries;

/// <summary>
/// 业务字典
/// </summary>
public class BusinessDictionary : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块Id</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>字典项</summary>
    public ICollection<BusinessDictionaryItem> Items { get; set; } = new List<BusinessDictionaryItem>();
}

/// <summary>
/// 业务字典项
/// </summary>
public class BusinessDictionaryItem : Entity<Guid>
{
    /// <summary>
    /// Owning dictionary's Id, linking the item back to its aggregate.
    /// </summary>
    public Guid BusinessDictionaryId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>值</summary>
    public string Value { get; set; }
}
