// Stand-in for the Extended WPF Toolkit's LongUpDown, with only the members Dorsavo uses.
using System;
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class LongUpDown : NumericUpDown<long?>
    {
        internal override bool TryParseText(string text, out long? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            long result;
            if (!long.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out result))
            {
                return false;
            }
            value = result;
            return true;
        }

        internal override string FormatValue(long? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// Steps by a fixed one only; the toolkit's LongUpDown uses its Increment property, absent
        /// in this stub.
        /// </summary>
        internal override long? AddIncrement(long? value, bool decrease)
        {
            decimal result = value.GetValueOrDefault() + (decrease ? -1m : 1m);
            return (long)Math.Max(long.MinValue, Math.Min(long.MaxValue, result));
        }
    }
}
