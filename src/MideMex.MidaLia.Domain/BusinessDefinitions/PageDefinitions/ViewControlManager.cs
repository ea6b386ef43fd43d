/*
 * Builds read models of a page's views. Each view becomes a ViewStructEto whose field list holds
 * the view's data controls followed by the fields of its data table. GetPageStruct loops over all
 * views of a page, GetViewStruct handles one view by id, and both go through GetViewStructAsync.
 */
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 视图结构：页面的每个视图及其字段（数据控件和视图数据表的字段）
/// </summary>
public class ViewControlManager : DomainService
{
    private readonly IRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IRepository<DataControl, Guid> _dataControlRepository;
    private readonly IRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;

    public ViewControlManager(IRepository<ViewControl, Guid> viewControlRepository, IRepository<DataControl, Guid> dataControlRepository,
        IRepository<DataTableDefinition, Guid> dataTableDefinitionRepository)
    {
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
    }

    public async Task<List<ViewStructEto>> GetPageStruct(Guid pageId)
    {
        // The views are read once and then sorted by SortNo in memory; a page with no views gives
        // an empty list.
        var views = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == pageId);
        var result = new List<ViewStructEto>();
        foreach (var view in views.OrderBy(a => a.SortNo))
        {
            // Each view costs two more queries, awaited one after another.
            result.Add(await GetViewStructAsync(view));
        }

        return result;
    }

    public async Task<ViewStructEto> GetViewStruct(Guid viewId)
    {
        // GetAsync throws when no view has this id, unlike the FindAsync used for the table below.
        return await GetViewStructAsync(await _viewControlRepository.GetAsync(viewId));
    }

    private async Task<ViewStructEto> GetViewStructAsync(ViewControl view)
    {
        var dataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
        var fields = dataControls.OrderBy(a => a.SortNo)
            .Select(a => new ViewFieldEto { Id = a.Id, Code = a.Code, Title = a.Title }).ToList();
        // FindAsync returns null when the id matches no table, and then only the data controls are
        // listed.
        var dataTable = await _dataTableDefinitionRepository.FindAsync(view.DataTableDefinitionId);
        if (dataTable != null)
        {
            // Table fields come after all data controls, and each group is sorted by its own
            // SortNo. With controls at SortNo 2 and 1 and three table fields, the list is control
            // 1, control 2, then the three fields.
            fields.AddRange(dataTable.DataTableFields.OrderBy(a => a.SortNo)
                .Select(a => new ViewFieldEto { Id = a.Id, Code = a.Code, Title = a.Title }));
        }

        return new ViewStructEto { Id = view.Id, Code = view.Code, Title = view.Title, Fields = fields };
    }
}

/// <summary>视图结构</summary>
public class ViewStructEto
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Title { get; set; }

    public List<ViewFieldEto> Fields { get; set; } = new();
}

/// <summary>视图字段</summary>
public class ViewFieldEto
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Title { get; set; }
}
