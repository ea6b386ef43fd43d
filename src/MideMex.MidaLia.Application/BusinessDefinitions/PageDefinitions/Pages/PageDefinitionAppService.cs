/*
 * Serves page definitions through the ABP CRUD pipeline. Each page owns layouts, a tree of views,
 * and per-view data controls, join conditions and buttons, plus page-level buttons and data
 * linkages. Create inserts the page and then walks the input tree, inserting each child with a
 * freshly generated Id. Update reconciles every child collection by Id: unmatched inputs are
 * inserted, matched ones are mapped onto the stored entity, and stored ones absent from the input
 * are deleted, recursing through nested views. Reads load each child table for the page and
 * rebuild the tree in memory; create and update both end by publishing a PageDefinitionEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages.Events;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages.Mes;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// Create and update share one input DTO type, so the same nested structure drives both insertion
/// and reconciliation.
/// </summary>
public class PageDefinitionAppService : CrudAppService<PageDefinition, OutPageDefinitionDto, PageDefinitionDto, Guid,
        GetListPageDefinitionDto, CreateOrUpdatePageDefinitionDto, CreateOrUpdatePageDefinitionDto>,
    IPageDefinitionAppService
{
    private readonly IRepository<LayoutControl, Guid> _layoutControlRepository;
    private readonly IRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IRepository<DataControl, Guid> _dataControlRepository;
    private readonly IRepository<JoinCondition, Guid> _joinConditionRepository;
    /// <summary>
    /// Holds PageButton rows for both page-level buttons (no ViewControlId) and view-level buttons
    /// (ViewControlId set); the two kinds are told apart only by that column.
    /// </summary>
    private readonly IRepository<PageButton, Guid> _viewButtonRepository;
    private readonly IRepository<DataLinkage, Guid> _dataLinkageRepository;
    private readonly IRepository<BusinessMenus.BusinessMenu, Guid> _businessMenuRepository;
    /// <summary>
    /// Used only by the page and view structure queries; the CRUD paths never call it.
    /// </summary>
    private readonly ViewControlManager _viewControlManager;
    private readonly IDistributedEventBus _distributedEventBus;


    public PageDefinitionAppService(IRepository<PageDefinition, Guid> pageRepository,
        IRepository<LayoutControl, Guid> layoutControlRepository,
        IRepository<ViewControl, Guid> viewControlRepository,
        IRepository<DataControl, Guid> dataControlRepository,
        IRepository<JoinCondition, Guid> joinConditionRepository,
        IRepository<PageButton, Guid> pageButtonRepository,
        IRepository<DataLinkage, Guid> dataLinkageRepository,
        IRepository<BusinessMenus.BusinessMenu, Guid> businessMenuRepository, ViewControlManager viewControlManager, IDistributedEventBus distributedEventBus) :
        base(pageRepository)
    {
        _layoutControlRepository = layoutControlRepository;
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _joinConditionRepository = joinConditionRepository;
        _viewButtonRepository = pageButtonRepository;
        _dataLinkageRepository = dataLinkageRepository;
        _businessMenuRepository = businessMenuRepository;
        _viewControlManager = viewControlManager;
        _distributedEventBus = distributedEventBus;
    }

    /// <summary>
    /// IsPortal and AppModuleId are always compared for equality. Title, LayoutType and PageType
    /// narrow the result only when supplied, and Title is a substring match.
    /// </summary>
    protected override async Task<IQueryable<PageDefinition>> CreateFilteredQueryAsync(GetListPageDefinitionDto input)
    {
        var queryable = await base.CreateFilteredQueryAsync(input);
        return queryable
            .Where(a => a.IsPortal == input.IsPortal && a.AppModuleId == input.AppModuleId)
            .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))
            .WhereIf(input.LayoutType.HasValue, a => a.LayoutType == input.LayoutType)
            .WhereIf(input.PageType.HasValue, a => a.PageType == input.PageType);
    }

    /// <summary>
    /// Layouts must be inserted before views, because InsertViewAsync looks up each view's layout
    /// by code on this page. Every insert here saves immediately, so the page row exists before its
    /// children reference its Id.
    /// </summary>
    public override async Task<OutPageDefinitionDto> CreateAsync(CreateOrUpdatePageDefinitionDto input)
    {
        await CheckCreatePolicyAsync();
        var entity = await MapToEntityAsync(input);
        TryToSetTenantId(entity);
        await Repository.InsertAsync(entity, autoSave: true);
        // LayoutControls, ViewControls and PageButtons are enumerated without a null default,
        // unlike DataLinkages below, so callers must send them as lists.
        foreach (var layout in input.LayoutControls)
        {
            await InsertLayoutAsync(layout, entity.Id);
        }

        foreach (var view in input.ViewControls)
        {
            await InsertViewAsync(view, entity.Id);
        }

        foreach (var btn in input.PageButtons)
        {
            // A null view id makes these page-level buttons; view buttons are inserted inside
            // InsertViewAsync.
            await InsertButtonAsync(btn, entity.Id, null);
        }

        input.DataLinkages ??= new List<DataLinkageDto>();
        foreach (var dl in input.DataLinkages)
        {
            await InsertDataLinkageAsync(dl, entity.Id);
        }

        // Published only after every child row is saved, so a handler that reloads the page by
        // PageId sees the complete definition.
        await _distributedEventBus.PublishAsync(new PageDefinitionEvent()
        {
            TenantId = CurrentTenant.Id,
            UserId = CurrentUser.Id,
            PageId = entity.Id
        });


        return await MapToGetOutputDtoAsync(entity);
    }

    /// <summary>
    /// The order matters. Layouts are reconciled first so that views inserted afterwards can
    /// resolve their LayoutControlCode, and a removed layout takes its views with it before the
    /// view pass runs.
    /// </summary>
    public override async Task<OutPageDefinitionDto> UpdateAsync(Guid id, CreateOrUpdatePageDefinitionDto input)
    {
        await CheckUpdatePolicyAsync();
        var entity = await GetEntityByIdAsync(id);
        await MapToEntityAsync(input, entity);
        await Repository.UpdateAsync(entity, autoSave: true);
        await UpdateLayoutAsync(input.LayoutControls, entity.Id);
        await UpdateViewAsync(input.ViewControls, entity.Id, null); //更新所有视图
        await UpdatePageButtonAsync(input.PageButtons, entity.Id, null); //更新 全局页面按钮
        input.DataLinkages ??= new List<DataLinkageDto>();
        await UpdateDataLinkageAsync(input.DataLinkages, entity.Id); //同步事件
        await _distributedEventBus.PublishAsync(new PageDefinitionEvent()
        {
            TenantId = CurrentTenant.Id,
            UserId = CurrentUser.Id,
            PageId = entity.Id
        });

        return await MapToGetOutputDtoAsync(entity);
    }

    /// <summary>
    /// Reconciles the page's layouts by Id. For example, stored {A,B} and input {B,C} delete A with
    /// all views on it, update B, and insert C under a new Id. Deletion runs before the upsert loop
    /// here, the reverse of the other reconcilers.
    /// </summary>
    private async Task UpdateLayoutAsync(List<LayoutControlDto> input, Guid pageId)
    {
        var oldLayouts = await _layoutControlRepository.GetListAsync(a => a.PageDefinitionId == pageId);
        //删除不存在的布局
        var deleteLayoutList = oldLayouts.Where(a => !input.Select(b => b.Id).Contains(a.Id));
        foreach (var item in deleteLayoutList)
        {
            await DeleteLayoutAsync(item);
        }

        foreach (var layoutControl in input)
        {
            var layout = oldLayouts.FirstOrDefault(a => a.Id == layoutControl.Id);
            if (layout == null)
            {
                await InsertLayoutAsync(layoutControl, pageId);
            }
            else
            {
                await UpdateLayoutAsync(layoutControl, layout);
            }
        }
    }


    /// <summary>
    /// Reconciles one level of the view tree. A null parentId selects the page's top-level views
    /// (no ParentViewControlId); otherwise it selects the direct children of parentId. Deeper
    /// levels are reached through the per-view UpdateViewAsync, which calls back here with its own
    /// Id.
    /// </summary>
    private async Task UpdateViewAsync(List<ViewControlDto> input, Guid pageId, Guid? parentId)
    {
        var viewQ = await _viewControlRepository.GetQueryableAsync();
        var oldViews = viewQ
            .Where(a => a.PageDefinitionId == pageId && !a.ParentViewControlId.HasValue).ToList();
        if (parentId.HasValue)
        {
            oldViews = viewQ
                .Where(a => a.PageDefinitionId == pageId && a.ParentViewControlId == parentId).ToList();
        }


        foreach (var inputViewControl in input)
        {
            var viewControl = oldViews.FirstOrDefault(a => a.Id == inputViewControl.Id);
            if (viewControl == null)
            {
                // The parent link is set on the DTO because InsertViewAsync builds the entity by
                // mapping the DTO.
                inputViewControl.ParentViewControlId = parentId;
                await InsertViewAsync(inputViewControl, pageId);
            }
            else
            {
                await UpdateViewAsync(inputViewControl, viewControl);
            }
        }

        //删除不存在的视图
        var deleteViewList = oldViews.Where(a => !input.Select(b => b.Id).Contains(a.Id));
        // Each removed view is deleted recursively, together with its child views, data controls,
        // view join conditions and buttons.
        foreach (var item in deleteViewList)
        {
            await DeleteViewAsync(item);
        }
    }


    /// <summary>
    /// Reconciles the data controls attached to one view. New entries get a fresh Id through
    /// InsertDataAsync, so any Id the client sent for them is not kept.
    /// </summary>
    private async Task UpdateDataAsync(List<DataControlDto> input, Guid viewId)
    {
        var oldDatas = await _dataControlRepository.GetListAsync(a => a.ViewControlId.Equals(viewId));
        foreach (var inputDataControl in input)
        {
            var dataControl = oldDatas.FirstOrDefault(a => a.Id == inputDataControl.Id);
            if (dataControl == null)
            {
                await InsertDataAsync(inputDataControl, viewId);
            }
            else
            {
                await UpdateDataAsync(inputDataControl, dataControl);
            }
        }

        //删除不存在的数据
        var deleteDataList = oldDatas.Where(dataControl => input.All(a => a.Id != dataControl.Id));
        foreach (var item in deleteDataList)
        {
            await DeleteDataAsync(item);
        }
    }

    /// <summary>
    /// Same scoping rule as the view reconciler: a null viewId targets page-level buttons, and a
    /// value targets that view's buttons only, so the two sets never delete each other's rows.
    /// </summary>
    private async Task UpdatePageButtonAsync(List<PageButtonDto> input, Guid pageId, Guid? viewId)
    {
        var q = await _viewButtonRepository.GetQueryableAsync();
        var oldButtons = q.Where(a => a.PageDefinitionId == pageId)
            .Where(a => !a.ViewControlId.HasValue).ToList();
        if (viewId.HasValue)
        {
            //查询单个视图
            oldButtons = q.Where(a => a.PageDefinitionId == pageId)
                .Where(a => a.ViewControlId == viewId).ToList();
        }

        foreach (var inputViewButton in input)
        {
            var viewButton = oldButtons.FirstOrDefault(a => a.Id == inputViewButton.Id);
            if (viewButton == null)
            {
                await InsertButtonAsync(inputViewButton, pageId, viewId);
            }
            else
            {
                await UpdateButtonAsync(inputViewButton, viewButton);
            }
        }

        //删除不存在的页面按钮
        var deleteButtonList = oldButtons.Where(viewButton => input.All(a => a.Id != viewButton.Id));
        // Removed buttons have their procedure parameters cleared in memory before the delete.
        foreach (var viewButton in deleteButtonList)
        {
            //移除参数
            viewButton.ButtonProcedureParameters?.RemoveAll(m => true);
            await _viewButtonRepository.DeleteAsync(viewButton, autoSave: true);
        }
    }

    /// <summary>
    /// Stored join conditions are matched on JoinConditionId alone, and everything left unmatched
    /// is removed in a single DeleteManyAsync call after the upserts.
    /// </summary>
    private async Task UpdateJoinConditionAsync(List<JoinConditionDto> input, Guid viewId)
    {
        var oldJoinConditions = await _joinConditionRepository.GetListAsync(a => a.JoinConditionId == viewId);
        foreach (var joinConditionDto in input)
        {
            var joinCondition = oldJoinConditions.FirstOrDefault(a => a.Id == joinConditionDto.Id);
            if (joinCondition == null)
            {
                await InsertJoinCondition(joinConditionDto, viewId);
            }
            else
            {
                await UpdateJoinConditionAsync(joinConditionDto, joinCondition);
            }
        }

        await _joinConditionRepository.DeleteManyAsync(
            oldJoinConditions.Where(a => !input.Select(b => b.Id).Contains(a.Id)));
    }


    /// <summary>
    /// Data linkages are aggregates whose trigger conditions, assignments, page events and state
    /// controls are reconciled in memory on the entity. Only the linkage itself is passed to the
    /// repository.
    /// </summary>
    private async Task UpdateDataLinkageAsync(List<DataLinkageDto> input, Guid pageId)
    {
        var events = await _dataLinkageRepository.GetQueryableAsync();
        var oldDataLinkages = events.Where(a => a.PageDefinitionId == pageId).ToList();
        foreach (var inputDataLinkage in input)
        {
            var oldDataLink = oldDataLinkages.FirstOrDefault(a => a.Id == inputDataLinkage.Id);

            if (oldDataLink == null)
            {
                await InsertDataLinkageAsync(inputDataLinkage, pageId);
            }
            else
            {
                // Maps onto the tracked entity in place, then reconciles each child list before
                // the update is issued.
                var dataLink = ObjectMapper.Map(inputDataLinkage, oldDataLink);
                InsertOrUpdateTriggerCondition(dataLink, inputDataLinkage.TriggerConditions);
                InsertOrUpdateAssignment(dataLink, inputDataLinkage.Assignments);
                InsertOrUpdatePageEvent(dataLink, inputDataLinkage.PageEvents);
                InsertOrUpdatePageStateControl(dataLink, inputDataLinkage.PageStateControls);
                await _dataLinkageRepository.UpdateAsync(dataLink);
            }
        }

        // Linkages missing from the input have all four child collections emptied before the
        // linkage is deleted.
        var deleteDataLinkageList = oldDataLinkages.Where(dataLinkage =>
            input.All(a => a.Id != dataLinkage.Id));
        foreach (var dataLinkage in deleteDataLinkageList)
        {
            dataLinkage.Assignments.Clear();
            dataLinkage.TriggerConditions.Clear();
            dataLinkage.PageEvents.Clear();
            dataLinkage.PageStateControls.Clear();
            await _dataLinkageRepository.DeleteAsync(dataLinkage, autoSave: true);
        }
    }

    /// <summary>
    /// Synchronous counterpart of MapToGetOutputDtoAsync. It blocks on each repository call and
    /// leaves PageButtons unset; view buttons are still sorted inside MapToGetViewControlOutPutDto.
    /// </summary>
    protected override OutPageDefinitionDto MapToGetOutputDto(PageDefinition entity)
    {
        var dto = base.MapToGetOutputDto(entity);
        var layouts = _layoutControlRepository.GetListAsync(a => a.PageDefinitionId == entity.Id).Result;
        layouts = layouts.OrderBy(a => a.SortNo).ToList();
        dto.LayoutControls = ObjectMapper.Map<List<LayoutControl>, List<LayoutControlDto>>(layouts);
        var outViewControls = _viewControlRepository.GetListAsync(a => a.PageDefinitionId == entity.Id).Result;
        outViewControls = outViewControls.OrderBy(a => a.SortNo).ToList();
        var dataControls = _dataControlRepository
            .GetListAsync(a => outViewControls.Select(b => b.Id).Contains(a.ViewControlId)).Result;
        dataControls = dataControls.OrderBy(a => a.SortNo).ToList();
        var viewButtons = _viewButtonRepository.GetListAsync(a => a.PageDefinitionId == entity.Id).Result;

        dto.ViewControls = MapToGetViewControlOutPutDto(outViewControls, null, dataControls, dto.LayoutControls,
            viewButtons);
        var dataLinks = _dataLinkageRepository.GetListAsync(a => a.PageDefinitionId == entity.Id).Result
            .OrderBy(a => a.SortNo)
            .ToList();
        dto.DataLinkages = MapToGetDataLinkOutPutDto(dataLinks);
        return dto;
    }

    /// <summary>
    /// Sorts each linkage's four child lists by SortNo after mapping, because the mapped
    /// collections carry no defined order.
    /// </summary>
    protected List<DataLinkageDto> MapToGetDataLinkOutPutDto(List<DataLinkage> dataLinkages)
    {
        var dtos = ObjectMapper.Map<List<DataLinkage>, List<DataLinkageDto>>(dataLinkages);
        foreach (var dataLinkageDto in dtos)
        {
            dataLinkageDto.Assignments = dataLinkageDto.Assignments.OrderBy(a => a.SortNo).ToList();
            dataLinkageDto.PageEvents = dataLinkageDto.PageEvents.OrderBy(a => a.SortNo).ToList();
            dataLinkageDto.PageStateControls = dataLinkageDto.PageStateControls.OrderBy(a => a.SortNo).ToList();
            dataLinkageDto.TriggerConditions = dataLinkageDto.TriggerConditions.OrderBy(a => a.SortNo).ToList();
        }

        return dtos;
    }

    /// <summary>
    /// Loads every layout, view, data control and button of the page in a few flat queries, then
    /// assembles the view tree in memory through MapToGetViewControlOutPutDto, starting from the
    /// root level (null parent).
    /// </summary>
    protected override async Task<OutPageDefinitionDto> MapToGetOutputDtoAsync(PageDefinition entity)
    {
        var dto = ObjectMapper.Map<PageDefinition, OutPageDefinitionDto>(entity);
        var layouts = await _layoutControlRepository.GetListAsync(a => a.PageDefinitionId == entity.Id);
        layouts = layouts.OrderBy(a => a.SortNo).ToList();
        dto.LayoutControls = ObjectMapper.Map<List<LayoutControl>, List<LayoutControlDto>>(layouts);
        var outViewControls = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == entity.Id);
        outViewControls = outViewControls.OrderBy(a => a.SortNo).ToList();
        // A single query fetches the data controls of every view on the page; they are split per
        // view later.
        var dataControls =
            await _dataControlRepository.GetListAsync(a => outViewControls.Select(b => b.Id).Contains(a.ViewControlId));
        dataControls = dataControls.OrderBy(a => a.SortNo).ToList();
        var viewButtons = await _viewButtonRepository.GetListAsync(a => a.PageDefinitionId == entity.Id);
        viewButtons = viewButtons.OrderBy(a => a.SortNo).ToList();
        dto.ViewControls = MapToGetViewControlOutPutDto(outViewControls, null, dataControls, dto.LayoutControls,
            viewButtons);
        // GetValueOrDefault turns a null ViewControlId into Guid.Empty, so only page-level buttons
        // land here.
        dto.PageButtons = ObjectMapper.Map<List<PageButton>,List<PageButtonDto>>(viewButtons.Where(a=>a.ViewControlId.GetValueOrDefault()==Guid.Empty).OrderBy(a => a.SortNo).ToList());
        var dataLinks = _dataLinkageRepository.GetListAsync(a => a.PageDefinitionId == entity.Id).Result
            .OrderBy(a => a.SortNo)
            .ToList();
        dto.DataLinkages = MapToGetDataLinkOutPutDto(dataLinks);
        return dto;
    }

    public override async Task<OutPageDefinitionDto> GetAsync(Guid id)
    {
        var entity = await Repository.GetAsync(id);
        return await MapToGetOutputDtoAsync(entity);
    }

    /// <summary>
    /// Deletion is refused while any business menu has this page's Id as its AssociateKey, and the
    /// exception message names that menu's title. Child rows are not removed here.
    /// </summary>
    public override async Task DeleteAsync(Guid id)
    {
        var menu = await _businessMenuRepository.FirstOrDefaultAsync(a => a.AssociateKey == id);
        if (menu != null)
        {
            throw new Exception($"已挂载菜单：{menu.Title}，不允许删除");
        }

        await base.DeleteAsync(id);
    }


    /// <summary>
    /// Builds one tree level and recurses for children. Null parents and a null parentId both
    /// become Guid.Empty, so the root call picks views with no parent. Each child call passes the
    /// same flat lists, filtered by the current view's Id.
    /// </summary>
    private List<ViewControlDto> MapToGetViewControlOutPutDto(List<ViewControl> viewControls,
        Guid? parentId, List<DataControl> dataControls, List<LayoutControlDto> layoutControls,
        List<PageButton> pageButtons)
    {
        var dtos = ObjectMapper.Map<List<ViewControl>, List<ViewControlDto>>(viewControls
            .Where(a => a.ParentViewControlId.GetValueOrDefault() == parentId.GetValueOrDefault())
            .OrderBy(a => a.SortNo)
            .ToList());
        foreach (var controlDto in dtos)
        {
            controlDto.DataControls = ObjectMapper.Map<List<DataControl>, List<DataControlDto>>(
                dataControls.Where(a => a.ViewControlId == controlDto.Id)
                    .OrderBy(a => a.SortNo)
                    .ToList());
            //视图布局编码
            controlDto.LayoutControlCode = layoutControls.FirstOrDefault(a => a.Id == controlDto.LayoutControlId)?.Code;
            controlDto.ViewButtons = ObjectMapper.Map<List<PageButton>, List<PageButtonDto>>(
                pageButtons.Where(a => a.ViewControlId == controlDto.Id)
                    .OrderBy(a => a.SortNo)
                    .ToList());
            // Join conditions are queried once per view at every tree level, restricted to the
            // view join type.
            var joins = _joinConditionRepository
                .GetListAsync(
                    a => a.JoinConditionType == JoinConditionType.ViewJoinCondition &&
                         a.JoinConditionId == controlDto.Id).Result;
            controlDto.JoinConditions = ObjectMapper.Map<List<JoinCondition>, List<JoinConditionDto>>(
                joins.OrderBy(a => a.SortNo)
                    .ToList());
            controlDto.ViewControls =
                MapToGetViewControlOutPutDto(viewControls, controlDto.Id, dataControls, layoutControls, pageButtons);
        }

        return dtos;
    }

    /// <summary>
    /// Views on the layout are deleted first through the recursive view delete, so no view row
    /// keeps pointing at a removed layout.
    /// </summary>
    private async Task DeleteLayoutAsync(LayoutControl input)
    {
        var views = await _viewControlRepository.GetListAsync(a => a.LayoutControlId.Equals(input.Id));
        foreach (var viewControl in views)
        {
            await DeleteViewAsync(viewControl);
        }

        await _layoutControlRepository.DeleteAsync(input, autoSave: true);
    }

    /// <summary>
    /// Deletes depth-first: child views, then data controls, view join conditions and buttons, and
    /// the view row last. Each call saves immediately.
    /// </summary>
    private async Task DeleteViewAsync(ViewControl input)
    {
        //子视图
        var childView =
            await _viewControlRepository.GetListAsync(a => a.ParentViewControlId == input.Id);
        foreach (var childViewControl in childView)
        {
            await DeleteViewAsync(childViewControl);
        }

        //数据
        var dataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId.Equals(input.Id));
        foreach (var dataControl in dataControls)
        {
            await DeleteDataAsync(dataControl);
        }

        //Join条件
        var joinConditions =
            await _joinConditionRepository.GetListAsync(a =>
                a.JoinConditionType == JoinConditionType.ViewJoinCondition &&
                a.JoinConditionId == input.Id);
        foreach (var joinCondition in joinConditions)
        {
            await DeleteJoinConditionAsync(joinCondition);
        }

        //按钮
        var buttons =
            await _viewButtonRepository.GetListAsync(a => a.ViewControlId == input.Id);
        foreach (var button in buttons)
        {
            await DeletePageButtonAsync(button);
        }

        await _viewControlRepository.DeleteAsync(input, autoSave: true);
    }


    private async Task DeleteDataAsync(DataControl input)
    {
        await _dataControlRepository.DeleteAsync(input, autoSave: true);
    }

    private async Task DeleteJoinConditionAsync(JoinCondition input)
    {
        await _joinConditionRepository.DeleteAsync(input, autoSave: true);
    }

    private async Task DeletePageButtonAsync(PageButton input)
    {
        await _viewButtonRepository.DeleteAsync(input, autoSave: true);
    }


    private async Task InsertLayoutAsync(LayoutControlDto input, Guid parentId)
    {
        var layout = ObjectMapper.Map<LayoutControlDto, LayoutControl>(input);
        layout.PageDefinitionId = parentId;
        // Any Id carried by the DTO is replaced with a newly generated one.
        layout.SetGuidForId(GuidGenerator.Create());
        await _layoutControlRepository.InsertAsync(layout, autoSave: true);
    }


    /// <summary>
    /// The layout is looked up by page and LayoutControlCode; if no layout with that code exists,
    /// the lookup fails before the view is inserted. The view is saved first so that its new Id can
    /// parent the nested rows.
    /// </summary>
    private async Task InsertViewAsync(ViewControlDto input, Guid pageId)
    {
        var view = ObjectMapper.Map<ViewControlDto, ViewControl>(input);
        //视图布局编码
        var layoutControl = await _layoutControlRepository.GetAsync(a => a.PageDefinitionId == pageId && a.Code == input.LayoutControlCode);
        view.LayoutControlId = layoutControl.Id;
        view.SetGuidForId(GuidGenerator.Create());
        input.PageDefinitionId = pageId;
        view.PageDefinitionId = pageId;
        await _viewControlRepository.InsertAsync(view, autoSave: true);

        //插入数据
        foreach (var data in input.DataControls)
        {
            await InsertDataAsync(data, view.Id);
        }

        //插入视图
        foreach (var viewControl in input.ViewControls)
        {
            // Each nested view is re-parented to the just-created Id, since the DTO's own Id has
            // been discarded.
            viewControl.ParentViewControlId = view.Id;
            await InsertViewAsync(viewControl, pageId);
        }

        //插入JoinCondition
        foreach (var joinCondition in input.JoinConditions)
        {
            await InsertJoinCondition(joinCondition, view.Id);
        }

        //插入页面按钮
        foreach (var pageButton in input.ViewButtons)
        {
            // Passing the view Id makes these buttons view-level, which keeps them out of the
            // page-level button set.
            await InsertButtonAsync(pageButton, pageId, view.Id);
        }
    }

    private async Task InsertJoinCondition(JoinConditionDto joinCondition, Guid parentId)
    {
        var data = ObjectMapper.Map<JoinConditionDto, JoinCondition>(joinCondition);
        data.JoinConditionId = parentId;
        data.SetGuidForId(GuidGenerator.Create());
        await _joinConditionRepository.InsertAsync(data, autoSave: true);
    }


    private async Task InsertDataAsync(DataControlDto input, Guid parentId)
    {
        var data = ObjectMapper.Map<DataControlDto, DataControl>(input);
        data.ViewControlId = parentId;
        data.SetGuidForId(GuidGenerator.Create());
        await _dataControlRepository.InsertAsync(data, autoSave: true);
    }


    private async Task InsertButtonAsync(PageButtonDto input, Guid pageId, Guid? viewId)
    {
        var data = ObjectMapper.Map<PageButtonDto, PageButton>(input);
        data.PageDefinitionId = pageId;
        data.ViewControlId = viewId;
        data.SetGuidForId(GuidGenerator.Create());
        await _viewButtonRepository.InsertAsync(data, autoSave: true);
    }

    /// <summary>
    /// The child collections are filled through the same upsert helpers used on update. On a new
    /// entity they start empty, so every incoming child is added with a fresh Id.
    /// </summary>
    private async Task InsertDataLinkageAsync(DataLinkageDto input, Guid pageId)
    {
        var dataLinkage = ObjectMapper.Map<DataLinkageDto, DataLinkage>(input);
        dataLinkage.PageDefinitionId = pageId;
        dataLinkage.SetGuidForId(GuidGenerator.Create());
        InsertOrUpdateTriggerCondition(dataLinkage, input.TriggerConditions);
        InsertOrUpdateAssignment(dataLinkage, input.Assignments);
        InsertOrUpdatePageEvent(dataLinkage, input.PageEvents);
        InsertOrUpdatePageStateControl(dataLinkage, input.PageStateControls);
        await _dataLinkageRepository.InsertAsync(dataLinkage, autoSave: true);
    }

    /// <summary>
    /// Removes stored events whose Id is absent from the input, then maps matched ones in place and
    /// appends the rest with new Ids. For example, stored {E1,E2} and input {E2,X} leave E2 updated
    /// plus a new entry for X. The three helpers that follow apply the same rule to their own
    /// collections.
    /// </summary>
    private void InsertOrUpdatePageEvent(DataLinkage data, List<PageEventDto> pageEvents)
    {
        data.PageEvents ??= new List<PageEvent>();
        data.PageEvents.RemoveAll(a => pageEvents.All(b => b.Id != a.Id));
        foreach (var pageEvent in pageEvents)
        {
            var oldPageEvent = data.PageEvents.FirstOrDefault(a => a.Id == pageEvent.Id);
            if (oldPageEvent == null)
            {
                var newPageEvent = ObjectMapper.Map<PageEventDto, PageEvent>(pageEvent);
                newPageEvent.SetGuidForId(GuidGenerator.Create());
                data.PageEvents.Add(newPageEvent);
            }
            else
            {
                ObjectMapper.Map(pageEvent, oldPageEvent);
            }
        }
    }

    private void InsertOrUpdatePageStateControl(DataLinkage data, List<PageStateControlDto> pageStateControls)
    {
        data.PageStateControls ??= new List<PageStateControl>();
        data.PageStateControls.RemoveAll(a => pageStateControls.All(b => b.Id != a.Id));
        foreach (var pageStateControl in pageStateControls)
        {
            var oldPageStateControl = data.PageStateControls.FirstOrDefault(a => a.Id == pageStateControl.Id);
            if (oldPageStateControl == null)
            {
                var newPageStateControl = ObjectMapper.Map<PageStateControlDto, PageStateControl>(pageStateControl);
                newPageStateControl.SetGuidForId(GuidGenerator.Create());
                data.PageStateControls.Add(newPageStateControl);
            }
            else
            {
                ObjectMapper.Map(pageStateControl, oldPageStateControl);
            }
        }
    }

    private void InsertOrUpdateTriggerCondition(DataLinkage data, List<TriggerConditionDto> triggers)
    {
        data.TriggerConditions ??= new List<TriggerCondition>();
        data.TriggerConditions.RemoveAll(a => triggers.All(b => b.Id != a.Id));
        foreach (var trigger in triggers)
        {
            var oldTrigger = data.TriggerConditions.FirstOrDefault(a => a.Id == trigger.Id);
            if (oldTrigger == null)
            {
                var newTrigger = ObjectMapper.Map<TriggerConditionDto, TriggerCondition>(trigger);
                newTrigger.SetGuidForId(GuidGenerator.Create());
                data.TriggerConditions.Add(newTrigger);
            }
            else
            {
                ObjectMapper.Map(trigger, oldTrigger);
            }
        }
    }

    private void InsertOrUpdateAssignment(DataLinkage data, List<AssignmentDto> assignments)
    {
        data.Assignments ??= new List<Assignment>();
        data.Assignments.RemoveAll(a => assignments.All(b => b.Id != a.Id));
        foreach (var assignment in assignments)
        {
            var oldAssignment = data.Assignments.FirstOrDefault(a => a.Id == assignment.Id);
            if (oldAssignment == null)
            {
                var newAssignment = ObjectMapper.Map<AssignmentDto, Assignment>(assignment);
                newAssignment.SetGuidForId(GuidGenerator.Create());
                data.Assignments.Add(newAssignment);
            }
            else
            {
                ObjectMapper.Map(assignment, oldAssignment);
            }
        }
    }


    private async Task UpdateLayoutAsync(LayoutControlDto input, LayoutControl entity)
    {
        ObjectMapper.Map(input, entity);
        await _layoutControlRepository.UpdateAsync(entity, autoSave: true);
    }

    /// <summary>
    /// After the view row is saved, its buttons, child views, join conditions and data controls are
    /// each reconciled against the DTO, using the stored PageDefinitionId rather than any value
    /// sent by the client.
    /// </summary>
    private async Task UpdateViewAsync(ViewControlDto input, ViewControl entity)
    {
        ObjectMapper.Map(input, entity);
        await _viewControlRepository.UpdateAsync(entity, autoSave: true);
        await UpdatePageButtonAsync(input.ViewButtons, entity.PageDefinitionId, entity.Id);
        await UpdateViewAsync(input.ViewControls, entity.PageDefinitionId, entity.Id);
        await UpdateJoinConditionAsync(input.JoinConditions, entity.Id);
        await UpdateDataAsync(input.DataControls, entity.Id);
    }

    private async Task UpdateDataAsync(DataControlDto input, DataControl entity)
    {
        ObjectMapper.Map(input, entity);
        await _dataControlRepository.UpdateAsync(entity, autoSave: true);
    }

    private async Task UpdateButtonAsync(PageButtonDto input, PageButton entity)
    {
        ObjectMapper.Map(input, entity);
        await _viewButtonRepository.UpdateAsync(entity, autoSave: true);
    }

    private async Task UpdateJoinConditionAsync(JoinConditionDto input, JoinCondition entity)
    {
        ObjectMapper.Map(input, entity);
        await _joinConditionRepository.UpdateAsync(entity, autoSave: true);
    }

    /// <summary>
    /// Delegates to the view control manager and maps its event-transfer objects to DTOs.
    /// </summary>
    public async Task<List<ViewStructDto>> GetPageStruct(Guid pageId)
    {
        var pageStruct = await _viewControlManager.GetPageStruct(pageId);
        return ObjectMapper.Map<List<ViewStructEto>, List<ViewStructDto>>(pageStruct);
    }

    public async Task<ViewStructDto> GetViewStruct(Guid viewId)
    {
        var viewStruct = await _viewControlManager.GetViewStruct(viewId);
        return ObjectMapper.Map<ViewStructEto, ViewStructDto>(viewStruct);
    }

    /// <summary>
    /// Returns MES-type pages, each with the buttons that are print buttons or are bound to a
    /// print. Those buttons are fetched for all the pages in one query and grouped per page in
    /// memory.
    /// </summary>
    public async Task<List<MesPageDto>> GetMesPage()
    {
        var data = await Repository.GetListAsync(a => a.PageType == PageType.Mes);
        var mes = ObjectMapper.Map<List<PageDefinition>, List<MesPageDto>>(data);
        var pageIds = data.Select(a => a.Id).ToList();
        var prints = await _viewButtonRepository.GetListAsync(a => pageIds.Contains(a.PageDefinitionId)
                                                                   && (a.ButtonCategory == ButtonType.PrintButton ||
                                                                       a.BindPrintId.HasValue));
        foreach (var mesPageDto in mes)
        {
            var print = prints.Where(a => a.PageDefinitionId == mesPageDto.Id).ToList();
            mesPageDto.Prints.AddRange(ObjectMapper.Map<List<PageButton>, List<PrintDto>>(print)
            );
        }

        return mes;
    }
}
