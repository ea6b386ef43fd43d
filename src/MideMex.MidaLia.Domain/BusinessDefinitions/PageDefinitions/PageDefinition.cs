/*
 * Root definition of a page: its title, layout type and page type, whether it is a portal page,
 * and an optional application module; views, layouts and buttons refer to it by PageDefinitionId.
 */
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 页面定义
/// </summary>
public class PageDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>是否门户页面</summary>
    public bool IsPortal { get; set; }

    /// <summary>应用模块</summary>
    public Guid? AppModuleId { get; set; }

    /// <summary>布局类型</summary>
    public LayoutType LayoutType { get; set; }

    /// <summary>页面类型</summary>
    public PageType PageType { get; set; }
}
