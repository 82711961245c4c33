/*
 * Maps one row of the WF_WORKDAY_PERSONAL table, keyed by WD_ID and tied to one user through
 * USER_ID. The date and time columns come from WorkDayBase. Both constructors end in the DataRow
 * one, so the table name and key are assigned either way.
 */
using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 个人工作日对象
    /// </summary>
    public class WorkDayPersonal : WorkDayBase
    {
        /// <summary>
        /// Chains with a null row so that TableName and PrimaryKey are still assigned.
        /// </summary>
        public WorkDayPersonal()
            : this(null)
        {
        }

        public WorkDayPersonal(DataRow dataRow)
            : base(dataRow)
        {
            this.TableName = "WF_WORKDAY_PERSONAL";
            this.PrimaryKey = new string[] { "WD_ID" };
        }

        public override string Id
        {
            get
            {
                return DbValueConvert.ToString(this["WD_ID"], "");
            }
            set
            {
                this["WD_ID"] = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// The getter passes "" as the fallback value to DbValueConvert.ToString.
        /// </summary>
        public string UserId
        {
            get
            {
                return DbValueConvert.ToString(this["USER_ID"], "");
            }
            set
            {
                this["USER_ID"] = value;
                OnPropertyChanged("UserId");
            }
        }
    }
}
