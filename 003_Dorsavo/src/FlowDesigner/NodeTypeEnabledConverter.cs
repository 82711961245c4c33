using System;
using System.Windows.Data;
using Dorsavo.DataSource;

namespace Dorsavo.FlowDesigner {
    public class NodeTypeEnabledConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Returns false if the type carries any of the Start, End or Safeguard flags. The
            // tests are bitwise, so combined flag values count as a match.
            int type = value.ToInt32(0);
            return (
                   !((type & (int)TVActivityType.Start) == (int)TVActivityType.Start
                    || (type & (int)TVActivityType.End) == (int)(int)TVActivityType.End
                    || (type & (int)TVActivityType.Safeguard) == (int)TVActivityType.Safeguard)
            );
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
