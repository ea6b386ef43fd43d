/*
 * Places one view on a page inside a layout slot and binds it to a data table and a data source. A
 * view can be nested under a parent view and linked to it by a foreign key code and title.
 */
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 视图控件：页面上的一个视图，子视图以 ParentViewControlId 指向上级视图
/// </summary>
public class ViewControl : Entity<Guid>
{
    /// <summary>
    /// Owning page; GetPageStruct loads all views by this id.
    /// </summary>
    public Guid PageDefinitionId { get; set; }

    /// <summary>上级视图</summary>
    public Guid? ParentViewControlId { get; set; }

    /// <summary>所在布局</summary>
    public Guid LayoutControlId { get; set; }

    public string Code { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// Order in which GetPageStruct returns the page's views.
    /// </summary>
    public int SortNo { get; set; }

    /// <summary>数据表</summary>
    public Guid DataTableDefinitionId { get; set; }

    /// <summary>数据源</summary>
    public Guid DataSourceId { get; set; }

    /// <summary>数据共享视图（不单独存取数据）</summary>
    public bool IsDataSharedView { get; set; }

    /// <summary>参与者视图</summary>
    public bool IsParticipantView { get; set; }

    /// <summary>关联上级视图的外键编码</summary>
    public string AssociateForeignKeyCode { get; set; }

    /// <summary>关联上级视图的外键标题</summary>
    public string AssociateForeignKeyTitle { get; set; }

    /// <summary>行数</summary>
    public int RowCount { get; set; }
}
