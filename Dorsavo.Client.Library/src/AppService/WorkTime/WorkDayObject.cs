/*
 * Maps one row of the WF_WORKDAY table, keyed by WD_ID and tied to an enterprise through ENT_CODE.
 * The date and time columns come from WorkDayBase. Both constructors end in the DataRow one, which
 * sets the table name and key.
 */
using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 工作日对象
    /// </summary>
    public class WorkDayObject : WorkDayBase
    {
        /// <summary>
        /// Chains with a null row so that TableName and PrimaryKey are still set.
        /// </summary>
        public WorkDayObject()
            : this(null)
        {
        }

        public WorkDayObject(DataRow dataRow)
            : base(dataRow)
        {
            this.TableName = "WF_WORKDAY";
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
