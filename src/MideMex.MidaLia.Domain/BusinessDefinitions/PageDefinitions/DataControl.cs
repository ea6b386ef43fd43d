/*
 * One field of a view: a coded, titled, sorted entry that ties a view control to a data-table
 * field.
 */
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 数据控件：视图中的一个字段
/// </summary>
public class DataControl : Entity<Guid>
{
    public Guid ViewControlId { get; set; }

    public string Code { get; set; }

    public string Title { get; set; }

    public int SortNo { get; set; }

    /// <summary>数据表字段</summary>
    public Guid DataFieldId { get; set; }
}
