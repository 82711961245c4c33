using System;
using System.Collections.ObjectModel;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 一周中某一天的工作时间段
    /// </summary>
    public class WorkTimeCollection
    {
        /// <summary>
        /// Indexed by the DayOfWeek integer, so Sunday is 0.
        /// </summary>
        private static readonly string[] WeekNames = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };

        public WorkTimeCollection(DayOfWeek dayOfWeek)
        {
            this.DayOfWeek = dayOfWeek;
            this.WorkTimes = new ObservableCollection<WorkTimeObject>();
        }

        public DayOfWeek DayOfWeek { get; private set; }

        public string WeekName
        {
            get
            {
                return GetWeekName(this.DayOfWeek);
            }
        }

        /// <summary>
        /// Observable, so a list bound to it shows added and removed periods without a refresh.
        /// </summary>
        public ObservableCollection<WorkTimeObject> WorkTimes { get; private set; }

        public static string GetWeekName(DayOfWeek dayOfWeek)
        {
            return WeekNames[(int)dayOfWeek];
        }
    }
}
