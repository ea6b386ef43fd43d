/*
 * Defines the menu tree of an application module. A null ParentMenuId marks a top-level entry, and
 * child menus point to their parent by Id. Each menu has a type, an address, an icon, an optional
 * page Id in AssociateKey, and its own list of name-value parameters.
 */
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus;

/// <summary>
/// 业务菜单
/// </summary>
public class BusinessMenu : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块Id</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>上级菜单Id（空为主菜单）</summary>
    public Guid? ParentMenuId { get; set; }

    /// <summary>标题</summary>
    public string Title { get; set; }

    /// <summary>菜单类型</summary>
    public BusinessMenuType BusinessMenuType { get; set; }

    /// <summary>地址</summary>
    public string Url { get; set; }

    /// <summary>图标</summary>
    public string Icon { get; set; }

    /// <summary>关联键（页面Id）</summary>
    public Guid? AssociateKey { get; set; }

    /// <summary>排序号</summary>
    public int SortNo { get; set; }

    /// <summary>菜单参数</summary>
    public ICollection<MenuParameter> MenuParameters { get; set; } = new List<MenuParameter>();
}

/// <summary>
/// 菜单参数
/// </summary>
public class MenuParameter : Entity<Guid>
{
    /// <summary>
    /// Owning menu's Id; Authorization rows also record a menu Id, in BusinessMenuId.
    /// </summary>
    public Guid BusinessMenuId { get; set; }

    /// <summary>参数名</summary>
    public string Name { get; set; }

    /// <summary>参数值</summary>
    public string Value { get; set; }
}
