/*
 * Declares a read of dynamic rows for a table id, with field list, filters, sorting and paging.
 */
namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 按数据表定义读取动态数据
/// </summary>
public interface IDynamicRepository
{
    Task<List<DynamicData>> GetDynamicDataAsync(Guid tableId, List<string> fields, List<FilterCondition> filterConditions,
        List<SortingItem> sorting, int skipCount, int maxResultCount);
}
