namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks
{
    /// <summary>
    /// 计划调度接口
    /// </summary>
    public interface IScheduleConverter
    {
        /// <summary>
        ///  将计划表达式转化为定时表达式
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        string ConvertToCronExpression(ScheduleJob job);

        /// <summary>
        /// Counterpart of ConvertToCronExpression; takes a cron string and the job to apply it to.
        /// </summary>
        void ApplyCronToJob(string cronExpression, ScheduleJob job);
    }
}
