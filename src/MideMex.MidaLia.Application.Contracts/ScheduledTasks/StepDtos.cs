using Volo.Abp.Application.Dtos;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Step;

public class CreateUpdateStepDto
{
    public string Name { get; set; }
    public int SortNo { get; set; }
    /// <summary>SQL 命令</summary>
    public string Command { get; set; }
}

public class StepDto : EntityDto<Guid>
{
    public string Name { get; set; }
    public int SortNo { get; set; }
    public string Command { get; set; }
}
