/*
 * Manages data factory definitions through the ABP auto-CRUD base, with list queries always scoped
 * to one app module. Create and update each rebuild the entity's stored DataFactoryQuery from its
 * data nodes, resolved from the view-type node, before saving. Preview maps an unsaved input into
 * an entity, resolves a query for a caller-chosen node and pages it against the entity's data
 * source. Submit reloads a saved factory with details, rebuilds its query from the view node and
 * hands the entity to the manager to create or update a view.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessOperations.DynamicDates;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;
public class DataFactoryAppService:AutoCrudAppService<DataFactory,DataFactoryDto, DataFactoryDto, GetListDataFactoryDto, CreateOrUpdateDataFactoryDto, CreateOrUpdateDataFactoryDto>,IDataFactoryAppService
{
    private readonly IDynamicDataRepository _dynamicDataRepository;
    private readonly DataFactoryManager _dataFactoryManager;
    public DataFactoryAppService(IRepository<DataFactory, Guid> repository, IDynamicDataRepository dynamicDataRepository, DataFactoryManager dataFactoryManager) : base(repository)
    {
        _dynamicDataRepository = dynamicDataRepository;
        _dataFactoryManager = dataFactoryManager;
    }




    protected override async Task<IQueryable<DataFactory>> CreateFilteredQueryAsync(GetListDataFactoryDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        // The module filter is applied on every call, unlike the optional title filter below.
        query = query.Where(a => a.AppModuleId == input.AppModuleId);
        // One search term matches either Title or Description, so "stock" finds a factory whose
        // description mentions stock.
        return query
            .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title) || a.Description.Contains(input.Title));
 
    }

    public override async Task<DataFactoryDto> CreateAsync(CreateOrUpdateDataFactoryDto input)
    {
        await CheckCreatePolicyAsync();

        var entity = await MapToEntityAsync(input);

        // First throws if no node has the ViewNode type, so a factory without a view node cannot
        // be created.
        var viewNode = entity.DataNodes.First(a => a.DataNodeType == SystemDictionaries.DataFactories.DataNodeType.ViewNode);
        // The query is resolved after mapping, so it reflects the nodes just submitted rather than
        // any earlier state.
        entity.DataFactoryQuery = new DataFactoryResolver(entity, viewNode.Id).Resolver();
        TryToSetTenantId(entity);
        await Repository.InsertAsync(entity, autoSave: true);

        return await MapToGetOutputDtoAsync(entity);
    }



    /// <summary>
    /// 预览数据
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<PagedResultDto<BusinessDatas.DynamicData>> PreviewDataAsync(PreviewDataDto input)
    {

        // The mapped entity is never inserted, so a definition can be previewed before it is
        // saved.
        var entity = await MapToEntityAsync(input.DataFactory);

        // Resolves from PreviewNodeId rather than the view node, so any single node's output can
        // be inspected.
        var dynamicQuery = new DataFactoryResolver(entity, input.PreviewNodeId).Resolver();
        // Paging from the input is set on the resolved query after the resolver returns it.
        dynamicQuery.SkipCount = input.SkipCount;
        dynamicQuery.MaxResultCount = input.MaxResultCount;
        // Runs against the entity's own DataSourceId and returns both the page items and the total
        // count.
        var queryList = await _dynamicDataRepository.GetAllAsync(dynamicQuery, entity.DataSourceId);

        PagedResultDto<BusinessDatas.DynamicData> dto = new();
        dto.Items = queryList.DataItems;
        dto.TotalCount = queryList.TotalCount;
        return dto;
    }

    /// <summary>
    /// 同步数据
    /// </summary>
    /// <returns></returns>

    public async Task SubmitDataFactoryAsync(Guid input)
    {
        // Loading with details brings in DataNodes, which the view-node lookup below needs.
        var entity = await Repository.GetAsync(input,true);

        var viewNode = entity.DataNodes.First(a => a.DataNodeType == SystemDictionaries.DataFactories.DataNodeType.ViewNode);
        entity.DataFactoryQuery = new DataFactoryResolver(entity, viewNode.Id).Resolver();


        // The fresh query reaches the manager only through the entity; this method makes no
        // repository update call itself.
        await _dataFactoryManager.CreateOrUpdateView(entity);
    }

    public async override Task<DataFactoryDto> UpdateAsync(Guid id, CreateOrUpdateDataFactoryDto input)
    {
        await CheckUpdatePolicyAsync();

        var entity = await GetEntityByIdAsync(id);
        await MapToEntityAsync(input, entity);
        // Sets the entity's id back to the route id after the input has been mapped onto it.
        entity.SetGuidForId(id);
        // As in create, a missing view node makes First throw before anything is saved.
        var viewNode = entity.DataNodes.First(a => a.DataNodeType == SystemDictionaries.DataFactories.DataNodeType.ViewNode);
        entity.DataFactoryQuery = new DataFactoryResolver(entity, viewNode.Id).Resolver();
        await Repository.UpdateAsync(entity, autoSave: true);

        return await MapToGetOutputDtoAsync(entity);

    }
}
