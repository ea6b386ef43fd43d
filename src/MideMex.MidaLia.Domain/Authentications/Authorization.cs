/*
 * Stores one grant that links an authorization definition to a user, department or role, tagged
 * with the menu it was made from. The menu and definition titles are kept next to their ids.
 * AuthenticationManager finds these rows by definition id and scope.
 */
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessOperations.Authentications;

/// <summary>
/// 授权：把菜单上的授权定义授予用户、部门或角色
/// </summary>
public class Authorization : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>菜单Id（按钮打开的页面为 Guid.Empty）</summary>
    public Guid BusinessMenuId { get; set; }

    public string BusinessMenuTitle { get; set; }

    /// <summary>授权范围类型</summary>
    public AuthorizationScopeType AuthorizationScopeType { get; set; }

    /// <summary>用户、部门或角色的Id</summary>
    public Guid AuthorizationScopeId { get; set; }

    public Guid AuthorizationDefinitionId { get; set; }

    public string AuthorizationDefinitionTitle { get; set; }
}
