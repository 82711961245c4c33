/*
 * Maps one row of the WF_HOLIDAY_PERSONAL table, keyed by HD_ID and tied to one user through
 * USER_ID. The date and time columns come from WorkDayBase. Both constructors end in the DataRow
 * one, so the table name and key are set in either case.
 */
using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 个人节假日对象
    /// </summary>
    public class HoliDayPersonal : WorkDayBase
    {
        /// <summary>
        /// Chains with a null row so that TableName and PrimaryKey are still assigned.
        /// </summary>
        public HoliDayPersonal()
            : this(null)
        {
        }

        public HoliDayPersonal(DataRow dataRow)
            : base(dataRow)
        {
            this.TableName = "WF_HOLIDAY_PERSONAL";
            this.PrimaryKey = new string[] { "HD_ID" };
        }

        public override string Id
        {
            get
            {
                return DbValueConvert.ToString(this["HD_ID"], "");
            }
            set
            {
                this["HD_ID"] = value;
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
