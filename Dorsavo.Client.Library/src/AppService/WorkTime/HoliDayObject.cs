/*
 * Maps one row of the WF_HOLIDAY table, keyed by HD_ID and tied to an enterprise through ENT_CODE.
 * The date and time columns come from WorkDayBase. Both constructors end in the DataRow one, so
 * the table name and key are set whether or not a row is given.
 */
using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 企业法定节假日对象
    /// </summary>
    public class HoliDayObject : WorkDayBase
    {
        /// <summary>
        /// Chains with a null row so that the table name and primary key below are still assigned.
        /// </summary>
        public HoliDayObject()
            : this(null)
        {
        }

        public HoliDayObject(DataRow dataRow)
            : base(dataRow)
        {
            this.TableName = "WF_HOLIDAY";
            this.PrimaryKey = new string[] { "HD_ID" };
        }

        /// <summary>
        /// The getter passes "" as the fallback value to DbValueConvert.ToString.
        /// </summary>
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
    }
}
