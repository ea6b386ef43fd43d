/*
 * Manages schedule entries on user calendars. Creation and every edit or deletion go through the
 * schedule manager, while reads query the repository directly and map the results to ScheduleDto.
 * Edits and deletions come in three scopes: one date, one date and the ones after it, or every
 * schedule sharing a batch id. UpdateAsync either deletes and recreates the schedule or modifies
 * it for a single date, depending on whether it is cross-day or its dates change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class ScheduleAppService : ApplicationService, IScheduleAppService
{
    private readonly IScheduleManager _scheduleManager;
    private readonly IRepository<Schedule, Guid> _scheduleRepository;

    public ScheduleAppService(IScheduleManager scheduleManager, IRepository<Schedule, Guid> scheduleRepository)
    {
        _scheduleManager = scheduleManager;
        _scheduleRepository = scheduleRepository;
    }

    public async Task<ScheduleDto> CreateAsync(CreateUpdateScheduleDto input)
    {
        var schedule = await _scheduleManager.CreateScheduleAsync(input.UserCalendarId, input.Title, input.StartDate,
            input.StartTime, input.EndDate, input.EndTime, input.RepetitiveMethod, input.IsFullDay, input.Participants, input.Description, input.RemindTime, input.BeForeStartMinutes);
        return ObjectMapper.Map<Schedule, ScheduleDto>(schedule);
    }

    public async Task<ListResultDto<ScheduleDto>> GetByDateRangeAsync(GetListScheduleDto input)
    {
        // This is an overlap test: a schedule is kept when it starts on or before the range end,
        // ends on or after the range start, and belongs to one of the requested calendars. For
        // example, with a range of the 5th to the 10th, a schedule spanning the 8th to the 12th is
        // included, but one spanning the 11th to the 12th is not. The optional Title text is
        // matched against either title or description.
        var schedules = (await _scheduleRepository.GetQueryableAsync())
            .Where(s=>s.StartDate <= input.EndDate && s.EndDate >= input.StartDate && input.UserCalendarIds.Contains(s.UserCalendarId))
            .WhereIf(!input.Title.IsNullOrEmpty(), a=>a.Title.Contains(input.Title) || a.Description.Contains(input.Title))
            .ToList();
        return new ListResultDto<ScheduleDto>(ObjectMapper.Map<List<Schedule>, List<ScheduleDto>>(schedules));
    }

    public async Task<ScheduleDto> GetAsync(Guid id)
    {
        // The ABP repository's GetAsync throws EntityNotFoundException when no schedule has this
        // id.
        var schedule= await _scheduleRepository.GetAsync(id);
        return ObjectMapper.Map<Schedule, ScheduleDto>(schedule);
    }

    public async Task<ScheduleDto> UpdateAsync(Guid id, CreateUpdateScheduleDto input)
    {
        var schedule= await _scheduleRepository.GetAsync(id);
        // Cross-day schedules, and any whose start or end date changes, are deleted and built
        // again from the full input by the manager. The DTO returned then describes the newly
        // created schedule, not the deleted one.
        if (schedule.IsCrossDay() || schedule.StartDate != input.StartDate || schedule.EndDate != input.EndDate)
        {
            await _scheduleRepository.DeleteAsync(schedule);
            var newSchedule = await _scheduleManager.CreateScheduleAsync(input.UserCalendarId, input.Title, input.StartDate,
                input.StartTime, input.EndDate, input.EndTime, input.RepetitiveMethod, input.IsFullDay, input.Participants, input.Description, input.RemindTime, input.BeForeStartMinutes);
            return ObjectMapper.Map<Schedule, ScheduleDto>(newSchedule);
        }

        // input.StartDate serves as the target date here, and in this branch it equals the stored
        // start date.
        var updatedSchedule = await _scheduleManager.ModifySingleDateAsync(id, input.StartDate, input.Title, input.StartTime,
            input.EndTime, input.IsFullDay, input.Participants, input.Description, input.RemindTime, input.BeForeStartMinutes);
        return ObjectMapper.Map<Schedule, ScheduleDto>(updatedSchedule);
    }

    public async Task<ScheduleDto> ModifySingleDateAsync(Guid id, UpdateScheduleDto input)
    {
        // TargetDate selects which occurrence the manager changes, and the schedule it returns is
        // what gets mapped.
        var schedule = await _scheduleManager.ModifySingleDateAsync(id, input.TargetDate, input.Title, input.StartTime, input.EndTime, input.IsFullDay, input.Participants, input.Description,  input.RemindTime, input.BeForeStartMinutes);
        return ObjectMapper.Map<Schedule, ScheduleDto>(schedule);
    }

    public async Task<ScheduleDto> ModifySingleDateAndFutureAsync(Guid id, UpdateScheduleDto input)
    {
        // This takes the same arguments as the single-date edit, but the manager applies the
        // change from TargetDate onward.
        var schedule = await _scheduleManager.ModifySingleDateAndFutureAsync(id, input.TargetDate, input.Title, input.StartTime, input.EndTime, input.IsFullDay, input.Participants, input.Description,  input.RemindTime, input.BeForeStartMinutes);
        return ObjectMapper.Map<Schedule, ScheduleDto>(schedule);
    }

    public async Task ModifyAllByBatchIdAsync(Guid batchId, CreateUpdateScheduleDto input)
    {
        // No start or end dates are passed, so a batch-wide edit changes times and details but not
        // dates.
        await _scheduleManager.ModifyAllByBatchIdAsync(batchId, input.Title, input.StartTime, input.EndTime, input.IsFullDay, input.Participants, input.Description, input.RemindTime, input.BeForeStartMinutes);
    }

    public async Task DeleteSingleDateAsync(Guid id, DateOnly targetDate)
    {
        await _scheduleManager.DeleteSingleDateAsync(id, targetDate);
    }

    public async Task DeleteSingleDateAndFutureAsync(Guid id, DateOnly targetDate)
    {
        // This endpoint calls the manager's DeleteCurrentAndFutureAsync, which removes the target
        // date and later ones.
        await _scheduleManager.DeleteCurrentAndFutureAsync(id, targetDate);
    }

    public async Task DeleteAllByBatchIdAsync(Guid batchId)
    {
        await _scheduleManager.DeleteAllByBatchIdAsync(batchId);
    }
}
