// Stand-in for the Visifire charts' Chart, with only the members Dorsavo uses. It draws flat columns
// for the points of its series, with the value labels and the X axis labels;
// Theme, View3D and AnimationEnabled are kept as set.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Visifire.Charts
{
    /// <summary>
    /// Draws every series as flat side-by-side columns on a value axis that holds zero, with four
    /// gridline intervals, whatever RenderAs or LabelStyle say, where Visifire draws the chosen
    /// chart type; the Titles collection is kept but never drawn, unlike Visifire, which shows
    /// chart titles.
    /// </summary>
    public class Chart : Control
    {
        private const double AxisLabelWidth = 48;
        private const double AxisXLabelHeight = 20;
        private const int AxisYIntervals = 4;

        private static readonly Brush[] Palette =
        {
            new SolidColorBrush(Color.FromRgb(0x33, 0x99, 0xFF)),
            new SolidColorBrush(Color.FromRgb(0xFF, 0x99, 0x33)),
            new SolidColorBrush(Color.FromRgb(0x66, 0xCC, 0x66)),
            new SolidColorBrush(Color.FromRgb(0xCC, 0x66, 0x66))
        };

        private readonly ObservableCollection<DataSeries> _series = new ObservableCollection<DataSeries>();
        private readonly ObservableCollection<Title> _titles = new ObservableCollection<Title>();

        static Chart()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
        }

        public Chart()
        {
            DataPointWidth = double.NaN;
            _series.CollectionChanged += Series_CollectionChanged;
        }

        public ObservableCollection<DataSeries> Series
        {
            get { return _series; }
        }

        public ObservableCollection<Title> Titles
        {
            get { return _titles; }
        }

        /// <summary>A column's width in percent of the plot area's width; NaN fits the columns to their slots.</summary>
        public double DataPointWidth { get; set; }

        public string Theme { get; set; }

        public bool View3D { get; set; }

        public bool AnimationEnabled { get; set; }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataSeries series in e.NewItems)
                {
                    // A redraw follows only changes to the series and point collections, so
                    // changing a point's YValue or label after it is added does not repaint,
                    // unlike Visifire, which updates the chart when a data point's properties
                    // change.
                    series.DataPoints.CollectionChanged += (s, a) => InvalidateVisual();
                }
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect bounds = new Rect(RenderSize);
            // The whole area takes the mouse, so the chart's tooltip shows anywhere on it.
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, bounds);

            DataSeries[] series = _series.Where(s => s.DataPoints.Count > 0).ToArray();
            Rect plot = new Rect(AxisLabelWidth, AxisXLabelHeight, Math.Max(0, bounds.Width - AxisLabelWidth - 4),
                Math.Max(0, bounds.Height - 2 * AxisXLabelHeight));
            if (series.Length == 0 || plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }

            // The value axis always holds 0, so columns stand on the zero line.
            double min = Math.Min(0, series.SelectMany(s => s.DataPoints).Min(p => p.YValue));
            double max = Math.Max(0, series.SelectMany(s => s.DataPoints).Max(p => p.YValue));
            if (max == min)
            {
                max = min + 1;
            }
            Func<double, double> toY = v => plot.Bottom - (v - min) / (max - min) * plot.Height;

            Pen axisPen = new Pen(Brushes.Gray, 1);
            Pen gridPen = new Pen(Brushes.LightGray, 0.5);
            for (int i = 0; i <= AxisYIntervals; i++)
            {
                double value = min + (max - min) * i / AxisYIntervals;
                double y = toY(value);
                dc.DrawLine(gridPen, new Point(plot.Left, y), new Point(plot.Right, y));
                FormattedText label = CreateText(value.ToString("G4", CultureInfo.CurrentCulture), 10, Foreground);
                dc.DrawText(label, new Point(plot.Left - label.Width - 4, y - label.Height / 2));
            }
            dc.DrawLine(axisPen, new Point(plot.Left, plot.Top), new Point(plot.Left, plot.Bottom));
            dc.DrawLine(axisPen, new Point(plot.Left, toY(0)), new Point(plot.Right, toY(0)));

            int slots = series.Max(s => s.DataPoints.Count);
            double slotWidth = plot.Width / slots;
            double columnWidth = double.IsNaN(DataPointWidth) ? slotWidth * 0.6 : plot.Width * DataPointWidth / 100;
            columnWidth = Math.Min(columnWidth, slotWidth) / series.Length;

            for (int slot = 0; slot < slots; slot++)
            {
                double slotLeft = plot.Left + slot * slotWidth;
                double groupLeft = slotLeft + (slotWidth - columnWidth * series.Length) / 2;
                for (int s = 0; s < series.Length; s++)
                {
                    if (slot >= series[s].DataPoints.Count)
                    {
                        continue;
                    }
                    DataPoint point = series[s].DataPoints[slot];
                    double y0 = toY(0);
                    double y1 = toY(point.YValue);
                    Rect column = new Rect(groupLeft + s * columnWidth, Math.Min(y0, y1), columnWidth, Math.Abs(y1 - y0));
                    Pen border = point.BorderThickness.Left > 0 ? new Pen(Brushes.Black, point.BorderThickness.Left) : null;
                    dc.DrawRectangle(Palette[s % Palette.Length], border, column);

                    if (series[s].LabelEnabled)
                    {
                        string value = string.IsNullOrEmpty(series[s].YValueFormatString)
                            ? point.YValue.ToString(CultureInfo.CurrentCulture)
                            : point.YValue.ToString(series[s].YValueFormatString, CultureInfo.CurrentCulture);
                        FormattedText label = CreateText(value, point.LabelFontSize, Foreground);
                        dc.DrawText(label, new Point(column.Left + (column.Width - label.Width) / 2, column.Top - label.Height - 2));
                    }
                    if (s == 0 && !string.IsNullOrEmpty(point.AxisXLabel))
                    {
                        FormattedText label = CreateText(point.AxisXLabel, 11, Foreground);
                        label.MaxTextWidth = slotWidth;
                        label.MaxLineCount = 1;
                        label.Trimming = TextTrimming.CharacterEllipsis;
                        dc.DrawText(label, new Point(slotLeft + Math.Max(0, (slotWidth - label.Width) / 2), plot.Bottom + 2));
                    }
                }
            }
        }

        private FormattedText CreateText(string text, double size, Brush brush)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), size, brush ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
