/*
 * Builds the system dictionaries by reflection over this assembly. Every enum under the
 * SystemDictionaries namespace becomes a dictionary, with its type name as Id and its names and
 * values as items. The list is built once on first use and then served from memory.
 */
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessBase.SysDictioneries;

/// <summary>
/// 系统字典：MideMex.MidaLia.SystemDictionaries 命名空间下的每个枚举为一个字典
/// </summary>
public class SysDictioneryManager : DomainService
{
    private const string DictionaryNamespace = "MideMex.MidaLia.SystemDictionaries";

    /// <summary>
    /// Lazy builds the list once, on the first call to Get or GetList. The namespace test accepts
    /// the exact name or a name followed by a dot, so a namespace such as SystemDictionariesX is
    /// not matched.
    /// </summary>
    private static readonly Lazy<List<SysDictionary>> Dictionaries = new(() =>
        typeof(SysDictioneryManager).Assembly.GetTypes()
            .Where(t => t.IsEnum && t.Namespace != null && (t.Namespace == DictionaryNamespace || t.Namespace.StartsWith(DictionaryNamespace + ".")))
            .OrderBy(t => t.FullName)
            .Select(t => new SysDictionary
            {
                Id = t.Name,
                NameSpace = t.Namespace,
                Items = Enum.GetNames(t).Select(name => new SysDictionaryItem { Name = name, Value = Convert.ToInt32(Enum.Parse(t, name)) }).ToList()
            })
            .ToList());

    public SysDictionary Get(string id)
    {
        // Matches on the short type name only. If two enums share a name in different
        // sub-namespaces, the one whose full name sorts first is returned.
        return Dictionaries.Value.FirstOrDefault(a => a.Id == id) ?? throw new EntityNotFoundException(typeof(SysDictionary), id);
    }

    public List<SysDictionary> GetList()
    {
        // Returns the cached list itself, which every caller shares.
        return Dictionaries.Value;
    }
}
