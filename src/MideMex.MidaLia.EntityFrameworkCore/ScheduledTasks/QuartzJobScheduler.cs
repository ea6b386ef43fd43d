/*
 * Schedules database-defined jobs on the in-process Quartz scheduler and runs them.
 * QuartzJobScheduler names each Quartz job and cron trigger after the job's Id, keeps the tenant
 * in the job data and records the next planned run on the entity. ScheduleJobRunner reads the
 * tenant and Id back, runs the steps' SQL in order on the platform database and writes a history.
 * ScheduledJobsStarter hands every enabled job of every tenant to the scheduler at startup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.History;
using MideMex.MidaLia.SystemDictionaries.ScheduledTasks;
using Quartz;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

/// <summary>
/// 作业调度，基于进程内的 Quartz 调度器（随主机启动）；作业以其 Id 为 Quartz 作业与触发器的名称
/// </summary>
public class QuartzJobScheduler : IJobScheduler, ITransientDependency
{
    private readonly ISchedulerFactory _schedulerFactory;
    private readonly IRepository<ScheduleJob, Guid> _jobRepository;

    public QuartzJobScheduler(ISchedulerFactory schedulerFactory, IRepository<ScheduleJob, Guid> jobRepository)
    {
        _schedulerFactory = schedulerFactory;
        _jobRepository = jobRepository;
    }

    public async Task ScheduleJobAsync(ScheduleJob job)
    {
        var scheduler = await _schedulerFactory.GetScheduler();
        var trigger = TriggerBuilder.Create().WithIdentity(job.Id.ToString()).WithCronSchedule(job.CronExpression).Build();
        // A cron expression Quartz cannot parse throws when the trigger is built. Replacing swaps
        // any job and trigger already held under this Id, so an edited cron takes effect, and the
        // first fire time becomes PlanNextRunTime.
        DateTimeOffset firstRunTime = await scheduler.ScheduleJob(BuildJobDetail(job), trigger, ScheduleJobOptions.Replacing);
        await SetPlanNextRunTimeAsync(job, firstRunTime);
    }

    public async Task RescheduleJobAsync(ScheduleJob job)
    {
        if (job.IsEnabled) await ScheduleJobAsync(job);
        else await UnScheduleJobAsync(job);
    }

    public async Task UnScheduleJobAsync(ScheduleJob job)
    {
        await (await _schedulerFactory.GetScheduler()).DeleteJob(new JobKey(job.Id.ToString()));
        await SetPlanNextRunTimeAsync(job, null);
    }

    public async Task TriggerJobNowAsync(ScheduleJob job)
    {
        var scheduler = await _schedulerFactory.GetScheduler();
        var key = new JobKey(job.Id.ToString());
        // A job the scheduler does not hold, such as a disabled one, is added without a trigger so
        // it can fire once, which needs the durable flag set in BuildJobDetail. PlanNextRunTime is
        // left unchanged.
        if (!await scheduler.Exists(key)) await scheduler.AddJob(BuildJobDetail(job), AddJobOptions.Replacing);
        await scheduler.TriggerJob(key);
    }

    /// <summary>
    /// A host job (null TenantId) stores an empty string, which the runner cannot parse, so that
    /// job runs with no tenant.
    /// </summary>
    private static IJobDetail BuildJobDetail(ScheduleJob job) =>
        JobBuilder.Create<ScheduleJobRunner>().WithIdentity(job.Id.ToString()).UsingJobData("TenantId", job.TenantId?.ToString() ?? "").StoreDurably().Build();

    private async Task SetPlanNextRunTimeAsync(ScheduleJob job, DateTimeOffset? nextRunTime)
    {
        // Quartz gives UTC offsets, and the entity keeps local clock time. UpdateAsync is not
        // asked to save, so the change is written when the caller's context is saved.
        job.PlanNextRunTime = nextRunTime?.ToLocalTime().DateTime;
        await _jobRepository.UpdateAsync(job);
    }
}

/// <summary>
/// 一次作业执行：按顺序执行各步骤的 SQL，遇错即停，记录作业与步骤的执行记录，更新作业的上次状态与下次执行时间
/// </summary>
[DisallowConcurrentExecution]
public class ScheduleJobRunner : IJob
{
    private readonly IServiceScopeFactory _scopeFactory;

    public ScheduleJobRunner(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async ValueTask Execute(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        // A Quartz run is outside any request, so the runner opens its own scope and switches to
        // the job's tenant for the run.
        using var scope = _scopeFactory.CreateScope();
        var services = scope.ServiceProvider;
        using var tenant = services.GetRequiredService<ICurrentTenant>()
            .Change(Guid.TryParse(context.MergedJobDataMap.GetString("TenantId"), out var tenantId) ? tenantId : null);
        var dbContext = services.GetRequiredService<DbContext>();
        var job = await services.GetRequiredService<IRepository<ScheduleJob, Guid>>().GetAsync(Guid.Parse(context.JobDetail.Key.Name), cancellationToken: cancellationToken);

        var history = new JobHistory { JobId = job.Id, StartTime = DateTime.Now, Status = JobStatus.Running };
        job.LastStatus = JobStatus.Running;
        // The Running history is saved at once, so a run in progress shows. Nothing set after this
        // insert is saved before the save at the end.
        await services.GetRequiredService<IRepository<JobHistory, Guid>>().InsertAsync(history, autoSave: true, cancellationToken);

        foreach (var step in job.Steps.OrderBy(s => s.SortNo))
        {
            // A step's history starts as Succeeded and turns Failed only when its SQL throws; the
            // message is also copied to the job history.
            var stepHistory = new StepHistory { StepId = step.Id, StepName = step.Name, StartTime = DateTime.Now, Status = JobStatus.Succeeded };
            history.StepHistories.Add(stepHistory);
            try
            {
                // No transaction is opened here, so a later failure leaves the changes made by
                // earlier steps in place.
                await dbContext.Database.ExecuteSqlRawAsync(step.Command, cancellationToken);
            }
            catch (Exception e)
            {
                stepHistory.Status = JobStatus.Failed;
                stepHistory.Message = history.Message = e.Message;
            }
            stepHistory.EndTime = DateTime.Now;
            // The first failure stops the run. With steps 1, 2 and 3 where 2 throws, only 1 and 2
            // get histories and the run is Failed. A job with no steps ends Succeeded.
            if (stepHistory.Status == JobStatus.Failed) break;
        }

        history.EndTime = DateTime.Now;
        history.Status = history.StepHistories.Any(s => s.Status == JobStatus.Failed) ? JobStatus.Failed : JobStatus.Succeeded;
        job.LastStatus = history.Status;
        var trigger = await context.Scheduler.GetTrigger(new TriggerKey(job.Id.ToString()), cancellationToken);
        // A job fired by TriggerJobNowAsync while unscheduled has no trigger, so its
        // PlanNextRunTime becomes null.
        job.PlanNextRunTime = trigger?.NextFireTimeUtc?.ToLocalTime().DateTime;
        await dbContext.SaveChangesAsync(cancellationToken);
    }
}

/// <summary>
/// 主机启动时把已启用的作业（所有租户）交给调度器
/// </summary>
public class ScheduledJobsStarter : IHostedService
{
    private readonly IServiceScopeFactory _scopeFactory;

    public ScheduledJobsStarter(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        using var scope = _scopeFactory.CreateScope();
        var services = scope.ServiceProvider;
        // With the tenant filter off, the query returns enabled jobs of all tenants, the host
        // included.
        using (services.GetRequiredService<IDataFilter>().Disable<IMultiTenant>())
        {
            var scheduler = services.GetRequiredService<IJobScheduler>();
            foreach (var job in await services.GetRequiredService<IRepository<ScheduleJob, Guid>>().GetListAsync(j => j.IsEnabled, cancellationToken: cancellationToken))
            {
                // A job that cannot be scheduled, such as one with a bad cron, is logged and
                // skipped so the others still start.
                try
                {
                    await scheduler.ScheduleJobAsync(job);
                }
                catch (Exception e)
                {
                    services.GetRequiredService<ILogger<ScheduledJobsStarter>>().LogWarning(e, "Job {JobName} ({JobId}) could not be scheduled", job.Name, job.Id);
                }
            }
            // Writes the PlanNextRunTime changes that ScheduleJobAsync made without saving.
            await services.GetRequiredService<IUnitOfWork>().SaveChangesAsync(cancellationToken);
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
