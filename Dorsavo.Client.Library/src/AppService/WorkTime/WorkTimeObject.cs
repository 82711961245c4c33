/*
 * Maps one row of the WF_WORKTIME table, keyed by WT_ID: an enterprise's working hours for one
 * weekday. It uses the time columns of TimeObjectBase but no calendar date, since the day is given
 * by WEEK_DAY. Both constructors end in the DataRow one, which sets the table name and key.
 */
using System;
using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 每周工作时间表
    /// </summary>
    public sealed class WorkTimeObject : TimeObjectBase
    {
        /// <summary>
        /// Chains with a null row so that TableName and PrimaryKey are still assigned.
        /// </summary>
        public WorkTimeObject()
            : this(null)
        {
        }

        public WorkTimeObject(DataRow dataRow)
            : base(dataRow)
        {
            this.TableName = "WF_WORKTIME";
            this.PrimaryKey = new string[] { "WT_ID" };
        }

        public override string Id
        {
            get
            {
                return DbValueConvert.ToString(this["WT_ID"], "");
            }
            set
            {
                this["WT_ID"] = value;
                OnPropertyChanged("Id");
            }
        }

        public string EntCode
        {
            get
            {
                return DbValueConvert.ToString(this["ENT_CODE"], "");
            }
            set
            {
                this["ENT_CODE"] = value;
                OnPropertyChanged("EntCode");
            }
        }

        /// <summary>
        /// The weekday is stored as the int value of DayOfWeek, where Sunday is 0 and Saturday is
        /// 6. A column that reads as the fallback 0 therefore comes back as Sunday.
        /// </summary>
        public DayOfWeek WeekDay
        {
            get
            {
                return (DayOfWeek)DataSource.DbValueConvert.ToInt32(this["WEEK_DAY"], 0);
            }
            set
            {
                this["WEEK_DAY"] = (int)value;
                OnPropertyChanged("WeekDay");
            }
        }
    }
}
