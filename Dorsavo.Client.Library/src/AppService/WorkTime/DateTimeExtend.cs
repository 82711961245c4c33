/*
 * Static helpers that test and compare hour-and-minute spans and points within a day. The DataRow
 * overloads read the BEGIN_HOUR, BEGIN_MINUTE, END_HOUR and END_MINUTE columns through ToString
 * and int.Parse, then hand the four numbers to the internal int overloads. TimeObjectBase calls
 * those same internal overloads with its own property values. HourMinute and Compare work on a
 * single time point instead of a span.
 */
using System;
using System.Data;

namespace Dorsavo.AppService.WorkTime
{
    public static class DateTimeExtend
    {
        internal static bool IsZeroTime(int beginHour, int beginMinute, int endHour, int endMinute)
        {
            if (beginHour == 0 && beginMinute == 0 && endHour == 0 && endMinute == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A DBNull column turns into an empty string here, and int.Parse rejects that with a
        /// FormatException, so the row must carry all four columns as numbers.
        /// </summary>
        public static bool IsZeroTime(DataRow row)
        {
            int beginHour = int.Parse(row["BEGIN_HOUR"].ToString());
            int beginMinute = int.Parse(row["BEGIN_MINUTE"].ToString());
            int endHour = int.Parse(row["END_HOUR"].ToString());
            int endMinute = int.Parse(row["END_MINUTE"].ToString());
            return IsZeroTime(beginHour, beginMinute, endHour, endMinute);
        }

        /// <summary>
        /// Every pair is compared field by field. For example, 8:30–17:00 against 8:30–17:01 gives
        /// false because only the end minutes differ.
        /// </summary>
        internal static bool TimeEqual(int beginHour, int beginMinute, int endHour, int endMinute,int beginHour2,int beginMinute2, int endHour2, int endMinute2)
        {
            if (beginHour == beginHour2 && beginMinute == beginMinute2 && endHour == endHour2 && endMinute == endMinute2)
            {
                return true;
            }
            return false;
        }

        public static bool TimeEqual(DataRow row,int beginHour, int beginMinute, int endHour, int endMinute)
        {
            int intBeginHour = int.Parse(row["BEGIN_HOUR"].ToString());
            int intBeginMinute = int.Parse(row["BEGIN_MINUTE"].ToString());
            int intEndHour = int.Parse(row["END_HOUR"].ToString());
            int intEndMinute = int.Parse(row["END_MINUTE"].ToString());
            return TimeEqual(intBeginHour, intBeginMinute, intEndHour, intEndMinute, beginHour, beginMinute, endHour, endMinute);
        }

        /// <summary>
        /// The hour is checked first, then the minute only on the boundary hours, and both ends are
        /// inclusive. For the span 8:30–17:00, 8:29 fails the minute test, while 8:30 and 17:00
        /// pass. A time of 17:01 has hour 17, which equals the end hour, and its minute 01 is above
        /// 00, so it fails. If the end hour is below the begin hour, no hour passes the first test.
        /// </summary>
        internal static bool ContainTime(int beginHour, int beginMinute, int endHour, int endMinute, int hour, int minute)
        {
            if (hour < beginHour || hour > endHour)
            {
                return false;
            }
            if ((hour == beginHour && minute < beginMinute) || (hour == endHour && minute > endMinute))
            {
                return false;
            }
            return true;
        }

        public static bool ContainTime(DataRow row, int hour, int minute)
        {
            int beginHour = int.Parse(row["BEGIN_HOUR"].ToString());
            int beginMinute = int.Parse(row["BEGIN_MINUTE"].ToString());
            int endHour = int.Parse(row["END_HOUR"].ToString());
            int endMinute = int.Parse(row["END_MINUTE"].ToString());
            return ContainTime(beginHour, beginMinute, endHour, endMinute, hour, minute);
        }

        public static decimal HourMinute(this DateTime dt)
        {
            return HourMinute(dt.Hour, dt.Minute);
        }

        /// <summary>
        /// 转换时间点为数值用于比较大小，如 10 点 30 分转换为 10.30
        /// </summary>
        public static decimal HourMinute(int hour, int minute)
        {
            // The minute is padded to two digits so that the order is kept. For example, 10:05
            // becomes "10.05" and 10:30 becomes "10.30", so 10.05 < 10.30; without the padding,
            // 10:05 would read as 10.5 and sort after 10:30.
            return decimal.Parse(hour.ToString() + "." + minute.ToString("00"));
        }

        public static int Compare(this DateTime dt, int hour, int minute)
        {
            return Compare(dt.Hour, dt.Minute, hour, minute);
        }

        /// <summary>
        /// The hour decides first and the minute only breaks a tie. For example, 9:45 against 10:00
        /// returns -1, and 10:15 against 10:00 returns 1.
        /// </summary>
        public static int Compare(int hour1, int minute1, int hour2, int minute2)
        {
            if (hour1 == hour2 && minute1 == minute2)
            {
                return 0;
            }
            else if (hour1 > hour2 || (hour1 == hour2 && minute1 > minute2))
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }


}
