/*
 * Manages scheduled jobs and keeps the stored job rows and the job scheduler in step. Create and
 * update validate the input, check the policy, build a cron expression from the mapped entity and
 * save it at once, then schedule or reschedule the job. Delete unschedules the job before removing
 * the row. Toggling a job persists its flag and then schedules or unschedules it, and run-now
 * triggers it at once. The read side pages through run history and job status summaries, using
 * shared sorting and paging helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.History;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Jobs;
using MideMex.MidaLia.SystemDictionaries.ScheduledTasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Validation;
using Volo.Abp.ObjectMapping;
using Microsoft.Extensions.Logging;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

public class ScheduleJobAppService : AutoCrudAppService<ScheduleJob, JobDto, JobDto, JobQueryDto, CreateUpdateJobDto, CreateUpdateJobDto>
    , IScheduleJobAppService
{
    private readonly IRepository<JobHistory, Guid> _historyRepository;
    private readonly IScheduleConverter _scheduleConverter;
    private readonly IJobScheduler _jobScheduler;
    private readonly IObjectValidator _objectValidator;
    private readonly ILogger<ScheduleJobAppService> _logger;
    /// <summary>
    /// Injected mapper used for the history DTOs; UpdateAsync maps through the inherited
    /// ObjectMapper property instead.
    /// </summary>
    private readonly IObjectMapper _objectMapper;
    
    public ScheduleJobAppService(
        IRepository<ScheduleJob, Guid> repository,
        IObjectMapper objectMapper,
        ILogger<ScheduleJobAppService> logger,
        IObjectValidator objectValidator,
        IJobScheduler jobScheduler,
        IScheduleConverter scheduleConverter,
        IRepository<JobHistory, Guid> historyRepository) : base(repository)
    {
        _objectMapper = objectMapper;
        _logger = logger;
        _objectValidator = objectValidator;
        _jobScheduler = jobScheduler;
        _scheduleConverter = scheduleConverter;
        _historyRepository = historyRepository;
    }

    public override async Task<JobDto> CreateAsync(CreateUpdateJobDto input)
    {
        await _objectValidator.ValidateAsync(input);
        // Frequency-specific rules run right after attribute validation, so a Daily job without
        // DayInterval fails before the policy check and before anything is persisted.
        ValidateScheduleConfig(input);
        await CheckCreatePolicyAsync();

        var entity = await MapToEntityAsync(input);
        // The cron expression is derived from the mapped entity rather than the DTO, and it must
        // be set before the insert so the saved row carries it.
        entity.CronExpression = _scheduleConverter.ConvertToCronExpression(entity);

        TryToSetTenantId(entity);
        // autoSave writes the row before the scheduler is called below.
        await Repository.InsertAsync(entity, autoSave: true);
        
        // Disabled jobs are stored but not scheduled; ToggleJobStatusAsync schedules them later.
        if (entity.IsEnabled)
        {
            await _jobScheduler.ScheduleJobAsync(entity);
        }

        _logger.LogInformation("Created new job: {JobName} (ID: {JobId})", entity.Name, entity.Id);
        return await MapToGetOutputDtoAsync(entity);
    }

    public override async Task<JobDto> UpdateAsync(Guid id, CreateUpdateJobDto input)
    {
        await _objectValidator.ValidateAsync(input);
        ValidateScheduleConfig(input);
        await CheckUpdatePolicyAsync();

        var entity = await GetEntityByIdAsync(id);
        ObjectMapper.Map(input, entity);
        entity.CronExpression = _scheduleConverter.ConvertToCronExpression(entity);

        await Repository.UpdateAsync(entity, autoSave: true);
        // Reschedule is called on every update whatever IsEnabled holds, so the scheduler picks up
        // the recomputed cron.
        await _jobScheduler.RescheduleJobAsync(entity);
        
        _logger.LogInformation("Updated job: {JobName} (ID: {JobId})", entity.Name, entity.Id);
        return await MapToGetOutputDtoAsync(entity);
    }

    public override async Task DeleteAsync(Guid id)
    {
        // The job is loaded first so the scheduler gets the entity, and its name and ID are still
        // at hand for the log after the row is deleted.
        var job = await Repository.GetAsync(id);
        await _jobScheduler.UnScheduleJobAsync(job);
        await base.DeleteAsync(id);
        _logger.LogInformation("Deleted job: {JobName} (ID: {JobId})", job.Name, job.Id);
    }

    protected override async Task<IQueryable<ScheduleJob>> CreateFilteredQueryAsync(JobQueryDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        
        // WhereIf adds each filter only when its criterion is supplied. The enum values are cast
        // to int to match int-typed columns, and Name is a substring match that is skipped for
        // null or empty input.
        return query
            .WhereIf(input.Frequency.HasValue, a=>a.Frequency == (int)input.Frequency)
            .WhereIf(input.LastStatus.HasValue, a=>a.LastStatus == (int)input.LastStatus)
            .WhereIf(input.IsEnabled.HasValue, a=>a.IsEnabled == input.IsEnabled)
            .WhereIf(!string.IsNullOrEmpty(input.Name), a=>a.Name.Contains(input.Name))
            ;
    }

    public async Task ToggleJobStatusAsync(Guid id, bool isEnabled)
    {
        await CheckUpdatePolicyAsync();
        var job = await Repository.GetAsync(id);
        job.IsEnabled = isEnabled;
        
        // Saved without autoSave, so the change is written when the surrounding unit of work
        // saves.
        await Repository.UpdateAsync(job);
        
        if (isEnabled)
        {
            await _jobScheduler.ScheduleJobAsync(job);
            _logger.LogInformation("Enabled job: {JobName} (ID: {JobId})", job.Name, job.Id);
        }
        else
        {
            await _jobScheduler.UnScheduleJobAsync(job);
            _logger.LogInformation("Disabled job: {JobName} (ID: {JobId})", job.Name, job.Id);
        }
    }

    public async Task RunJobNowAsync(Guid id)
    {
        await CheckUpdatePolicyAsync();
        var job = await Repository.GetAsync(id);
        // The job is triggered whatever its IsEnabled value, and this still requires the update
        // permission.
        await _jobScheduler.TriggerJobNowAsync(job);
        _logger.LogInformation("Manually triggered job: {JobName} (ID: {JobId})", job.Name, job.Id);
    }

    public async Task<HistoryDto> GetHistoryAsync(Guid id)
    {
        // The id here is a history record's own ID, not a job ID.
        var history = await _historyRepository.GetAsync(id);
        return _objectMapper.Map<JobHistory, HistoryDto>(history);
    }

    public async Task<PagedResultDto<HistoryDto>> GetHistoriesAsync(HistoryQueryDto input)
    {
        var query = await _historyRepository.GetQueryableAsync();
        
        // The supplied filters combine with AND.
        if (input.JobId.HasValue)
        {
            query = query.Where(h => h.JobId == input.JobId.Value);
        }
        if (input.Status.HasValue)
        {
            query = query.Where(h => h.Status == input.Status.Value);
        }
        if (input.StartDate.HasValue)
        {
            // Both ends of the range are inclusive and apply to StartTime, so a run starting
            // exactly at EndDate is still kept.
            query = query.Where(h => h.StartTime >= input.StartDate.Value);
        }
        if (input.EndDate.HasValue)
        {
            query = query.Where(h => h.StartTime <= input.EndDate.Value);
        }

        // The count is taken before sorting and paging so the total covers all matches. For
        // example, 45 matches with MaxResultCount 10 return 10 items and a total of 45.
        var totalCount = await AsyncExecuter.CountAsync(query);
        query = ApplySorting(query, input);
        query = ApplyPaging(query, input);

        var histories = await AsyncExecuter.ToListAsync(query);
        var dtos = _objectMapper.Map<List<JobHistory>, List<HistoryDto>>(histories);

        return new PagedResultDto<HistoryDto>(totalCount, dtos);
    }

    public async Task<PagedResultDto<JobStatusDto>> GetJobStatusesAsync(JobQueryDto input)
    {
        // Only Name and IsEnabled filter job statuses; Frequency and LastStatus from the same
        // query DTO are not applied here.
        var query = await Repository.GetQueryableAsync();

        // 应用过滤条件
        if (!string.IsNullOrEmpty(input.Name))
        {
            query = query.Where(j => j.Name.Contains(input.Name));
        }
        if (input.IsEnabled.HasValue)
        {
            query = query.Where(j => j.IsEnabled == input.IsEnabled.Value);
        }

        var totalCount = await AsyncExecuter.CountAsync(query);
        query = ApplySorting(query, input);
        query = ApplyPaging(query, input);

        var jobs = await AsyncExecuter.ToListAsync(query);
        // The projection runs in memory on the page already loaded, reporting LastStatus as the
        // current status.
        var dtos = jobs.Select(j => new JobStatusDto
        {
            JobId = j.Id,
            JobName = j.Name,
            Status = j.LastStatus,
            NextRunTime = j.PlanNextRunTime  // 直接使用下次执行时间
        }).ToList();

        return new PagedResultDto<JobStatusDto>(totalCount, dtos);
    }

    private void ValidateScheduleConfig(CreateUpdateJobDto input)
    {
        // Frequencies other than Daily, Weekly and Custom pass without any check. Weekly rejects
        // both a null and an empty WeekDays list.
        switch (input.Frequency)
        {
            case ScheduleFrequency.Daily:
                if (!input.DayInterval.HasValue)
                {
                    throw new UserFriendlyException("Day interval is required for daily frequency");
                }
                break;

            case ScheduleFrequency.Weekly:
                if (input.WeekDays == null || !input.WeekDays.Any())
                {
                    throw new UserFriendlyException("At least one week day must be selected for weekly frequency");
                }
                break;

            case ScheduleFrequency.Custom:
                if (string.IsNullOrWhiteSpace(input.CustomCron))
                {
                    throw new UserFriendlyException("Custom cron expression is required for custom frequency");
                }
                break;
        }
    }

    private IQueryable<T> ApplySorting<T>(IQueryable<T> query, PagedAndSortedResultRequestDto input) where T : Entity<Guid>
    {
        //Try to sort query if available
        if (!string.IsNullOrEmpty(input.Sorting))
        {
            // The sorting text is parsed by System.Linq.Dynamic.Core, so a value such as "Name
            // desc" becomes an OrderByDescending on Name.
            return query.OrderBy(input.Sorting);
        }
        
        //IQueryable.Take requires sorting, so we should sort if Take will be used.
        return query.OrderByDescending(e => e.Id);
    }
    
    private IQueryable<T> ApplyPaging<T>(IQueryable<T> query, PagedResultRequestDto input)
    {
        // PageBy skips SkipCount rows and takes MaxResultCount, so with SkipCount 20 and
        // MaxResultCount 10 it returns rows 21 to 30 of the sorted query.
        return query.PageBy(input);
    }
}
