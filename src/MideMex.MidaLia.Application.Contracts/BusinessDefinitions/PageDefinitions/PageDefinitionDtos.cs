/*
 * Contracts for page definitions: a page with a layout and page type, an optional application
 * module, and a tree of controls. The create and update input and the GetAsync output both carry
 * the full lists of layout controls, views, page buttons and data linkages, while list results use
 * the header-only PageDefinitionDto. Views nest through ViewControls and hold data controls, join
 * conditions and their own buttons. Data linkages group trigger conditions, assignments, events
 * and state controls. GetPageStruct and GetViewStruct return a reduced view-and-field structure.
 */
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages.Mes;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

public class PageDefinitionDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public bool IsPortal { get; set; }
    public Guid? AppModuleId { get; set; }
    public LayoutType LayoutType { get; set; }
    public PageType PageType { get; set; }
}

/// <summary>页面及其整棵控件树</summary>
public class OutPageDefinitionDto : PageDefinitionDto
{
    public List<LayoutControlDto> LayoutControls { get; set; } = new();
    public List<ViewControlDto> ViewControls { get; set; } = new();
    public List<PageButtonDto> PageButtons { get; set; } = new();
    public List<DataLinkageDto> DataLinkages { get; set; } = new();
}

/// <summary>
/// Same fields as OutPageDefinitionDto but without an Id, which UpdateAsync receives as a separate
/// argument.
/// </summary>
public class CreateOrUpdatePageDefinitionDto
{
    public string Title { get; set; }
    public bool IsPortal { get; set; }
    public Guid? AppModuleId { get; set; }
    public LayoutType LayoutType { get; set; }
    public PageType PageType { get; set; }
    public List<LayoutControlDto> LayoutControls { get; set; } = new();
    public List<ViewControlDto> ViewControls { get; set; } = new();
    public List<PageButtonDto> PageButtons { get; set; } = new();
    public List<DataLinkageDto> DataLinkages { get; set; } = new();
}

public class GetListPageDefinitionDto : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// IsPortal is not nullable, unlike the other filters, so a list query always carries a true or
    /// false value for it.
    /// </summary>
    public bool IsPortal { get; set; }
    public Guid? AppModuleId { get; set; }
    public string Title { get; set; }
    public LayoutType? LayoutType { get; set; }
    public PageType? PageType { get; set; }
}

public class LayoutControlDto : EntityDto<Guid>
{
    public string Code { get; set; }
    public int SortNo { get; set; }
}

/// <summary>视图：布局以 LayoutControlCode 指定，子视图在 ViewControls 中</summary>
public class ViewControlDto : EntityDto<Guid>
{
    public Guid PageDefinitionId { get; set; }
    /// <summary>
    /// Nullable parent view id; nested views are also listed in ViewControls.
    /// </summary>
    public Guid? ParentViewControlId { get; set; }
    public Guid LayoutControlId { get; set; }
    public string LayoutControlCode { get; set; }
    public string Code { get; set; }
    public string Title { get; set; }
    public int SortNo { get; set; }
    public Guid DataTableDefinitionId { get; set; }
    public Guid DataSourceId { get; set; }
    public bool IsDataSharedView { get; set; }
    public bool IsParticipantView { get; set; }
    public string AssociateForeignKeyCode { get; set; }
    public string AssociateForeignKeyTitle { get; set; }
    public int RowCount { get; set; }
    public List<DataControlDto> DataControls { get; set; } = new();
    /// <summary>
    /// Child views of the same type, which makes the views a tree of any depth.
    /// </summary>
    public List<ViewControlDto> ViewControls { get; set; } = new();
    public List<JoinConditionDto> JoinConditions { get; set; } = new();
    /// <summary>
    /// Buttons owned by this view, separate from the page-level PageButtons.
    /// </summary>
    public List<PageButtonDto> ViewButtons { get; set; } = new();
}

public class DataControlDto : EntityDto<Guid>
{
    public string Code { get; set; }
    public string Title { get; set; }
    public int SortNo { get; set; }
    public Guid DataFieldId { get; set; }
}

/// <summary>
/// Like the linkage item types below, this carries only an Id and a SortNo in this contract.
/// </summary>
public class JoinConditionDto : EntityDto<Guid>
{
    public int SortNo { get; set; }
}

public class PageButtonDto : EntityDto<Guid>
{
    public int SortNo { get; set; }
    public ButtonType ButtonCategory { get; set; }
    /// <summary>
    /// Optional print definition bound to the button, the same link PrintDto carries.
    /// </summary>
    public Guid? BindPrintId { get; set; }
}

public class DataLinkageDto : EntityDto<Guid>
{
    public int SortNo { get; set; }
    /// <summary>
    /// Each of the four lists starts empty, and each item type carries only an Id and a SortNo
    /// here.
    /// </summary>
    public List<TriggerConditionDto> TriggerConditions { get; set; } = new();
    public List<AssignmentDto> Assignments { get; set; } = new();
    public List<PageEventDto> PageEvents { get; set; } = new();
    public List<PageStateControlDto> PageStateControls { get; set; } = new();
}

public class TriggerConditionDto : EntityDto<Guid>
{
    public int SortNo { get; set; }
}

public class AssignmentDto : EntityDto<Guid>
{
    public int SortNo { get; set; }
}

public class PageEventDto : EntityDto<Guid>
{
    public int SortNo { get; set; }
}

public class PageStateControlDto : EntityDto<Guid>
{
    public int SortNo { get; set; }
}

/// <summary>
/// Reduced view description used by GetPageStruct and GetViewStruct: ids, codes and titles of a
/// view and its fields, without layout or data bindings.
/// </summary>
public class ViewStructDto
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Title { get; set; }
    public List<ViewFieldDto> Fields { get; set; } = new();
}

public class ViewFieldDto
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Title { get; set; }
}

public interface IPageDefinitionAppService : IApplicationService
{
    Task<OutPageDefinitionDto> GetAsync(Guid id);
    Task<PagedResultDto<PageDefinitionDto>> GetListAsync(GetListPageDefinitionDto input);
    Task<OutPageDefinitionDto> CreateAsync(CreateOrUpdatePageDefinitionDto input);
    Task<OutPageDefinitionDto> UpdateAsync(Guid id, CreateOrUpdatePageDefinitionDto input);
    Task DeleteAsync(Guid id);
    Task<List<ViewStructDto>> GetPageStruct(Guid pageId);
    Task<ViewStructDto> GetViewStruct(Guid viewId);
    Task<List<MesPageDto>> GetMesPage();
}
