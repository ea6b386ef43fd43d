/*
 * Registers AutoMapper maps for scheduled jobs, their steps, and their job and step run histories,
 * each both ways with its DTO, plus one-way maps from the job and step create/update inputs into
 * the entities.
 */
using AutoMapper;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.History;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Jobs;
using MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Step;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

public class ScheduleJobProfile:Profile
{
    public ScheduleJobProfile()
    {
        CreateMap<ScheduleJob, JobDto>().ReverseMap();
        CreateMap<JobStep, StepDto>().ReverseMap();
        CreateMap<JobHistory, HistoryDto>().ReverseMap();
        CreateMap<StepHistory, StepHistoryDto>().ReverseMap();

        // 创建/更新映射配置
        CreateMap<CreateUpdateJobDto, ScheduleJob>();
        CreateMap<CreateUpdateStepDto, JobStep>();
    }
}
