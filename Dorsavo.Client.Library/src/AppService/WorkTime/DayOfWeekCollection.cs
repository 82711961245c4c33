using System;
using System.Collections.Generic;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 一周七天的工作时间表
    /// </summary>
    public class DayOfWeekCollection : List<WorkTimeCollection>
    {
        /// <summary>
        /// One empty entry per weekday in DayOfWeek order, so the entry for a day is found at
        /// index (int)day: Sunday at 0 through Saturday at 6.
        /// </summary>
        public static DayOfWeekCollection GetDefault()
        {
            DayOfWeekCollection days = new DayOfWeekCollection();
            for (DayOfWeek day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
            {
                days.Add(new WorkTimeCollection(day));
            }
            return days;
        }
    }
}
