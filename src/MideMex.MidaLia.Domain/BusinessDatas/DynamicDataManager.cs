/*
 * Loads and saves whole pages: the rows of a page's main view and, nested under each row by
 * sub-view Code, the rows of every sub-view at every depth. Reading delegates to
 * BusinessDataManager. Saving writes one view's rows first, then gathers the children of all those
 * rows into one batch per sub-view and recurses.
 */
using MideMex.MidaLia.BusinessDatas;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 页面数据：主视图的行，每行以子视图 Code 为键带子视图的行
/// </summary>
public class DynamicDataManager : DomainService
{
    private readonly BusinessDataManager _businessDataManager;

    public DynamicDataManager(BusinessDataManager businessDataManager)
    {
        _businessDataManager = businessDataManager;
    }

    public async Task<List<DynamicData>> GetPageListAsync(Guid pageId, List<FilterCondition> filterConditions, List<SortingItem> sorting, int skipCount, int maxResultCount)
    {
        var view = await _businessDataManager.GetMainViewAsync(pageId);
        var dataList = await _businessDataManager.GetViewAsync(view.Id, filterConditions, sorting, skipCount, maxResultCount);
        await _businessDataManager.IncludeSubDataAsync(view.Id, dataList);
        return dataList;
    }

    /// <summary>保存主视图的行，再保存各行的子视图行（外键取上级行的 Id）</summary>
    public async Task SavePageAsync(Guid pageId, List<DynamicData> dataList)
    {
        await SaveViewAsync((await _businessDataManager.GetMainViewAsync(pageId)).Id, dataList);
    }

    private async Task SaveViewAsync(Guid viewId, List<DynamicData> dataList)
    {
        // Parents are saved before their children, so new parent rows already have their generated
        // Ids when the children are linked below.
        await _businessDataManager.ViewSaveAsync(viewId, dataList);
        foreach (var subView in await _businessDataManager.GetSubViewsAsync(viewId))
        {
            var subDataList = new List<DynamicData>();
            foreach (var data in dataList)
            {
                // A row with no list under this sub-view Code, or a null one, adds no children.
                foreach (var subData in data.GetValue<List<DynamicData>>(subView.Code) ?? new List<DynamicData>())
                {
                    // The child's foreign key is always overwritten with its parent's Id, whatever
                    // value the row carried.
                    subData.SetValue(subView.AssociateForeignKeyCode, data.GetId());
                    subDataList.Add(subData);
                }
            }

            await SaveViewAsync(subView.Id, subDataList);
        }
    }
}
