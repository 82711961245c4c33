/*
 * Gives the display name of a flow node type, matched by exact value for First, Middle and Last.
 * Every other value, including combined flags, gets the generic name. Flow_TraceNode calls the
 * static method for its tooltip.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataSource;
using Dorsavo.Controls;

namespace Dorsavo.FlowDesigner {
    public class NodeTypeToNameConverter : IValueConverter {
        public static string GetNameById(object value) {
            int id = value.ToInt32(0);
            if (id == (int)FlowNodeType.First) {
                return "首节点";
            } else if (id == (int)FlowNodeType.Middle) {
                return "中间节点";
            } else if (id == (int)FlowNodeType.Last) {
                return "末节点";
            } else {
                return "其他节点";
            }
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return GetNameById(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
