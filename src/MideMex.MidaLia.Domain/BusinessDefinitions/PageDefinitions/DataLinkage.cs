/*
 * Describes a data linkage on a page: trigger conditions, plus the assignments, page events and
 * state controls to apply, each part a child entity that carries only its sort number here.
 */
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 数据联动：触发条件满足时的赋值、页面事件和状态控制
/// </summary>
public class DataLinkage : Entity<Guid>
{
    public Guid PageDefinitionId { get; set; }

    /// <summary>
    /// Position of this linkage among those of the same page.
    /// </summary>
    public int SortNo { get; set; }

    public List<TriggerCondition> TriggerConditions { get; set; } = new();

    public List<Assignment> Assignments { get; set; } = new();

    public List<PageEvent> PageEvents { get; set; } = new();

    public List<PageStateControl> PageStateControls { get; set; } = new();
}

/// <summary>触发条件</summary>
public class TriggerCondition : Entity<Guid>
{
    /// <summary>
    /// Order of this condition within its linkage.
    /// </summary>
    public int SortNo { get; set; }
}

/// <summary>赋值</summary>
public class Assignment : Entity<Guid>
{
    public int SortNo { get; set; }
}

/// <summary>页面事件</summary>
public class PageEvent : Entity<Guid>
{
    public int SortNo { get; set; }
}

/// <summary>页面状态控制</summary>
public class PageStateControl : Entity<Guid>
{
    public int SortNo { get; set; }
}
