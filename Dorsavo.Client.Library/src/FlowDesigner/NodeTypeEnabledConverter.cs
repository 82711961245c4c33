/*
 * Enables editing of a node type only when it has none of the First, Last or IsMust flag bits set,
 * testing each with a bitwise AND on the integer value. ConvertBack passes the value through.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataSource;
using Dorsavo.Controls;

namespace Dorsavo.FlowDesigner {
    public class NodeTypeEnabledConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            int type = value.ToInt32(0);
            return (
                   !((type & (int)FlowNodeType.First) == (int)FlowNodeType.First
                    || (type & (int)FlowNodeType.Last) == (int)FlowNodeType.Last
                    || (type & (int)FlowNodeType.IsMust) == (int)FlowNodeType.IsMust)
            );
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
