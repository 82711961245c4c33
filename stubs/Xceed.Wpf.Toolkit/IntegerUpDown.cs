// Stand-in for the Extended WPF Toolkit's IntegerUpDown, with only the members Dorsavo uses.
using System;
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : NumericUpDown<int?>
    {
        internal override bool TryParseText(string text, out int? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            int result;
            if (!int.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out result))
            {
                return false;
            }
            value = result;
            return true;
        }

        internal override string FormatValue(int? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// The step is a fixed one here; the toolkit steps by its Increment property, which this
        /// stub lacks.
        /// </summary>
        internal override int? AddIncrement(int? value, bool decrease)
        {
            long result = value.GetValueOrDefault() + (decrease ? -1L : 1L);
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, result));
        }
    }
}
