using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using MideMex.MidaLia.BusinessBase.SysDictioneries;

namespace MideMex.MidaLia.BusinessBases.SysDictionaries;

/// <summary>
/// Reads dictionaries from SysDictioneryManager, not from a repository. Filtering and paging run on
/// whatever the manager returns.
/// </summary>
public class SysDictionariesAppService : MidaLiaAppService, ISysDictionaryAppService
{
    private SysDictioneryManager _manager;

    /// <summary>
    /// Gets or sets the name of the get policy.
    /// </summary>
    /// <value>
    /// The name of the get policy.
    /// </value>
    protected string GetPolicyName { get; set; }

    /// <summary>
    /// Gets or sets the name of the get list policy.
    /// </summary>
    /// <value>
    /// The name of the get list policy.
    /// </value>
    protected string GetListPolicyName { get; set; }

    public SysDictionariesAppService(SysDictioneryManager manager)
    {
        _manager = manager;
    }

    /// <summary>
    /// Checks the get policy asynchronous.
    /// </summary>
    /// <returns></returns>
    protected async Task CheckGetPolicyAsync()
    {
        await CheckPolicyAsync(GetPolicyName);
    }

    /// <summary>
    /// Checks the get list policy asynchronous.
    /// </summary>
    /// <returns></returns>
    protected async Task CheckGetListPolicyAsync()
    {
        await CheckPolicyAsync(GetListPolicyName);
    }

    /// <summary>
    /// Gets the asynchronous.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns></returns>
    public async Task<SysDictionaryDto> GetAsync(string id)
    {
        await CheckGetPolicyAsync();
        // The key is a string, not a Guid.
        var result = _manager.Get(id);
        return ObjectMapper.Map<SysDictionary, SysDictionaryDto>(result);
    }

    /// <summary>
    /// Gets the list asynchronous.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <returns></returns>
    public async Task<PagedResultDto<SysDictionaryDto>> GetListAsync(GetListSysDictionaryDto input)
    {
        await CheckGetListPolicyAsync();
        // The NameSpace filter is an exact, case-sensitive match. A null or empty NameSpace
        // returns everything.
        var query = _manager.GetList().AsQueryable().WhereIf(!string.IsNullOrEmpty(input.NameSpace),
                a => a.NameSpace.Equals(input.NameSpace));

        // No sorting is applied, so pages follow the manager's order.
        var pagedDictionaries = query
            .PageBy(input.SkipCount, input.MaxResultCount).ToList();

        var result = ObjectMapper.Map<List<SysDictionary>, List<SysDictionaryDto>>(pagedDictionaries);

        // TotalCount counts the filtered query before paging.
        return new PagedResultDto<SysDictionaryDto>
        {
            Items = result,
            TotalCount = query.Count()
        };
    }
}
