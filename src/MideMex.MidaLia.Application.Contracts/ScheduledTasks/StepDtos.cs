/*
 * Job steps with a name, a sort number and command text; the output form adds the Id.
 */
namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks.Step;

public class CreateUpdateStepDto
{
    public string Name { get; set; }
    public int SortNo { get; set; }
    /// <summary>SQL 命令</summary>
    public string Command { get; set; }
}

public class StepDto : CreateUpdateStepDto
{
    public Guid Id { get; set; }
}
