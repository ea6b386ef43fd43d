/*
 * Builds Quartz cron strings from a ScheduleJob and writes a cron string back onto a job.
 * ConvertToCronExpression returns a stored custom cron as it is, and otherwise passes the job by
 * Frequency to one builder. Each builder reads PlanStartTime, which defaults to midnight, into the
 * seconds, minutes and hours fields. ApplyCronToJob marks the job Custom whether or not the
 * expression parses.
 */
using Quartz;
using System;
using System.Linq;
using Volo.Abp.DependencyInjection;
using MideMex.MidaLia.SystemDictionaries.ScheduledTasks;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks
{
    public class ScheduleConverter : IScheduleConverter, ITransientDependency
    {
        public string ConvertToCronExpression(ScheduleJob job)
        {
            // A Custom job with an empty CustomCron falls through to the default branch and
            // throws, because Custom has no case.
            if (job.Frequency == ScheduleFrequency.Custom && !string.IsNullOrEmpty(job.CustomCron))
            {
                return job.CustomCron;
            }

            switch (job.Frequency)
            {
                case ScheduleFrequency.Daily:
                    return ConvertDailySchedule(job);
                case ScheduleFrequency.Weekly:
                    return ConvertWeeklySchedule(job);
                case ScheduleFrequency.Monthly:
                    return ConvertMonthlySchedule(job);
                case ScheduleFrequency.Hourly:
                    return ConvertHourIntervalSchedule(job);
                default:
                    throw new ArgumentException("Unsupported schedule frequency");
            }
        }

        private string ConvertDailySchedule(ScheduleJob job)
        {
            var time = job.PlanStartTime ?? TimeOnly.MinValue;
            var interval = job.DayInterval ?? 1;

            // 每N天的某个时间执行
            return $"{time.Second} {time.Minute} {time.Hour} */{interval} * ?";
        }

        private string ConvertWeeklySchedule(ScheduleJob job)
        {
            var time = job.PlanStartTime ?? TimeOnly.MinValue;
            // A null or empty WeekDays list throws rather than producing an empty day-of-week
            // field.
            if (job.WeekDays == null || !job.WeekDays.Any())
            {
                throw new ArgumentException("Week days are required for weekly schedule");
            }

            // 将星期几转换为cron格式的数字 (1-7 对应 SUN-SAT)
            var weekDays = string.Join(",", job.WeekDays.Select(d => ((int)d + 1).ToString()));

            // 每周指定天的某个时间执行
            return $"{time.Second} {time.Minute} {time.Hour} ? * {weekDays} *";
        }

        private string ConvertMonthlySchedule(ScheduleJob job)
        {
            var time = job.PlanStartTime ?? TimeOnly.MinValue;

            // Without MonthDay there is no other monthly form, so the method throws.
            if (job.MonthDay.HasValue)
            {
                // 每月固定日期执行
                return $"{time.Second} {time.Minute} {time.Hour} {job.MonthDay} * ?";
            }


            throw new ArgumentException("Invalid monthly schedule configuration");
        }

        private string ConvertHourIntervalSchedule(ScheduleJob job)
        {
            var time = job.PlanStartTime ?? TimeOnly.MinValue;
            // For example, 09:15 with HourInterval 3 gives "0 15 9/3 * * ?", which fires at 9, 12,
            // 15, 18 and 21 each day; hours before the start hour are skipped.
            var interval = job.HourInterval ?? 1;

            // 每N小时执行一次
            return $"{time.Second} {time.Minute} {time.Hour}/{interval} * * ?";
        }

        /// <summary>
        /// Parses a cron expression and updates the ScheduleJob with the appropriate values
        /// </summary>
        /// <param name="cronExpression">Cron expression to parse</param>
        /// <param name="job">ScheduleJob to update</param>
        public void ApplyCronToJob(string cronExpression, ScheduleJob job)
        {
            try
            {
                // Validate the cron expression first
                var parsedCron = new CronExpression(cronExpression);

                // These fields are set before the next fire time is computed, so they remain set
                // even if that step throws.
                job.CustomCron = cronExpression;
                job.Frequency = ScheduleFrequency.Custom;

                // Get the next valid time from current time and set it as PlanStartTime
                var nextTime = parsedCron.GetNextValidTimeAfter(DateTime.Now);
                // If the expression has no future fire time, PlanStartTime keeps its earlier
                // value.
                if (nextTime.HasValue)
                {
                    // Only the time of day is kept; the date of the next fire time is dropped.
                    job.PlanStartTime = TimeOnly.FromTimeSpan(nextTime.Value.TimeOfDay);
                }
            }
            catch
            {
                // If cron parsing fails, just store the raw expression
                job.CustomCron = cronExpression;
                // Any exception, including an invalid expression, ends here with PlanStartTime
                // unchanged.
                job.Frequency = ScheduleFrequency.Custom;
            }
        }
    }
}
