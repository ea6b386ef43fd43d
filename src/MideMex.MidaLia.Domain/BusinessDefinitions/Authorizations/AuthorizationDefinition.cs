/*
 * Describes a grantable permission set on a page or menu: which views may be read or edited and
 * which buttons may be used. Each button can also carry the authorization definition of the page
 * it opens. Authorization rows grant a definition to a user, department or role. The view checks
 * scan AuthViewControls, and any matching entry with its flag set grants access. Read and edit are
 * checked separately, so IsEdit alone does not make IsViewControlReadAuth true.
 */
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.Authorizations;

/// <summary>
/// 授权定义：页面或菜单对象上可授予的功能（可读、可编辑的视图及按钮）
/// </summary>
public class AuthorizationDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>应用模块Id</summary>
    public Guid AppModuleId { get; set; }

    /// <summary>名称</summary>
    public string Name { get; set; }

    /// <summary>授权对象Id（页面或菜单的关联键）</summary>
    public Guid AuthorizationScope { get; set; }

    /// <summary>授权对象标题</summary>
    public string AuthorizationScopeTitle { get; set; }

    /// <summary>授权对象类型</summary>
    public AuthorizationType AuthorizationType { get; set; }

    /// <summary>是否系统授权</summary>
    public bool IsSystemAuthorization { get; set; }

    /// <summary>页面Id</summary>
    public Guid? PageId { get; set; }

    /// <summary>视图权限</summary>
    public List<AuthViewControl> AuthViewControls { get; set; } = new();

    /// <summary>页面按钮权限</summary>
    public List<AuthButtonControl> AuthButtonControls { get; set; } = new();

    /// <summary>视图是否可读</summary>
    public bool IsViewControlReadAuth(Guid viewControlId) => AuthViewControls.Any(a => a.ViewControlId == viewControlId && a.IsRead);

    /// <summary>视图是否可编辑</summary>
    public bool IsViewControlEditAuth(Guid viewControlId) => AuthViewControls.Any(a => a.ViewControlId == viewControlId && a.IsEdit);
}

/// <summary>
/// 视图权限
/// </summary>
public class AuthViewControl : Entity<Guid>
{
    /// <summary>
    /// View this entry controls; both view checks on the definition match on this Id.
    /// </summary>
    public Guid ViewControlId { get; set; }

    /// <summary>可读</summary>
    public bool IsRead { get; set; }

    /// <summary>可编辑</summary>
    public bool IsEdit { get; set; }

    /// <summary>视图按钮权限</summary>
    public List<AuthButtonControl> AuthButtonControls { get; set; } = new();
}

/// <summary>
/// 按钮权限（按钮打开的页面以其授权定义 OpenPageAuthId 一并授予）
/// </summary>
public class AuthButtonControl : Entity<Guid>
{
    /// <summary>
    /// Button this entry allows; nested under a view, it is a button of that view.
    /// </summary>
    public Guid PageButtonId { get; set; }

    /// <summary>打开页面的授权定义Id</summary>
    public Guid? OpenPageAuthId { get; set; }

    /// <summary>打开页面的授权定义名称</summary>
    public string OpenPageAuthName { get; set; }
}
