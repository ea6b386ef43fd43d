/*
 * Integer codes stored in ScheduleJob.Frequency and in the Status fields. These are constants, not
 * enums, so the IsEnum filter in SysDictioneryManager does not list them.
 */
namespace MideMex.MidaLia.SystemDictionaries.ScheduledTasks;

/// <summary>
/// 计划频率（存为整数）
/// </summary>
public static class ScheduleFrequency
{
    public const int Daily = 0;
    public const int Weekly = 1;
    public const int Monthly = 2;
    public const int Hourly = 3;
    /// <summary>自定义 Cron 表达式</summary>
    public const int Custom = 4;
}

/// <summary>
/// 作业与步骤的执行状态（存为整数）
/// </summary>
public static class JobStatus
{
    public const int Running = 0;
    public const int Succeeded = 1;
    public const int Failed = 2;
}
