/*
 * Recognizes the platform-maintained column names by exact, case-sensitive match against a fixed
 * set of ten.
 */
namespace MideMex.MidaLia.DataSourceDefinitions;

/// <summary>
/// 平台维护的系统字段
/// </summary>
public static class SystemField
{
    private static readonly HashSet<string> Codes = new()
    {
        "Id", "TenantId", "CreationTime", "CreatorId", "LastModificationTime", "LastModifierId",
        "IsDeleted", "DeleterId", "DeletionTime", "ConcurrencyStamp"
    };

    /// <summary>
    /// A null code is never a system field.
    /// </summary>
    public static bool IsSystemField(string code) => code != null && Codes.Contains(code);
}
