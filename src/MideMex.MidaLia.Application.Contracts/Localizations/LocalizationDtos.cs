/*
 * Localization data: language packs, each a culture with an enabled flag, and texts that pair a
 * key with a value inside one pack. The service manages both, lists a pack's texts, pages packs
 * and texts, and returns a string-to-string dictionary for a culture name.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.SystemBase.Localizations;

public class LanguagePackDto : EntityDto<Guid>
{
    public string Culture { get; set; }
    public bool IsEnable { get; set; }
}

public class CreateOrUpdateLanguagePackDto
{
    public string Culture { get; set; }
    public bool IsEnable { get; set; }
}

public class LanguageTextDto : EntityDto<Guid>
{
    public Guid LanguagePackId { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// Serves both create and update; UpdateTextAsync takes the text Id as a separate parameter.
/// </summary>
public class CreateUpdateLanguageTextDto
{
    public Guid LanguagePackId { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}

public class LanguageTextPagedRequestDto : PagedAndSortedResultRequestDto
{
    public string Key { get; set; }
    /// <summary>
    /// Nullable, so a request may leave the pack unset and still filter by Key.
    /// </summary>
    public Guid? LanguagePackId { get; set; }
}

/// <summary>
/// 国际化资源管理服务
/// </summary>
public interface ILocalizationAppService : IApplicationService
{
    Task<LanguagePackDto> CreateLanguagePackAsync(CreateOrUpdateLanguagePackDto input);
    Task<LanguagePackDto> UpdateLanguagePackAsync(Guid id, CreateOrUpdateLanguagePackDto input);
    Task DeleteLanguagePackAsync(Guid id);
    Task<List<LanguagePackDto>> GetAllLanguagePacksAsync();
    Task<LanguageTextDto> CreateTextAsync(CreateUpdateLanguageTextDto input);
    Task<LanguageTextDto> UpdateTextAsync(Guid id, CreateUpdateLanguageTextDto input);
    Task DeleteTextAsync(Guid id);
    Task<List<LanguageTextDto>> GetTextsByPackAsync(Guid languagePackId);
    Task<Dictionary<string, string>> GetLanguageDictionaryAsync(string culture);
    Task<PagedResultDto<LanguagePackDto>> GetPagedLanguagePacksAsync(PagedAndSortedResultRequestDto input);
    Task<PagedResultDto<LanguageTextDto>> GetPagedTextsAsync(LanguageTextPagedRequestDto input);
}
