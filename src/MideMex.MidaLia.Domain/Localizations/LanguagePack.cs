/*
 * A language pack for one culture that can be switched on or off, and its key/value text entries,
 * linked by LanguagePackId; neither type implements IMultiTenant.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace MideMex.MidaLia.SystemBase.Localizations;

/// <summary>
/// 语言包
/// </summary>
public class LanguagePack : FullAuditedAggregateRoot<Guid>
{
    /// <summary>区域性，如 zh-CN</summary>
    public string Culture { get; set; }

    public bool IsEnable { get; set; }
}

/// <summary>
/// 语言包词条
/// </summary>
public class LanguageText : FullAuditedAggregateRoot<Guid>
{
    public Guid LanguagePackId { get; set; }

    public string Key { get; set; }

    public string Value { get; set; }
}
