/*
 * Service contract for scheduled jobs: CRUD on jobs with their steps, switching a job on or off,
 * starting a run at once, and reading single or paged run histories and each job's status and next
 * run time.
 */
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.History;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Jobs;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

public interface IScheduleJobAppService : IApplicationService
{
    Task<JobDto> GetAsync(Guid id);
    Task<PagedResultDto<JobDto>> GetListAsync(JobQueryDto input);
    Task<JobDto> CreateAsync(CreateUpdateJobDto input);
    Task<JobDto> UpdateAsync(Guid id, CreateUpdateJobDto input);
    Task DeleteAsync(Guid id);
    Task ToggleJobStatusAsync(Guid id, bool isEnabled);
    Task RunJobNowAsync(Guid id);
    Task<HistoryDto> GetHistoryAsync(Guid id);
    Task<PagedResultDto<HistoryDto>> GetHistoriesAsync(HistoryQueryDto input);
    Task<PagedResultDto<JobStatusDto>> GetJobStatusesAsync(JobQueryDto input);
}
