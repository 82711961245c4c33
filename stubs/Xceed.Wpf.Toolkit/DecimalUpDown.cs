// Stand-in for the Extended WPF Toolkit's DecimalUpDown, with only the members Dorsavo uses.
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : NumericUpDown<decimal?>
    {
        internal override bool TryParseText(string text, out decimal? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            decimal result;
            if (!decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out result))
            {
                return false;
            }
            value = result;
            return true;
        }

        internal override string FormatValue(decimal? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// Steps by a fixed one, stopping at decimal's limits; the toolkit steps by its Increment
        /// property, absent here.
        /// </summary>
        internal override decimal? AddIncrement(decimal? value, bool decrease)
        {
            decimal current = value.GetValueOrDefault();
            if (decrease)
            {
                return current < decimal.MinValue + 1 ? decimal.MinValue : current - 1;
            }
            return current > decimal.MaxValue - 1 ? decimal.MaxValue : current + 1;
        }
    }
}
