// Stand-in for the Visifire charts' DataPoint, with only the members Dorsavo uses.
using System.Windows;

namespace Visifire.Charts
{
    public class DataPoint
    {
        public DataPoint()
        {
            LabelFontSize = 10;
        }

        /// <summary>The label under the point's column on the X axis.</summary>
        public string AxisXLabel { get; set; }

        public double YValue { get; set; }

        public double LabelFontSize { get; set; }

        /// <summary>The outline of the column; its left width is the pen width, 0 draws none.</summary>
        public Thickness BorderThickness { get; set; }
    }
}
