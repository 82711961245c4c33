/*
 * Maps numeric charge-type codes to Chinese display names. Convert uses the mapping for bindings,
 * and BuildChargeTypeTable uses it to build a two-column code/name table for pickers. The codes
 * fall in groups: 1–7, 10–14, 20, 50–52 and 100. ConvertBack throws, so bindings can only go one
 * way.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 费用类型 转换为 名称
    /// 加油费，停车费，通行费，洗车费，罚单费，油卡充值费，汽车用品费
    /// 保养费，年审费，保险费，故障维修费，事故维修费
    /// 购车费
    /// 餐饮费，住宿费，加班费
    /// 其他费用
    /// </summary>
    public class ChargeTypeToNameConverter : IValueConverter
    {
        /// <summary>
        /// 费用类型 转换为 名称
        /// </summary>
        public static string ConvertToName(int type)
        {
            // Any code outside the listed ones returns an empty string, for example 0, 8 or 15.
            switch (type)
            {
                case 1: return "加油费";
                case 2: return "停车费";
                case 3: return "通行费";
                case 4: return "洗车费";
                case 5: return "罚单费";
                case 6: return "油卡充值费";
                case 7: return "汽车用品费";

                case 10: return "保养费";
                case 11: return "年审费";
                case 12: return "保险费";
                case 13: return "故障维修费";
                case 14: return "事故维修费";

                case 20: return "购车费";

                case 50: return "餐饮费";
                case 51: return "住宿费";
                case 52: return "加班费";

                case 100: return "其他费用";
                default: return "";
            }
        }

        /// <summary>
        /// With isAll false the table gets 10 rows: 1–5, 7, 50–52 and 100. With isAll true, 6,
        /// 10–14 and 20 are added after 52, giving 17 rows. Rows keep the order they were added in,
        /// not numeric order, and 100 is always last.
        /// </summary>
        public static TelleraDataTable BuildChargeTypeTable(bool isAll)
        {
            TelleraDataTable source = new TelleraDataTable();
            source.Columns.Add("CHARGE_TYPE", typeof(int));
            source.Columns.Add("CHARGE_NAME", typeof(string));
            source.Rows.Add(1, ConvertToName(1));
            source.Rows.Add(2, ConvertToName(2));
            source.Rows.Add(3, ConvertToName(3));
            source.Rows.Add(4, ConvertToName(4));
            source.Rows.Add(5, ConvertToName(5));
            source.Rows.Add(7, ConvertToName(7));
            source.Rows.Add(50, ConvertToName(50));
            source.Rows.Add(51, ConvertToName(51));
            source.Rows.Add(52, ConvertToName(52));
            if (isAll)
            {
                source.Rows.Add(6, ConvertToName(6));
                source.Rows.Add(10, ConvertToName(10));
                source.Rows.Add(11, ConvertToName(11));
                source.Rows.Add(12, ConvertToName(12));
                source.Rows.Add(13, ConvertToName(13));
                source.Rows.Add(14, ConvertToName(14));

                source.Rows.Add(20, ConvertToName(20));
            }
            source.Rows.Add(100, ConvertToName(100));
            // Accepts the added rows so the table starts with no pending changes.
            source.AcceptChanges();
            return source;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value or one that can't be converted falls back to 0, which shows as an empty
            // name.
            return ConvertToName(DbValueConvert.ToInt32(value, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
