/*
 * Manages language packs (one per culture) and their text entries through two repositories,
 * converting between entities and DTOs with the inherited ObjectMapper. Creating or updating a
 * pack is rejected when another pack already uses the same culture. Creating or updating a text is
 * rejected when its key already exists in the target pack. Deleting a pack removes its texts
 * first. An anonymous endpoint returns an enabled pack's texts as a key-to-value dictionary, and
 * two paged queries count the filtered rows before paging them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.SystemBase.Localizations
{
    /// <summary>
    /// 国际化资源管理服务实现
    /// </summary>
    public class LocalizationAppService : MidaLiaAppService, ILocalizationAppService
    {
        private readonly IRepository<LanguagePack, Guid> _languagePackRepository;
        private readonly IRepository<LanguageText, Guid> _localizationTextRepository;

        public LocalizationAppService(
            IRepository<LanguagePack, Guid> languagePackRepository,
            IRepository<LanguageText, Guid> localizationTextRepository)
        {
            _languagePackRepository = languagePackRepository;
            _localizationTextRepository = localizationTextRepository;
        }

        public async Task<LanguagePackDto> CreateLanguagePackAsync(CreateOrUpdateLanguagePackDto input)
        {
            // The culture check runs before mapping, so nothing is inserted when it fails.
            if (await _languagePackRepository.AnyAsync(x => x.Culture == input.Culture))
            {
                throw new UserFriendlyException($"Culture '{input.Culture}' already exists!");
            }

            var entity = ObjectMapper.Map<CreateOrUpdateLanguagePackDto, LanguagePack>(input);
            await _languagePackRepository.InsertAsync(entity);
            return ObjectMapper.Map<LanguagePack, LanguagePackDto>(entity);
        }

        public async Task<LanguagePackDto> UpdateLanguagePackAsync(Guid id, CreateOrUpdateLanguagePackDto input)
        {
            // GetAsync throws when no pack has this id, so the code below always works on an
            // existing entity.
            var entity = await _languagePackRepository.GetAsync(id);
            // Uniqueness is only rechecked when the culture changes. The x.Id != id term excludes
            // this pack, so pack A keeping culture "en" never conflicts with itself.
            if (entity.Culture != input.Culture)
            {
                if (await _languagePackRepository.AnyAsync(x => x.Culture == input.Culture && x.Id != id))
                {
                    throw new UserFriendlyException($"Culture '{input.Culture}' already exists!");
                }
            }

            // Mapping into the loaded entity, rather than creating a new one, keeps its Id and any
            // fields the DTO does not carry.
            ObjectMapper.Map(input, entity);
            await _languagePackRepository.UpdateAsync(entity);
            return ObjectMapper.Map<LanguagePack, LanguagePackDto>(entity);
        }

        public async Task DeleteLanguagePackAsync(Guid id)
        {
            // 同时删除关联的词条
            await _localizationTextRepository.DeleteAsync(x => x.LanguagePackId == id);
            // The pack's texts are removed by predicate first, so no entries are left pointing at
            // the deleted pack id.
            await _languagePackRepository.DeleteAsync(id);
        }

        public async Task<List<LanguagePackDto>> GetAllLanguagePacksAsync()
        {
            var list = await _languagePackRepository.GetListAsync();
            return ObjectMapper.Map<List<LanguagePack>, List<LanguagePackDto>>(list);
        }

        public async Task<LanguageTextDto> CreateTextAsync(CreateUpdateLanguageTextDto input)
        {
             // Keys are unique per pack, not globally. The same key may exist once in the "en"
             // pack and once in the "zh" pack.
             if (await _localizationTextRepository.AnyAsync(x => x.LanguagePackId == input.LanguagePackId && x.Key == input.Key))
            {
                throw new UserFriendlyException($"Key '{input.Key}' already exists in this language pack!");
            }
            var entity = ObjectMapper.Map<CreateUpdateLanguageTextDto, LanguageText>(input);
            await _localizationTextRepository.InsertAsync(entity);
            return ObjectMapper.Map<LanguageText, LanguageTextDto>(entity);
        }

        public async Task<LanguageTextDto> UpdateTextAsync(Guid id, CreateUpdateLanguageTextDto input)
        {
            var entity = await _localizationTextRepository.GetAsync(id);
             // Either change can cause a collision, because moving an entry to another pack can
             // clash there even if the key is unchanged. The x.Id != id term excludes the entry
             // itself.
             if (entity.Key != input.Key || entity.LanguagePackId != input.LanguagePackId)
            {
                if (await _localizationTextRepository.AnyAsync(x => x.LanguagePackId == input.LanguagePackId && x.Key == input.Key && x.Id != id))
                {
                    throw new UserFriendlyException($"Key '{input.Key}' already exists in this language pack!");
                }
            }
            ObjectMapper.Map(input, entity);
            await _localizationTextRepository.UpdateAsync(entity);
            return ObjectMapper.Map<LanguageText, LanguageTextDto>(entity);
        }

        public async Task DeleteTextAsync(Guid id)
        {
            await _localizationTextRepository.DeleteAsync(id);
        }

        public async Task<List<LanguageTextDto>> GetTextsByPackAsync(Guid languagePackId)
        {
             var list = await _localizationTextRepository.GetListAsync(x => x.LanguagePackId == languagePackId);
             return ObjectMapper.Map<List<LanguageText>, List<LanguageTextDto>>(list);
        }

        /// <summary>
        /// 提供给前端使用的获取语言包字典的接口
        /// </summary>
        [AllowAnonymous]
        public async Task<Dictionary<string, string>> GetLanguageDictionaryAsync(string culture)
        {
            // Only an enabled pack matching the culture is served.
            var pack = await _languagePackRepository.FirstOrDefaultAsync(x => x.Culture == culture && x.IsEnable);
            // An unknown or disabled culture yields an empty dictionary rather than an error.
            if (pack == null)
            {
                return new Dictionary<string, string>();
            }

            var texts = await _localizationTextRepository.GetListAsync(x => x.LanguagePackId == pack.Id);
            // ToDictionary throws on duplicate keys, so this relies on the per-pack key checks in
            // CreateTextAsync and UpdateTextAsync.
            return texts.ToDictionary(k => k.Key, v => v.Value);
        }

        public async Task<PagedResultDto<LanguagePackDto>> GetPagedLanguagePacksAsync(PagedAndSortedResultRequestDto input)
        {
            var query = await _languagePackRepository.GetQueryableAsync();

            // The count is taken before paging, so it reports every pack rather than just the page
            // size.
            var totalCount = await AsyncExecuter.CountAsync(query);
            // An empty Sorting orders by Culture. Otherwise the string is parsed by
            // System.Linq.Dynamic.Core, for example "Culture desc". PageBy then skips SkipCount
            // rows and takes MaxResultCount.
            query = query.OrderBy(input.Sorting.IsNullOrWhiteSpace() ? nameof(LanguagePack.Culture) : input.Sorting).PageBy(input);
            var list = await AsyncExecuter.ToListAsync(query);

            return new PagedResultDto<LanguagePackDto>(
                totalCount,
                ObjectMapper.Map<List<LanguagePack>, List<LanguagePackDto>>(list)
            );
        }

        public async Task<PagedResultDto<LanguageTextDto>> GetPagedTextsAsync(LanguageTextPagedRequestDto input)
        {
            var query = await _localizationTextRepository.GetQueryableAsync();

            // The key filter is a substring match and is applied only for non-blank input.
            query = query
                .WhereIf(!input.Key.IsNullOrWhiteSpace(), x => x.Key.Contains(input.Key));
            
            // The pack filter is optional, so without it texts from all packs are listed together.
            if (input.LanguagePackId.HasValue)
            {
                query = query.Where(x => x.LanguagePackId == input.LanguagePackId.Value);
            }

            // The count covers both filters but not paging.
            var totalCount = await AsyncExecuter.CountAsync(query);
            // With SkipCount 20 and MaxResultCount 10, rows 21 to 30 of the filtered set are
            // returned.
            query = query.PageBy(input);
            var list = await AsyncExecuter.ToListAsync(query);

            return new PagedResultDto<LanguageTextDto>(
                totalCount,
                ObjectMapper.Map<List<LanguageText>, List<LanguageTextDto>>(list)
            );
        }
    }
}
