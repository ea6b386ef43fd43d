/*
 * Date part choices; None is 0, so a definition with no value set gets no date part.
 */
namespace MideMex.MidaLia.SystemDictionaries.DocumentNumbers;

/// <summary>
/// 文档编号的日期部分
/// </summary>
public enum DocumentNumberDateType
{
    None,
    Year,
    YearMonth,
    YearMonthDay
}
