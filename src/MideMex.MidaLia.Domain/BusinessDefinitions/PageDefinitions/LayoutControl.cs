/*
 * A coded layout slot on a page, sorted by SortNo; views refer to it through LayoutControlId.
 */
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 布局控件
/// </summary>
public class LayoutControl : Entity<Guid>
{
    public Guid PageDefinitionId { get; set; }

    public string Code { get; set; }

    public int SortNo { get; set; }
}
