/*
 * Draws one connector of the trace flow: a green polyline from StartPoint to EndPoint, a closed
 * arrowhead at the end and a small circle at the start. The Path is added to the given canvas in
 * the constructor, but its geometry stays empty until the control's Loaded event calls DrawPath,
 * so the control itself must also be placed in the visual tree. DrawPath clears and rebuilds the
 * geometry, so it can be called again after the points change.
 */
namespace Dorsavo.FlowDesigner {
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System;

    public class Flow_TraceLine : UserControl {
        GeometryGroup _geometryGroup;
        Path _path;
        /// <summary>
        /// True whenever the Y coordinates differ at all, even if X differs too; only a line with
        /// equal Y values is treated as horizontal.
        /// </summary>
        internal bool IsVertical {
            get { return Math.Abs(EndPoint.Y - StartPoint.Y) > 0; }
        }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Flow_TraceLine(Canvas container, Point startPoint, Point endPoint) {
            _geometryGroup = new GeometryGroup();
            _path = new Path();
            _path.Data = _geometryGroup;
            _path.Stroke = new SolidColorBrush(Colors.Green);
            _path.StrokeThickness = 2d;
            container.Children.Add(_path);
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
            this.Loaded += Flow_TraceLine_Loaded;
        }
        void Flow_TraceLine_Loaded(object sender, RoutedEventArgs e) {
            DrawPath();
        }
        public void DrawPath() {
            _geometryGroup.Children.Clear();
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = new PathFigureCollection();

            Point pathArrowPoint;
            Point pathArrowCenter;
            // The line goes half way along the main axis, across to the end's other coordinate,
            // then on to the end. From (110,170) to (110,250), m is 40 and the bend is at
            // (110,210). In the horizontal case the equal Y values put pathArrowCenter on the same
            // line, so the result is straight.
            if (IsVertical) {
                var m = (EndPoint.Y - StartPoint.Y) / 2;
                pathArrowPoint = new Point(StartPoint.X, StartPoint.Y + m);
                pathArrowCenter = new Point(EndPoint.X, pathArrowPoint.Y);
            } else {
                var m = (EndPoint.X - StartPoint.X) / 2;
                pathArrowPoint = new Point(StartPoint.X + m, StartPoint.Y);
                pathArrowCenter = new Point(pathArrowPoint.X, EndPoint.Y);
            }

            PathFigure pathLine = new PathFigure() { StartPoint = StartPoint };
            var pathArrowL1 = new LineSegment { Point = pathArrowPoint };
            pathLine.Segments.Add(pathArrowL1);
            var pathArrowL2 = new LineSegment { Point = pathArrowCenter };
            pathLine.Segments.Add(pathArrowL2);
            var pathArrowL3 = new LineSegment { Point = EndPoint };
            pathLine.Segments.Add(pathArrowL3);
            pathGeometry.Figures.Add(pathLine);

            //Arrow
            PathFigure arrowFigure = new PathFigure { StartPoint = EndPoint, IsClosed = true };
            // Each branch builds a closed triangle 6 wide and 5 deep with its tip on EndPoint,
            // pointing in the direction of travel. Ending at (110,250) going down gives corners
            // (107,245) and (113,245). Each branch then reuses pathArrowPoint as the centre of the
            // start marker, 2 units from StartPoint toward the line.
            if (IsVertical) {
                if (EndPoint.Y > StartPoint.Y) {
                    pathArrowPoint = new Point(EndPoint.X - 3, EndPoint.Y - 5);
                    pathArrowCenter = new Point(EndPoint.X + 3, pathArrowPoint.Y);

                    pathArrowL1 = new LineSegment { Point = pathArrowPoint };
                    arrowFigure.Segments.Add(pathArrowL1);
                    pathArrowL2 = new LineSegment { Point = pathArrowCenter };
                    arrowFigure.Segments.Add(pathArrowL2);
                    pathGeometry.Figures.Add(arrowFigure);

                    pathArrowPoint = new Point(StartPoint.X, StartPoint.Y + 2);
                } else {
                    pathArrowPoint = new Point(EndPoint.X - 3, EndPoint.Y + 5);
                    pathArrowCenter = new Point(EndPoint.X + 3, pathArrowPoint.Y);

                    pathArrowL1 = new LineSegment { Point = pathArrowPoint };
                    arrowFigure.Segments.Add(pathArrowL1);
                    pathArrowL2 = new LineSegment { Point = pathArrowCenter };
                    arrowFigure.Segments.Add(pathArrowL2);
                    pathGeometry.Figures.Add(arrowFigure);

                    pathArrowPoint = new Point(StartPoint.X, StartPoint.Y - 2);
                }
            } else {
                if (EndPoint.X > StartPoint.X) {
                    pathArrowPoint = new Point(EndPoint.X - 5, EndPoint.Y - 3);
                    pathArrowCenter = new Point(pathArrowPoint.X, EndPoint.Y + 3);

                    pathArrowL1 = new LineSegment { Point = pathArrowPoint };
                    arrowFigure.Segments.Add(pathArrowL1);
                    pathArrowL2 = new LineSegment { Point = pathArrowCenter };
                    arrowFigure.Segments.Add(pathArrowL2);
                    pathGeometry.Figures.Add(arrowFigure);

                    pathArrowPoint = new Point(StartPoint.X + 2, StartPoint.Y);
                } else {
                    pathArrowPoint = new Point(EndPoint.X + 5, EndPoint.Y - 3);
                    pathArrowCenter = new Point(pathArrowPoint.X, EndPoint.Y + 3);

                    pathArrowL1 = new LineSegment { Point = pathArrowPoint };
                    arrowFigure.Segments.Add(pathArrowL1);
                    pathArrowL2 = new LineSegment { Point = pathArrowCenter };
                    arrowFigure.Segments.Add(pathArrowL2);
                    pathGeometry.Figures.Add(arrowFigure);

                    pathArrowPoint = new Point(StartPoint.X - 2, StartPoint.Y);
                }
            }

            // The path geometry goes into the group first; the circle below is a separate child,
            // so both share the Path's green stroke and neither is filled.
            _geometryGroup.Children.Add(pathGeometry);

            //Center
            EllipseGeometry pathArrowArc = new EllipseGeometry();
            // With radius 2 and a centre 2 units from StartPoint, the circle's edge passes through
            // the start point.
            pathArrowArc.Center = pathArrowPoint;
            pathArrowArc.RadiusX = 2;
            pathArrowArc.RadiusY = 2;
            _geometryGroup.Children.Add(pathArrowArc);
        }
    }
}
