/*
 * System dictionaries keyed by a string Id, each with a namespace and items that pair a name with
 * an int value. The service is read-only: it returns one dictionary by Id, or a page filtered by
 * namespace.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessBases.SysDictionaries;

public class SysDictionaryDto : EntityDto<string>
{
    public string NameSpace { get; set; }
    public List<SysDictionaryItemDto> Items { get; set; }
}

public class SysDictionaryItemDto
{
    public string Name { get; set; }
    public int Value { get; set; }
}

public class GetListSysDictionaryDto : PagedResultRequestDto
{
    public string NameSpace { get; set; }
}

public interface ISysDictionaryAppService : IApplicationService
{
    Task<SysDictionaryDto> GetAsync(string id);
    Task<PagedResultDto<SysDictionaryDto>> GetListAsync(GetListSysDictionaryDto input);
}
