/*
 * Enum of schedule repetition modes, None=0 through Yearly=4 in declaration order.
 */
namespace MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;

/// <summary>
/// 日程重复方式
/// </summary>
public enum RepetitiveMethod
{
    None,
    Daily,
    Weekly,
    Monthly,
    Yearly
}
