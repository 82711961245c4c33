/*
 * Base for the working-time and day records: it exposes the BEGIN_/END_ hour and minute columns as
 * range-checked ints and as DateTime values. Setters write the column and then raise a change
 * notification. The span tests forward the current property values to the DateTimeExtend helpers.
 * BeginTime and EndTime keep the last DateTime they built or were given, and rebuild it when the
 * columns no longer match its hour or minute.
 */
using Dorsavo.DataEntity;
using System;
using System.Data;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 上下班时间基本对象
    /// </summary>
    public abstract class TimeObjectBase : DynamicData
    {
        /// <summary>
        /// These are lazily built from the hour and minute columns and are kept while they match them.
        /// </summary>
        private DateTime? _beginTime;
        private DateTime? _endTime;

        /// <summary>
        /// Each subclass maps this property to its own key column.
        /// </summary>
        public abstract string Id { get; set; }

        public TimeObjectBase()
            : base()
        {
        }

        public TimeObjectBase(DataRow dataRow)
            : base(dataRow)
        {
        }

        /// <summary>
        /// The range is checked before the column is written, so an out-of-range value throws and
        /// leaves the column unchanged.
        /// </summary>
        public int BeginHour
        {
            get
            {
                return DataSource.DbValueConvert.ToInt32(this["BEGIN_HOUR"], 0);
            }
            set
            {
                if (value < 0 || value > 23)
                {
                    throw new ArgumentOutOfRangeException("小时只能为 0 至 23 之间！");
                }

                this["BEGIN_HOUR"] = value;
                OnPropertyChanged("BeginHour");
            }
        }

        /// <summary>
        /// The setter accepts minutes from 0 through 59. A rejected value throws before the column
        /// is touched.
        /// </summary>
        public int BeginMinute
        {
            get
            {
                return DataSource.DbValueConvert.ToInt32(this["BEGIN_MINUTE"], 0);
            }
            set
            {
                if (value < 0 || value > 59)
                {
                    throw new ArgumentOutOfRangeException("分钟只能为 0 至 59 之间！");
                }

                this["BEGIN_MINUTE"] = value;
                OnPropertyChanged("BeginMinute");
            }
        }

        public int EndHour
        {
            get
            {
                return DataSource.DbValueConvert.ToInt32(this["END_HOUR"], 0);
            }
            set
            {
                if (value < 0 || value > 23)
                {
                    throw new ArgumentOutOfRangeException("小时只能为 0 至 23 之间！");
                }

                this["END_HOUR"] = value;
                OnPropertyChanged("EndHour");
            }
        }

        public int EndMinute
        {
            get
            {
                return DataSource.DbValueConvert.ToInt32(this["END_MINUTE"], 0);
            }
            set
            {
                if (value < 0 || value > 59)
                {
                    throw new ArgumentOutOfRangeException("分钟只能为 0 至 59 之间！");
                }

                this["END_MINUTE"] = value;
                OnPropertyChanged("EndMinute");
            }
        }

        /// <summary>
        /// The cache is compared only on hour and minute, so a value stored through the setter
        /// keeps its date and seconds. For example, if a value with 45 seconds is set, it comes
        /// back with those 45 seconds until BeginHour or BeginMinute changes. After that, the
        /// getter rebuilds it as 0001-01-01 with zero seconds.
        /// </summary>
        public DateTime BeginTime
        {
            get
            {
                if (this._beginTime == null || this._beginTime.Value.Hour != this.BeginHour || this._beginTime.Value.Minute != this.BeginMinute)
                {
                    // This is rebuilt from the columns when it is missing or no longer matches them.
                    this._beginTime = new DateTime(1, 1, 1, this.BeginHour, this.BeginMinute, 0);
                }
                return this._beginTime.Value;
            }
            set
            {
                // The hour and minute go through the checked setters first. Each of them raises
                // its own notification before BeginTime does.
                this.BeginHour = value.Hour;
                this.BeginMinute = value.Minute;
                this._beginTime = value;
                OnPropertyChanged("BeginTime");
            }
        }

        /// <summary>
        /// EndTime works the same way as BeginTime but uses the END_ columns.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                if (this._endTime == null || this._endTime.Value.Hour != this.EndHour || this._endTime.Value.Minute != this.EndMinute)
                {
                    this._endTime = new DateTime(1, 1, 1, this.EndHour, this.EndMinute, 0);
                }
                return this._endTime.Value;
            }
            set
            {
                this.EndHour = value.Hour;
                this.EndMinute = value.Minute;
                this._endTime = value;
                OnPropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// The values come through the property getters, so columns they read as 0 count toward a
        /// zero span here. The DataRow overload parses the columns instead.
        /// </summary>
        public bool IsZeroTime()
        {
            return DateTimeExtend.IsZeroTime(this.BeginHour, this.BeginMinute, this.EndHour, this.EndMinute);
        }

        /// <summary>
        /// Both ends are inclusive, as in DateTimeExtend.ContainTime.
        /// </summary>
        public bool ContainTime(int hour, int minute)
        {
            return DateTimeExtend.ContainTime(this.BeginHour, this.BeginMinute, this.EndHour, this.EndMinute, hour, minute);
        }

        public bool TimeEqual(int beginHour, int beginMinute, int endHour, int endMinute)
        {
            return DateTimeExtend.TimeEqual(this.BeginHour, this.BeginMinute, this.EndHour, this.EndMinute, beginHour, beginMinute, endHour, endMinute);
        }
    }
}
