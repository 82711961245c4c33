// Stand-in for the Extended WPF Toolkit's DecimalUpDown, with only the members Dorsavo uses.
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : NumericUpDown<decimal?>
    {
        static DecimalUpDown()
        {
            IncrementProperty.OverrideMetadata(typeof(DecimalUpDown), new PropertyMetadata(1m));
        }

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

        internal override decimal? AddIncrement(decimal? value, decimal? increment, bool decrease)
        {
            decimal current = value.GetValueOrDefault();
            decimal step = increment.GetValueOrDefault();
            if (decrease)
            {
                return current < decimal.MinValue + step ? decimal.MinValue : current - step;
            }
            return current > decimal.MaxValue - step ? decimal.MaxValue : current + step;
        }
    }
}
