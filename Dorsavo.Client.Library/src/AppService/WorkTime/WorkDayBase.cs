/*
 * Adds YEAR, MONTH and DAY columns to the time span, so a record names one calendar day with its
 * hours. The getters read through DbValueConvert with a fallback of 0. The setters check each
 * field against its own range and then notify.
 */
using System;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// Each field is checked alone, so the setters do not compare the day with the month or year.
    /// </summary>
    public abstract class WorkDayBase : TimeObjectBase
    {
        public WorkDayBase() : base(){}
        public WorkDayBase(System.Data.DataRow dataRow) : base(dataRow) { }
        public int Year
        {
            get
            {
                return DataSource.DbValueConvert.ToInt32(this["YEAR"], 0);
            }
            // Accepts only four-digit years. A rejected value throws before the column is written.
            set
            {
                if (value < 1000 || value > 9999)
                {
                    throw new ArgumentOutOfRangeException("年份只能为 1000 至 9999 之间！");
                }

                this["YEAR"] = value;
                OnPropertyChanged("Year");
            }
        }

        public int Month
        {
            get
            {
                return DataSource.DbValueConvert.ToInt32(this["MONTH"], 0);
            }
            set
            {
                if (value < 1 || value > 12)
                {
                    throw new ArgumentOutOfRangeException("月份只能为 1 至 12 之间！");
                }

                this["MONTH"] = value;
                OnPropertyChanged("Month");
            }
        }

        public int Day
        {
            get
            {
                return DataSource.DbValueConvert.ToInt32(this["DAY"], 0);
            }
            // The setter allows 1 through 31 for any month.
            set
            {
                if (value < 1 || value > 31)
                {
                    throw new ArgumentOutOfRangeException("天数只能为 1 至 31 之间！");
                }

                this["DAY"] = value;
                OnPropertyChanged("Day");
            }
        }
    }
}
