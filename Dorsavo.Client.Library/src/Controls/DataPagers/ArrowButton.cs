/*
 * Draws a clickable triangular arrow built in code: a Grid holding a hover border, the arrow
 * polygon and an optional bar line beside the arrow's tip. The control's half-size is kept as a
 * centre point. UpdateArrow rebuilds the triangle and line from that centre, the two scale
 * fractions and the current direction whenever the size or direction changes. Mouse enter and
 * leave show and hide the border, while a left press or any key press raises Click, optionally
 * flipping the direction first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Input;

namespace Dorsavo.Controls.DataPagers
{
    public class ArrowButton : UserControl
    {
        /// <summary>
        /// Built in the constructor rather than in XAML; the properties below read and write them
        /// directly.
        /// </summary>
        internal Grid LayoutRoot;
        internal Border border;
        internal Polygon arrow;
        internal Line line;

        /// <summary>
        /// This property hides the inherited Background and paints the inner grid, not the control
        /// itself; setting it through a Control reference reaches the inherited one instead.
        /// </summary>
        public Brush Background
        {
            get { return this.LayoutRoot.Background; }
            set
            {
                if (this.LayoutRoot.Background != value)
                {
                    this.LayoutRoot.Background = value;
                }
            }
        }

        /// <summary>
        /// This sets the hover border's outline brush; the border's fill is VignetteColor.
        /// </summary>
        public Brush BorderBackground
        {
            get { return this.border.BorderBrush; }
            set
            {
                if (this.border.BorderBrush != value)
                {
                    this.border.BorderBrush = value;
                }
            }
        }

        public Thickness BorderThickness
        {
            get { return this.border.BorderThickness; }
            set
            {
                if (this.border.BorderThickness != value)
                {
                    this.border.BorderThickness = value;
                }
            }
        }

        /// <summary>
        /// Half of the actual width and height, updated on each size change; the constructor starts
        /// it at (10, 10).
        /// </summary>
        private Point center;
        private ArrowStyle arrowStyle;
        /// <summary>
        /// Changing the direction redraws at once; setting the same value does nothing.
        /// </summary>
        public ArrowStyle ArrowStyle
        {
            get { return this.arrowStyle; }
            set
            {
                if (this.arrowStyle != value)
                {
                    this.arrowStyle = value;
                    this.UpdateArrow();
                }
            }
        }

        /// <summary>
        /// Raised with this control as the only argument, from both the mouse and keyboard
        /// handlers.
        /// </summary>
        public event ArrayRoutedEventHandler Click;
        private void OnClick()
        {
            if (this.Click != null)
            {
                this.Click(this);
            }
        }

        private Brush _arrowColor;
        /// <summary>
        /// Paints both the arrow and the line, and is the brush IsEnabled restores when the control
        /// is re-enabled.
        /// </summary>
        public Brush ArrowColor
        {
            get { return this._arrowColor; }
            set
            {
                if (this._arrowColor != value)
                {
                    this._arrowColor = value;
                    this.arrow.Fill = value;
                    this.line.Stroke = value;
                }
            }
        }

        /// <summary>
        /// When true, each left press flips the direction to its opposite before Click is raised.
        /// </summary>
        private bool _autoChangeArrow;
        public bool AutoChangeArrow
        {
            get { return this._autoChangeArrow; }
            set
            {
                if (this._autoChangeArrow != value)
                {
                    this._autoChangeArrow = value;
                }
            }
        }

        public Brush VignetteColor
        {
            get { return border.Background; }
            set
            {
                if (this.border.Background != value)
                {
                    this.border.Background = value;
                }
            }
        }

        /// <summary>
        /// Controls whether hovering shows the border; the setter also shows or hides the border at
        /// once.
        /// </summary>
        private bool showVignette;
        public bool ShowVignette
        {
            get { return this.showVignette; }
            set
            {
                if (this.showVignette != value)
                {
                    this.showVignette = value;
                    if (border != null)
                    {
                        if (value)
                        {
                            border.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            border.Visibility = Visibility.Collapsed;
                        }
                    }
                } 
            }
        }

        public double VignetteOpacity
        {
            get { return this.border.Opacity; }
            set
            {
                if (this.border.Opacity != value)
                {
                    this.border.Opacity = value;
                }
            }
        }

        private double scaleWidth;
        /// <summary>
        /// ScaleWidth sizes the base across the arrow and SacleHeight its length along the pointing
        /// axis, both as fractions of the half-size, whichever way it points. The setters only
        /// store the value, so a change appears at the next size or direction change. At 0.5 on a
        /// 20 by 20 control, the upward triangle spans x 5 to 15 and y 5 to 15.
        /// </summary>
        public double ScaleWidth
        {
            get { return this.scaleWidth; }
            set
            {
                if (this.scaleWidth != value)
                {
                    this.scaleWidth = value;
                }
            }
        }
        private double sacleHeight;
        public double SacleHeight
        {
            get { return this.sacleHeight; }
            set
            {
                if (this.sacleHeight != value)
                {
                    this.sacleHeight = value;
                }
            }
        }

        private bool showLine;
        /// <summary>
        /// The setter shows or hides the line at once; UpdateArrow repositions it but only makes it
        /// visible when this is true.
        /// </summary>
        public bool ShowLine
        {
            get { return this.showLine; }
            set
            {
                if (this.showLine != value)
                {
                    this.showLine = value;
                    if (value)
                    {
                        this.line.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.line.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// The stroke thickness also sets the gap between the arrow's tip and the line.
        /// </summary>
        public double LineWidth
        {
            get { return this.line.StrokeThickness; }
            set
            {
                if (this.line.StrokeThickness != value)
                {
                    this.line.StrokeThickness = value;
                }
            }
        }

        /// <summary>
        /// Hides the inherited IsEnabled; disabling collapses the border and paints both shapes
        /// gray, and enabling restores the ArrowColor brush.
        /// </summary>
        public bool IsEnabled
        {
            get { return base.IsEnabled; }
            set
            {
                base.IsEnabled = value;
                if (!value)
                {
                    if (border.Visibility != Visibility.Collapsed)
                        border.Visibility = Visibility.Collapsed;
                    this.arrow.Fill = new SolidColorBrush(Colors.Gray);
                    this.line.Stroke = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    this.arrow.Fill = this._arrowColor;
                    this.line.Stroke = this._arrowColor;
                }
            }
        }

        public ArrowButton()
        {
            this.LayoutRoot = new Grid();
            this.Content = LayoutRoot;

            //边框
            this.border = new Border();
            this.border.Visibility = Visibility.Collapsed;
            this.border.BorderThickness = new Thickness(1);
            this.border.BorderBrush = new SolidColorBrush(Colors.Blue);
            // The border is added first and the shapes get Z-index 3, so the arrow and line draw
            // above the border's fill.
            LayoutRoot.Children.Add(border);

            //箭头
            this.arrow = new Polygon();
            Canvas.SetZIndex(arrow, 3);
            LayoutRoot.Children.Add(arrow);

            //箭头后的横线
            this.line = new Line();
            Canvas.SetZIndex(line, 3);
            this.line.Visibility = Visibility.Collapsed;
            LayoutRoot.Children.Add(line);

            //绑定事件
            this.SizeChanged += new SizeChangedEventHandler(ArrowControl_SizeChanged);
            this.MouseEnter += new MouseEventHandler(ArrowControl_MouseEnter);
            this.MouseLeave += new MouseEventHandler(ArrowControl_MouseLeave);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(ArrowControl_MouseLeftButtonDown);
            this.KeyDown += new KeyEventHandler(ArrowControl_KeyDown);

            // Starting centre for any redraw before layout; the first SizeChanged replaces it with
            // the real half-size.
            center.X = 10;
            center.Y = 10;
            this.scaleWidth = 0.5;
            this.sacleHeight = 0.5;
            // LineWidth is set before ArrowStyle because drawing the line uses it; the fields
            // above are set directly, which skips their setters, so the border stays collapsed
            // until the first hover.
            this.LineWidth = 2;
            this.showVignette = true;
            this._autoChangeArrow = false;
            this.showLine = false;
            // Going through the property redraws when asTop differs from the field's initial
            // value; the first SizeChanged redraws in any case.
            this.ArrowStyle = ArrowStyle.asTop;
            this.ArrowColor = new SolidColorBrush(Colors.Black);
            // Copies the parent's background only if the control already has a Control parent
            // while it is being constructed.
            if (this.Parent is Control)
                this.VignetteColor = (this.Parent as Control).Background;
        }

        private void UpdateArrow()
        {
            switch (this.arrowStyle)
            {
                // asNone hides both shapes; the border is unaffected.
                case ArrowStyle.asNone:
                    this.arrow.Visibility = Visibility.Collapsed;
                    this.line.Visibility = Visibility.Collapsed;
                    break;
                case ArrowStyle.asLeft:
                    if (this.arrow.Visibility != Visibility.Visible)
                        this.arrow.Visibility = Visibility.Visible;
                    // Points are cleared so the three new vertices replace the previous triangle
                    // rather than add to it.
                    this.arrow.Points.Clear();
                    {
                        Point p1 = new Point();
                        Point p2 = new Point();
                        Point p3 = new Point();
                        // Pointing left, the length runs along X using SacleHeight and the base
                        // along Y using ScaleWidth; on a 20 by 20 control at 0.5 this gives p1
                        // (15, 5), p2 (15, 15) and the tip p3 (5, 10).
                        p1.X = (double)center.X + (double)center.X * this.sacleHeight;
                        p1.Y = (double)center.Y - (double)center.Y * this.scaleWidth;
                        p2.X = (double)center.X + (double)center.X * this.sacleHeight;
                        p2.Y = (double)center.Y + (double)center.Y * this.scaleWidth;
                        p3.X = (double)center.X - (double)center.X * this.sacleHeight;
                        p3.Y = (double)center.Y;
                        this.arrow.Points.Add(p1);
                        this.arrow.Points.Add(p2);
                        this.arrow.Points.Add(p3);

                        if (this.showLine && this.line.Visibility != Visibility.Visible)
                        {
                            this.line.Visibility = Visibility.Visible;
                        }
                        // The line is vertical, spans the base's height, and sits LineWidth to the
                        // left of the tip: x = 5 - 2 = 3 in the example above.
                        this.line.X1 = p3.X - LineWidth;
                        this.line.Y1 = p1.Y;
                        this.line.X2 = line.X1;
                        this.line.Y2 = p2.Y;
                    }
                    break;
                case ArrowStyle.asTop:
                    if (this.arrow.Visibility != Visibility.Visible)
                        this.arrow.Visibility = Visibility.Visible;
                    this.arrow.Points.Clear();
                    {
                        Point p1 = new Point();
                        Point p2 = new Point();
                        Point p3 = new Point();
                        // Pointing up, on a 20 by 20 control at 0.5: p1 (5, 15), p2 (15, 15) and
                        // the tip p3 (10, 5).
                        p1.X = (double)center.X - (double)center.X * this.scaleWidth;
                        p1.Y = (double)center.Y + (double)center.Y * this.sacleHeight;
                        p2.X = (double)center.X + (double)center.X * this.scaleWidth;
                        p2.Y = (double)center.Y + (double)center.Y * this.sacleHeight;
                        p3.X = (double)center.X;
                        p3.Y = (double)center.Y - (double)center.Y * this.sacleHeight;
                        this.arrow.Points.Add(p1);
                        this.arrow.Points.Add(p2);
                        this.arrow.Points.Add(p3);

                        if (this.showLine && this.line.Visibility != Visibility.Visible)
                        {
                            this.line.Visibility = Visibility.Visible;
                        }

                        // A horizontal line across the base's width, LineWidth above the tip: y =
                        // 5 - 2 = 3.
                        this.line.X1 = p1.X;
                        this.line.Y1 = p3.Y - LineWidth;
                        this.line.X2 = p2.X;
                        this.line.Y2 = line.Y1;
                    }
                    break;
                case ArrowStyle.asRight:
                    if (this.arrow.Visibility != Visibility.Visible)
                        this.arrow.Visibility = Visibility.Visible;
                    this.arrow.Points.Clear();
                    {
                        Point p1 = new Point();
                        Point p2 = new Point();
                        Point p3 = new Point();
                        // Mirror of asLeft: the base is at x 5 and the tip at x 15 for the same 20
                        // by 20 example.
                        p1.X = (double)center.X - (double)center.X * this.sacleHeight;
                        p1.Y = (double)center.Y - (double)center.Y * this.scaleWidth;
                        p2.X = (double)center.X - (double)center.X * this.sacleHeight;
                        p2.Y = (double)center.Y + (double)center.Y * this.scaleWidth;
                        p3.X = (double)center.X + (double)center.X * this.sacleHeight;
                        p3.Y = (double)center.Y;

                        this.arrow.Points.Add(p1);
                        this.arrow.Points.Add(p2);
                        this.arrow.Points.Add(p3);

                        if (this.showLine && this.line.Visibility != Visibility.Visible)
                        {
                            this.line.Visibility = Visibility.Visible;
                        }
                        // Vertical line LineWidth to the right of the tip, at x 17 in that
                        // example.
                        this.line.X1 = p3.X + LineWidth;
                        this.line.Y1 = p1.Y;
                        this.line.X2 = line.X1;
                        this.line.Y2 = p2.Y;
                    }
                    break;
                case ArrowStyle.asBottom:
                    if (this.arrow.Visibility != Visibility.Visible)
                        this.arrow.Visibility = Visibility.Visible;
                    this.arrow.Points.Clear();
                    {
                        Point p1 = new Point();
                        Point p2 = new Point();
                        Point p3 = new Point();
                        // Mirror of asTop: the base is at y 5 and the tip at y 15.
                        p1.X = (double)center.X - (double)center.X * this.scaleWidth;
                        p1.Y = (double)center.Y - (double)center.Y * this.sacleHeight;
                        p2.X = (double)center.X + (double)center.X * this.scaleWidth;
                        p2.Y = (double)center.Y - (double)center.Y * this.sacleHeight;
                        p3.X = (double)center.X;
                        p3.Y = (double)center.Y + (double)center.Y * this.sacleHeight;
                        this.arrow.Points.Add(p1);
                        this.arrow.Points.Add(p2);
                        this.arrow.Points.Add(p3);

                        if (this.showLine && this.line.Visibility != Visibility.Visible)
                        {
                            this.line.Visibility = Visibility.Visible;
                        }
                        this.line.X1 = p1.X;
                        // Horizontal line LineWidth below the tip, at y 17.
                        this.line.Y1 = p3.Y + LineWidth;
                        this.line.X2 = p2.X;
                        this.line.Y2 = line.Y1;
                    }
                    break;
            }
        }

        private void ArrowControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes the centre from the new actual size and redraws, so the arrow scales with
            // the control.
            this.center.X = this.ActualWidth / 2;
            this.center.Y = this.ActualHeight / 2;
            this.UpdateArrow();
        }

        private void ArrowControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
            // The border appears on hover only when ShowVignette is true; the hand cursor is set
            // regardless.
            if (this.showVignette && border.Visibility != Visibility.Visible)
                border.Visibility = Visibility.Visible;
        }
        private void ArrowControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.showVignette && border.Visibility != Visibility.Collapsed)
                border.Visibility = Visibility.Collapsed;
        }

        private void ArrowControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this._autoChangeArrow)
            {
                // Flips to the opposite direction; a style not listed here, such as asNone, stays
                // as it is.
                switch (this.arrowStyle)
                {
                    case ArrowStyle.asLeft:
                        this.ArrowStyle = ArrowStyle.asRight;
                        break;
                    case ArrowStyle.asTop:
                        this.ArrowStyle = ArrowStyle.asBottom;
                        break;
                    case ArrowStyle.asRight:
                        this.ArrowStyle = ArrowStyle.asLeft;
                        break;
                    case ArrowStyle.asBottom:
                        this.ArrowStyle = ArrowStyle.asTop;
                        break;
                }
            }
            // Click fires after any flip, so handlers see the new ArrowStyle.
            this.OnClick();
        }

        private void ArrowControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key raises Click; the key pressed is not checked.
            this.OnClick();
        }
    }
}
