using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Step;

/// <summary>
/// 作业步骤：在平台数据库上执行的一条 SQL 命令
/// </summary>
public class JobStep : Entity<Guid>
{
    public Guid ScheduleJobId { get; set; }

    public string Name { get; set; }

    /// <summary>执行顺序</summary>
    public int SortNo { get; set; }

    /// <summary>SQL 命令</summary>
    public string Command { get; set; }
}
