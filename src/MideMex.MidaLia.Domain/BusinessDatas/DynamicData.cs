/*
 * Represents one row as a string-keyed dictionary whose values may arrive as typed objects or in
 * other forms, and reads them back typed through a chain of conversions. The reserved DataStatus
 * key carries the row's change state next to its columns.
 */
using System.Globalization;
using System.Text.Json;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 一行动态数据：列名 → 值；DataStatus 键记录前端的数据状态
/// </summary>
public class DynamicData : Dictionary<string, object>
{
    private const string DataStatusKey = "DataStatus";

    public void SetValue<T>(string key, T value) => this[key] = value;

    public T GetValue<T>(string key)
    {
        // A missing or null value gives default, so GetId returns null and GetDataStatus returns
        // Unchanged.
        if (!TryGetValue(key, out var value) || value == null) return default;
        if (value is T t) return t;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        // Guids and enums are parsed from the value's text, so "1" or "New" both read as
        // DataStatus.New.
        if (type == typeof(Guid)) return (T)(object)Guid.Parse(value.ToString()!);
        if (type.IsEnum) return (T)Enum.Parse(type, value.ToString()!);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        // As a last resort the value goes through a JSON round trip, which is how nested lists
        // such as sub-view rows come back as List<DynamicData>.
        return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));
    }

    public Guid? GetId() => GetValue<Guid?>("Id");

    public DataStatus GetDataStatus() => GetValue<DataStatus>(DataStatusKey);

    public void SetDataStatus(DataStatus status) => this[DataStatusKey] = status;
}
