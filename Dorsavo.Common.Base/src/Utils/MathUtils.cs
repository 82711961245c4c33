/*
 * Provides numeric helpers in two groups: rounding and formatting of doubles, and aggregates over
 * one column of a DataTable. Max, Min and Sum look up the column's general type and choose an int,
 * long or decimal accumulator. They then pass a fold function and a seed to Calculate, which walks
 * the rows in order and skips deleted ones. Average is built from Count and Sum, and Count ignores
 * deleted rows by the same rule, so both agree on which rows take part.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 提供对数学运算操作的相关功能。
	/// </summary>
	public static class MathUtils
	{
		#region Round（四舍五入）(原VB Easyms项目、模块中的相应方法迁移至此)

		/// <summary>
		/// 数值进行四舍五入(用于相乘后四舍五入)，返回的是Double
		/// </summary>
		/// <param name="value">需要四舍五入的值。</param>
		/// <param name="digits">需要保留的小数位数。</param>
		public static double Round(double value, int digits)
		{
			// Scales the value so that the last digit to keep sits just left of the decimal point;
			// for 0.125 with digits 2, v is 12.5.
			double v = value * Math.Pow(10, digits);

			double vNotNum;
			// The cast truncates toward zero, so vInt holds the integer part and vNotNum the
			// signed fraction: 3.5 gives 3 and 0.5, and -3.5 gives -3 and -0.5.
			long vInt = (long)v;
			vNotNum = v - vInt;

			// The parity of the truncated value decides ties: an odd value rounds away from zero
			// to its even neighbour, and an even value stays. Negative values round the same way
			// as their magnitude.
			long iIsNum = Math.Abs(vInt % 2);

			// Fractions past one half step one unit away from zero in the value's own direction,
			// so 2.7 becomes 3 and -2.7 becomes -3.
			if ((Math.Abs(vNotNum).CompareTo(0.5) > 0))
			{
				vInt += Math.Sign(v);
			}
			else if ((Math.Abs(vNotNum).CompareTo(0.5) == 0))
			{
				// An exact half moves only from an odd truncated value: 3.5 becomes 4 and -3.5
				// becomes -4, while 2.5 stays 2.
				if (iIsNum == 1)
					vInt += Math.Sign(v);
			}
			else
			{
				// Below one half the truncated value is kept, so 2.3 becomes 2.
				vInt = (long)v;
			}

			// Undoes the scaling; with 0.125 and digits 2, the even 12 stays and the result is
			// 0.12.
			v = vInt * Math.Pow(10, -digits);
			return v;
		}

        /// <summary>
        /// 格式化浮点型数据，如果digits等于1，则与2-5舍去法相同
        /// 根据舍去法传入的值，进行四舍五入操作
        /// </summary>
        /// <param name="value">数值</param>
        /// <param name="digits">小数位数, 小于0的表示整数.(如 0:12.4 1:12.30 2:12.37 -1:10 -2:130)</param>
        /// <param name="round">舍去法,0:四舍五入, 2/5:二五法（尾数向0/2/5靠拢）, 012345:一二三四五进法</param>
        /// <returns></returns>
        public static string Format(double value, int digits, int round)
        {
            Double rounded;
            // Snaps to multiples of 2 in the last kept decimal place: for 1.23 with digits 1, 1.23
            // times 5 is 6.15, which rounds to 6 and divides back to 1.2.
            if (round == 2)
            {
                rounded = Math.Round(value * Math.Pow(10, digits - 1) * (10.0 / 2.0)) / (10.0 / 2.0) / Math.Pow(10, digits - 1);
            }
            else if (round == 5)
            {
                // Snaps to multiples of 5 in the last kept place: for 1.37 with digits 1, 1.37
                // times 2 is 2.74, which rounds to 3 and divides back to 1.5.
                rounded = Math.Round(value * Math.Pow(10, digits - 1) * (10.0 / 5.0)) / (10.0 / 5.0) / Math.Pow(10, digits - 1);
            }
            else
            {
                // Any other round value falls back to plain rounding; Math.Round without a mode
                // sends exact midpoints to the even neighbour.
                if (digits >= 0)
                {
                    rounded = Math.Round(value, digits);
                }
                else
                {
                    // A negative digits rounds to tens, hundreds and so on: for 1234 with digits
                    // -2, 12.34 rounds to 12 and scales back to 1200.
                    rounded = Math.Round(value * Math.Pow(10, digits), 0) / Math.Pow(10, digits);
                }
            }
            string retStr;
            // Zero or negative digits print as a whole number with no decimal part.
            if (digits <= 0)
            {
                retStr = rounded.ToString("F0");
            }
            else
            {
                retStr = rounded.ToString("F" + digits);
                // If the formatted text has no '.', one is appended, and zeros are then added
                // until digits characters follow it.
                int lst = retStr.IndexOf(".");
                if (lst == -1)
                {
                    retStr = retStr + ".";
                    lst = retStr.IndexOf(".");
                }
                for (int i = retStr.Length - (lst + 1); i < digits; i++)
                {
                    retStr = retStr + "0";
                }
            }
            return retStr;
        }


		#endregion

        #region 聚合函数: Max / Min / Sum / Average / Count

        /// <summary>
        /// 比较 DataTable 的属性(propertyName) 的值。 获取最大的一个值。
        /// </summary>
        public static object Max(DataTable table, string propertyName)
        {
            GeneralDbType type = GetType(table, propertyName);
            // Int32 columns fold as int, Int64 as long and every other type as decimal, so the
            // boxed result's type follows the column. A table with no live rows returns the seed:
            // int.MinValue, long.MinValue or decimal.MinValue.
            if (type == GeneralDbType.Int32)
            {
                return Calculate(table, propertyName, delegate(int lastResult, int itemValue)
                {
                    return lastResult >= itemValue ? lastResult : itemValue;
                }, int.MinValue);
            }
            else if (type == GeneralDbType.Int64)
            {
                return Calculate(table, propertyName, delegate(long lastResult, long itemValue)
                {
                    return lastResult >= itemValue ? lastResult : itemValue;
                }, long.MinValue);
            }
            else
            {
                return Calculate(table, propertyName, delegate(decimal lastResult, decimal itemValue)
                {
                    return lastResult >= itemValue ? lastResult : itemValue;
                }, decimal.MinValue);
            }
        }

        /// <summary>
        /// 比较 DataTable 的属性(propertyName) 的值。 获取最小的一个值。
        /// </summary>
        public static object Min(DataTable table, string propertyName)
        {
            GeneralDbType type = GetType(table, propertyName);
            // A table with no live rows returns the seed unchanged: int.MaxValue, long.MaxValue or
            // decimal.MaxValue.
            if (type == GeneralDbType.Int32)
            {
                return Calculate(table, propertyName, delegate(int lastResult, int itemValue)
                {
                    return lastResult <= itemValue ? lastResult : itemValue;
                }, int.MaxValue);
            }
            else if (type == GeneralDbType.Int64)
            {
                return Calculate(table, propertyName, delegate(long lastResult, long itemValue)
                {
                    return lastResult <= itemValue ? lastResult : itemValue;
                }, long.MaxValue);
            }
            else
            {
                return Calculate(table, propertyName, delegate(decimal lastResult, decimal itemValue)
                {
                    return lastResult <= itemValue ? lastResult : itemValue;
                }, decimal.MaxValue);
            }
        }

        /// <summary>
        /// 对 DataTable 的属性(propertyName) 的值进行累加
        /// </summary>
        public static object Sum(DataTable table, string propertyName)
        {
            GeneralDbType type = GetType(table, propertyName);
            // A table with no live rows returns the zero seed; for rows 3, 4 and 5 the fold runs
            // 0, 3, 7, 12.
            if (type == GeneralDbType.Int32)
            {
                return Calculate(table, propertyName, delegate(int lastResult, int itemValue)
                {
                    return lastResult + itemValue;
                }, 0);
            }
            else if (type == GeneralDbType.Int64)
            {
                return Calculate(table, propertyName, delegate(long lastResult, long itemValue)
                {
                    return lastResult + itemValue;
                }, 0L);
            }
            else
            {
                return Calculate(table, propertyName, delegate(decimal lastResult, decimal itemValue)
                {
                    return lastResult + itemValue;
                }, decimal.Zero);
            }
        }

        /// <summary>
        /// 对 DataTable 的属性(propertyName) 的值求平均值。
        /// </summary>
        public static object Average(DataTable table, string propertyName)
        {
            // Count skips deleted rows, so it counts exactly the rows that Sum adds up.
            int count = Count((IEnumerable)table.Rows);
            // An empty table returns a boxed int 0 whatever the column type.
            if (count == 0)
                return 0;

            object sum = Sum(table, propertyName);
            // Int and long sums divide with truncation, so a sum of 7 over 2 live rows gives 3;
            // decimal sums keep the fraction and give 3.5.
            if (sum.GetType() == typeof(int))
                return (int)sum / count;
            else if (sum.GetType() == typeof(long))
                return (long)sum / count;
            else
                return (decimal)sum / count;
        }

        /// <summary>
        /// 计算集合中的个数
        /// </summary>
        public static int Count(IEnumerable collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            if (collection is DataTable || collection is DataRowCollection)
            {
                // 是否统计已删除的行？
                // 　　
                // 我们可能更感兴趣的是数据集中“有效的”记录数，也就是除去已被Rows中的Remove方法和Clear方法
                // 删除了的行。所以，可以对Rows的遍历稍做改动，加入DataRowState的类型检查
                int count = 0;
                DataRowCollection rowcoll = null;
                if (collection is DataTable)
                    rowcoll = (collection as DataTable).Rows;
                else
                    rowcoll = collection as DataRowCollection;

                foreach (DataRow row in rowcoll)
                {
                    // RowState is tested as flags, which leaves out rows in the Deleted state;
                    // rows in every other state are counted.
                    if ((row.RowState & DataRowState.Deleted) != DataRowState.Deleted)
                    {
                        count++;
                    }
                }

                return count;
            }

            // Other collections that expose Count answer directly; anything else is enumerated
            // once, item by item.
            ICollection iCollection = collection as ICollection;
            if (iCollection != null)
            {
                return iCollection.Count;
            }

            int itemCount = 0;
            foreach (object obj in collection)
            {
                itemCount++;
            }
            return itemCount;
        }

        #region 具体计算方法

        /// <summary>
        /// 针对 DataTable 某一列的值，进行具体的计算。
        /// </summary>
        private static T Calculate<T>(DataTable table, string propertyName, CalculateDelegate<T> caleHandler, T startValue)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            if (null == caleHandler)
                throw new ArgumentNullException("caleHandler");

            // Folds the column from first row to last, starting from the seed and combining each
            // live row's value, converted to T, with the running result.
            T result = startValue;
            foreach (DataRow row in table.Rows)
            {
                if ((row.RowState & DataRowState.Deleted) != DataRowState.Deleted)
                {
                    T itemValue = DbValueConvert.ToValue<T>(row[propertyName]);
                    result = caleHandler(result, itemValue);
                }
            }

            return result;
        }

        #endregion

        private static GeneralDbType GetType(DataTable table, string propertyName)
        {
            // Looks up the column by name and maps its .NET type to a GeneralDbType, which decides
            // the accumulator type used by the aggregates.
            return SystemTypeConvert.ToGeneralDbType(table.Columns[propertyName].DataType);
        }

        /// <summary>
        /// One fold step: takes the result so far and one row's value and returns the new result.
        /// </summary>
        private delegate T CalculateDelegate<T>(T lastResult, T itemValue);
        #endregion
    }
}
