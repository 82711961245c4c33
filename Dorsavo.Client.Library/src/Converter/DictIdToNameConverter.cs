/*
 * Turns dictionary ids into display names. Tables are fetched per type id from GlobalService with
 * the current user's enterprise code and cached in a static dictionary for the life of the
 * process. An instance can be given a fixed DictTable, which takes priority over the binding
 * parameter. The lookup scans the rows linearly, comparing DICT_ID and returning DICT_NAME, or the
 * original value when no row matches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.Converter
{
    /// <summary>
    /// 基础字典Id转换为名称的转换器
    /// </summary>
    public class DictIdToNameConverter : IValueConverter
    {
        /// <summary>
        /// 不同类型Id对应的字典表队列
        /// </summary>
        internal static readonly Dictionary<int, TelleraDataTable> DictTables = new Dictionary<int, TelleraDataTable>();

        /// <summary>
        /// 指定的字典表，如果不为空则直接转换
        /// </summary>
        public TelleraDataTable DictTable;

        /// <summary>
        /// 根据产品类别获取字典表，并加入缓存中
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public static TelleraDataTable GetDictTable(int typeId)
        {
            TelleraDataTable dictTable;
            // The cache is keyed by type id only; the enterprise code is read only when a type is
            // first fetched.
            if (!DictTables.TryGetValue(typeId, out dictTable))
            {
                //加入缓存
                dictTable = GlobalService.GetDictTable(typeId, LoginUserInfo.Current.EntCode);
                // Whatever the service returns is stored, so later calls for the same type never
                // go back to the service.
                DictTables[typeId] = dictTable;
            }

            return dictTable;
        }

        /// <summary>
        /// 获取指定Id的字典名称
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dictTable"></param>
        /// <returns></returns>
        public static object GetDictNameById(object value, TelleraDataTable dictTable)
        {
            // Null and DBNull show as blank rather than as an id.
            if (value == null || value == DBNull.Value)
                return null;

            int id = DbValueConvert.ToInt32(value);
            // Linear scan in row order; the first row whose DICT_ID equals the id wins.
            foreach (System.Data.DataRow dr in dictTable.Rows)
            {
                if (System.Convert.ToInt32(dr["DICT_ID"]) == id)
                    return System.Convert.ToString(dr["DICT_NAME"]);
            }
            // An unmatched id is shown as is; for example, an id of 7 missing from the table
            // displays 7.
            return value;
        }

        /// <summary>
        /// 通过数据值和参数，获取转换后的显示值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="parameter">字典ID的类型值；如果在外面指定了DictTable，参数失效</param>
        /// <returns></returns>
        public object GetDictNameById(object value, object parameter)
        {
            TelleraDataTable dictTable;
            // A table assigned to the instance overrides the parameter entirely.
            if (DictTable == null)
            {
                var typeId = DbValueConvert.ToInt32(parameter);
                // A parameter that converts to 0 means no dictionary type, so the raw value is
                // shown.
                if (typeId == 0)
                    return value;//未指定字段表类型，不转换显示

                dictTable = GetDictTable(typeId);
            }
            else
                dictTable = DictTable;

            return GetDictNameById(value, dictTable);
        }

        /// <summary>
        /// 通过数据值和参数，获取转换后的显示值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetDictNameById(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way; names are not mapped back to ids.
            throw new NotSupportedException();
        }
    }
}
