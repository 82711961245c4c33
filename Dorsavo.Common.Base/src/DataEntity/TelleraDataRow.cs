using System.Data;

namespace Dorsavo.DataEntity
{
    /// <summary>
    /// Built by TelleraDataTable; DynamicEntity copies LocalTag to and from it.
    /// </summary>
    public class TelleraDataRow : System.Data.DataRow
    {
        protected internal TelleraDataRow(DataRowBuilder builder)
            : base(builder)
        { }

        /// <summary>
        /// 本地Tag
        /// </summary>
        public object LocalTag
        {
            get;
            set;
        }
    }
}
