/*
 * Provides CRUD for holiday arrangements on top of ABP's AutoCrudAppService and keeps the calendar
 * in step with each change. Lists can be narrowed by substring matches on description and holiday
 * name. Create inserts the arrangement and then has the calendar manager apply it, while update
 * and delete first have the manager revert the arrangement's effect. Update then applies it again
 * once the base update has run. A second class registers the AutoMapper maps for arrangements and
 * make-up classes.
 */
using AutoMapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class HolidayArrangementAppService: AutoCrudAppService<HolidayArrangement, HolidayArrangementDto,HolidayArrangementDto, HolidayArrangementFilterDto, CreateUpdateHolidayArrangementDto, CreateUpdateHolidayArrangementDto>, IHolidayArrangementAppService
{
    private readonly ICalendarManager _calendarManager;

    public HolidayArrangementAppService(IRepository<HolidayArrangement,Guid> repository, ICalendarManager calendarManager) : base(repository)
    {
        _calendarManager = calendarManager;
    }

    protected override async Task<IQueryable<HolidayArrangement>> CreateFilteredQueryAsync(HolidayArrangementFilterDto input)
    {
        var queryable = await base.CreateFilteredQueryAsync(input);

        // WhereIf adds each filter only when that input field is non-empty, so with both fields
        // empty the base query is returned unchanged.
        return queryable.WhereIf(!input.Description.IsNullOrEmpty(), a => a.Description.Contains(input.Description))
            .WhereIf(!input.HolidayName.IsNullOrEmpty(), a => a.HolidayName.Contains(input.HolidayName));
    }
    public override async Task<HolidayArrangementDto> CreateAsync(CreateUpdateHolidayArrangementDto input)
    {
        var entity = await MapToEntityAsync(input);
        // The entity is inserted first, and only then passed to the calendar manager to apply.
        await Repository.InsertAsync(entity);
        await _calendarManager.ApplyHolidayArrangementAsync(entity);
        return await MapToGetOutputDtoAsync(entity);
    }

    public override async Task<HolidayArrangementDto> UpdateAsync(Guid id, CreateUpdateHolidayArrangementDto input)
    {
        var entity = await GetEntityByIdAsync(id);
        // The arrangement's effect is reverted while the entity still holds its stored values,
        // before the base update saves the new ones.
        await _calendarManager.RevertHolidayArrangementAsync(entity);
        var ret = await base.UpdateAsync(id, input);
        await _calendarManager.ApplyHolidayArrangementAsync(entity);
        return ret;
    }

    public override async Task DeleteAsync(Guid id)
    {
        var entity = await GetEntityByIdAsync(id);
        // Revert runs while the arrangement still exists, before the base delete removes it.
        await _calendarManager.RevertHolidayArrangementAsync(entity);
        await base.DeleteAsync(id);
    }
}

/// <summary>
/// Maps arrangements to and from HolidayArrangementDto, maps create/update input one way into the
/// entity, and maps make-up classes both ways with their DTO.
/// </summary>
public class HolidayArrangementProfile : Profile
{
    public HolidayArrangementProfile()
    {
        CreateMap<HolidayArrangementDto, HolidayArrangement>().ReverseMap();
        CreateMap<CreateUpdateHolidayArrangementDto, HolidayArrangement>();
        CreateMap<MakeUpClass, MakeUpClassDto>().ReverseMap();
    }
}
