/*
 * Payload that names the tenant, user and page when a page definition is saved.
 */
namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages.Events;

/// <summary>页面定义已保存（新建或修改）</summary>
public class PageDefinitionEvent
{
    public Guid? TenantId { get; set; }

    public Guid? UserId { get; set; }

    public Guid PageId { get; set; }
}
