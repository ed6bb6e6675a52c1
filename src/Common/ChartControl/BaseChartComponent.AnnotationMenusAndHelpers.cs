/*
 * Positions annotation markers over the chart canvas, runs the right-click delete menus for
 * annotation and point markers, switches cursor modes and the x-axis label type, and supplies
 * colour and numeric helpers. RenderAnnotations walks the Annotations collection and the
 * ennotationMarkers map. It anchors each visible marker to its trace's data point through the
 * canvas transformation matrices, or to the canvas bottom when no point is found. Deleting is a
 * two-step handshake: a right-click handler stores the clicked item's ID in _nIDofAnnotation or
 * _nIDofPointMarker and opens a context menu, and that menu's Delete handler later removes
 * whatever item carries the stored ID. Minimal annotation views live in mainCanvasOverlay and are
 * rebuilt by UpdateOnAnnotationsChanged whenever the view mode changes.
 */
namespace Keysight.BenchVue.Common.ChartControl
{
    using Keysight.BenchVue.Common.Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Keysight.BenchVue.Common.TypeSystem;

    public abstract partial class BaseChartComponent : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Custom element for the X grid labels; defaults to null and has no change callback, so
        /// setting it does not by itself trigger any re-render here.
        /// </summary>
        public static readonly DependencyProperty XGridLabelCustomContentProperty = DependencyProperty.Register(
          name: "XGridLabelCustomContent",
          propertyType: typeof(UIElement),
          ownerType: typeof(BaseChartComponent),
          typeMetadata: new PropertyMetadata(defaultValue: null));

        public static readonly DependencyProperty YGridLabelCustomContentProperty = DependencyProperty.Register(
          name: "YGridLabelCustomContent",
          propertyType: typeof(UIElement),
          ownerType: typeof(BaseChartComponent),
          typeMetadata: new PropertyMetadata(defaultValue: null));

        #endregion Dependency Properties

        /// <summary>
        /// Its value matches the Win32 GetSystemMetrics index of the same name.
        /// </summary>
        private enum SystemMetric : int
        {
            SM_REMOTESESSION = 4096,
        }

        #region X Axis

        /// <summary>
        /// For each annotation, shows the marker only when its category is visible and its Time
        /// lies within StartX..EndX inclusive, otherwise collapses it. A visible marker sits 28 px
        /// above the trace's y value at that time, or near the canvas bottom when there is no trace
        /// or no sample index. The resulting point also anchors the minimal view when that view is
        /// shown.
        /// </summary>
        protected virtual void RenderAnnotations()
        {
            // Declared outside the loop and reassigned for every visible annotation before it is
            // read.
            Point point = new Point();

            foreach (Annotation annotation in Annotations.Annotations)
            {
                AnnotationCategory category = Annotations.GetCategory(annotation.CategoryID);

                // Expects a marker entry to exist for every annotation in the collection.
                AnnotationMarker marker = ennotationMarkers[annotation];


                if (category.IsVisible && annotation.Time >= StartX && annotation.Time <= EndX)
                {
                    marker.Visibility = Visibility.Visible;
                    // category.Color must be a string that BrushConverter can parse, such as a
                    // named colour or a hex value like "#FFFF0000".
                    Brush brush = (Brush)new BrushConverter().ConvertFromString(category.Color);
                    marker.Brush = brush;
                    Matrix matrix;
                    bool flagFound = false;
                    if (annotation.Trace != null)
                    {
                        var trace = annotation.Trace;
                        int index;
                        // Right-axis traces use the right-axis matrix, so the marker height
                        // follows the scale the trace is drawn against; VerticalControl.Value and
                        // VerticalScale are passed as offset and scale.
                        if (trace.YAxisType == YAxisType.Left)
                        {
                            matrix = Data2CanvasTransformation(false, trace.VerticalControl.Value, trace.VerticalScale, null, null);
                        }
                        else
                        {
                            matrix = DataRight2CanvasTransformation(false, trace.VerticalControl.Value, trace.VerticalScale, null, null);
                        }
                        var rp = trace.Data.DoubleDataConstantSamplePeriodPoints;
                        if (rp != null)
                        {
                            double[] avg;
                            // Reduced data prefers the Avg array for the y value and falls back to
                            // Max when Avg is null.
                            if (trace.Data.DoubleDataConstantSamplePeriodPoints.Avg != null)
                            {
                                avg = trace.Data.DoubleDataConstantSamplePeriodPoints.Avg;
                            }
                            else
                            {
                                avg = trace.Data.DoubleDataConstantSamplePeriodPoints.Max;
                            }
                            // A negative index means no reduced sample matches annotation.Time;
                            // index is assigned on both branches, so the check after them is
                            // valid.
                            index = DataUtilities.Instance.GetReducedPointsIndex(rp, annotation.Time);
                            if (index >= 0)
                            {
                                point = matrix.Transform(new Point(annotation.Time, avg[index]));
                                Canvas.SetLeft(marker, point.X);
                                Canvas.SetTop(marker, point.Y - 28);
                                flagFound = true;
                            }
                        }
                        else
                        {
                            index = DataUtilities.Instance.GetDataPointsIndexforPM(annotation.Trace.Data.DataPoints, annotation.Time);
                            if (index >= 0)
                            {
                                point = matrix.Transform(new Point(annotation.Time, annotation.Trace.Data.DataPoints[index].Y));
                                Canvas.SetLeft(marker, point.X);
                                Canvas.SetTop(marker, point.Y - 28);
                                flagFound = true;
                            }
                        }
                        // Whichever branch failed to find a sample, the point is recomputed with
                        // offset 0 and scale 1 so that at least point.X follows the annotation
                        // time.
                        if (index < 0)
                        {
                            matrix = this.Data2CanvasTransformation(false, 0d, 1d, null, null);
                            point = matrix.Transform(new Point(annotation.Time, 0));
                        }

                    }
                    else
                    {
                        matrix = this.Data2CanvasTransformation(false, 0d, 1d, null, null);
                        point = matrix.Transform(new Point(annotation.Time, 0));
                    }
                    // Covers both the no-trace case and the no-sample case. With a canvas 300 px
                    // high, the marker top becomes 267 and the view anchor y becomes 298.
                    if (!flagFound)
                    {
                        Canvas.SetLeft(marker, point.X);
                        Canvas.SetTop(marker, mainCanvas.ActualHeight - 33);
                        point.Y = (mainCanvas.ActualHeight - 2);
                    }
                    // Same condition UpdateOnAnnotationsChanged uses to add minimal views, so only
                    // views that are in the overlay get updated and positioned.
                    if (this.IsInAnnotationViewMode == true && this.IsAnnotationControlOpen == false)
                    {
                        AnnotationMinimalView annotationView = AnnotationMinimalViews[annotation];
                        annotationView.Update();
                        this.PositionAnnotationMinimalViewControl(annotationView, point);
                    }
                }
                else
                {
                    marker.Visibility = Visibility.Collapsed;
                }
            }

            // Runs after the loop so the open annotation view's connector follows its marker once
            // all markers have been moved.
            if (this.IsAnnotationControlOpen == true)
            {
                this.PositionAnnotationsViewControlConnection(this.AnnotationView, true);
            }
        }

        /// <summary>
        /// Acts as a toggle: clicking the marker of the annotation already open in AnnotationView
        /// closes it, and any other marker opens the control for its own annotation. sender is
        /// expected to be an AnnotationMarker.
        /// </summary>
        protected virtual void marker_MarkerClicked(object sender, EventArgs e)
        {
            AnnotationMarker marker = sender as AnnotationMarker;
            if (this.IsAnnotationControlOpen == true && ennotationMarkers[AnnotationView.Annotation] == marker)
            {
                this.AnnotationView.DoClose();
                return;
            }
            this.OpenAnnotationControl(marker.RelatedAnnotation, false);
        }

        /// <summary>
        /// Stores the point marker's ID before opening the menu;
        /// DeletePointMarkerFileMenuItem_Clicked reads that field when Delete is chosen.
        /// </summary>
        protected virtual void pointMarker_MarkerRightClicked(object sender, EventArgs e)
        {
            PointMarkerFlag marker = sender as PointMarkerFlag;
            this._nIDofPointMarker = marker.RelatedPointMarker.ID;
            this.ShowRightClickContextMenu4PointMarker();
        }
        /// <summary>
        /// Walks from the last index down to 0 (Count 3 visits 2, 1, 0). If RemovePointMarker drops
        /// the item from this collection, the indices still to be visited stay valid. An ID of -1
        /// matches nothing, and an empty collection skips the loop.
        /// </summary>
        protected virtual void DeletePointMarkerFileMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            int i = PointMarkers.PointMarkers.Count;
            if (i >= 1)
            {
                i = i - 1;
                for (; i >= 0; i--)
                {
                    PointMarker pm = PointMarkers.PointMarkers.ElementAt(i);
                    if ((this._nIDofPointMarker != -1) && (this._nIDofPointMarker == pm.ID))
                    {
                        this.RemovePointMarker(pm);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the annotation's ID for DeleteAnnotationFileMenuItem_Clicked before showing the
        /// menu.
        /// </summary>
        protected virtual void marker_MarkerRightClicked(object sender, EventArgs e)
        {
            AnnotationMarker marker = sender as AnnotationMarker;
            this._nIDofAnnotation = marker.RelatedAnnotation.ID;
            this.ShowRightClickContextMenu4Marker();
        }

        /// <summary>
        /// Removes every annotation whose ID equals the one stored by the last right-click,
        /// scanning backwards like the point-marker version.
        /// </summary>
        protected virtual void DeleteAnnotationFileMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            // The open annotation view is closed before anything is removed, so it is never left
            // showing an annotation that is being deleted.
            if (this.IsAnnotationControlOpen == true)
            {
                this.AnnotationView.DoClose();
            }
          
            int i = this.Annotations.Annotations.Count;
            if (i >= 1)
            {
                i = i - 1;
                for (; i >= 0; i--)
                {
                    Annotation a = this.Annotations.Annotations.ElementAt(i);
                    if ((this._nIDofAnnotation != -1) && (this._nIDofAnnotation == a.ID))
                    {
                        this.RemoveAnnotation(a);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new one-item menu on every right-click and opens it at once. Both flags are set
        /// to true before opening, and RightClickmenu_Closed is attached so the close is observed.
        /// The header text comes from the localised string provider.
        /// </summary>
        protected virtual void ShowRightClickContextMenu4Marker()
        {
            this.isRightClickContexMenuOpen = true;
            this.wasRightClickContexMenuOpen = true;
            ContextMenu cm = new ContextMenu();
            cm.Closed += this.RightClickmenu_Closed;
            MenuItem menuItemDelete = new MenuItem();
            menuItemDelete.Background = Brushes.Black;
            menuItemDelete.Foreground = Brushes.White;
            menuItemDelete.FontSize = 12.0;
            menuItemDelete.Header = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIChartAnnotationDeleteToolTip");
            menuItemDelete.VerticalAlignment = VerticalAlignment.Center;
            menuItemDelete.VerticalContentAlignment = VerticalAlignment.Center;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // Pack URI into this assembly's resources; the image is decoded between BeginInit and
            // EndInit.
            bi.UriSource = new Uri("pack://application:,,,/Keysight.BenchVue.Common;component/Common/ChartControl/Resources/GreyDelete-icon.png");
               bi.EndInit();

            Image imgIcon = new Image();
            imgIcon.Width = 18.0;
            imgIcon.Height = 18.0;
            imgIcon.Source = bi;

            // add the Image to the menuItem
            menuItemDelete.Icon = imgIcon;

            menuItemDelete.Click += this.DeleteAnnotationFileMenuItem_Clicked;

            cm.Items.Add(menuItemDelete);

            cm.IsOpen = true;
        }

        /// <summary>
        /// Same construction as the annotation menu, but with a literal header and the point-marker
        /// delete handler.
        /// </summary>
        protected virtual void ShowRightClickContextMenu4PointMarker()
        {
            this.isRightClickContexMenuOpen = true;
            this.wasRightClickContexMenuOpen = true;
            ContextMenu cm = new ContextMenu();
            cm.Closed += this.RightClickmenu_Closed;

            MenuItem menuItemDelete = new MenuItem();
            menuItemDelete.Background = Brushes.Black;
            menuItemDelete.Foreground = Brushes.White;
            menuItemDelete.FontSize = 12.0;
            menuItemDelete.Header = "Delete this Marker";
            menuItemDelete.VerticalAlignment = VerticalAlignment.Center;
            menuItemDelete.VerticalContentAlignment = VerticalAlignment.Center;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/Keysight.BenchVue.Common;component/Common/ChartControl/Resources/GreyDelete-icon.png", UriKind.RelativeOrAbsolute);
            bi.EndInit();

            Image imgIcon = new Image();
            imgIcon.Width = 18.0;
            imgIcon.Height = 18.0;
            imgIcon.Source = bi;

            // add the Image to the menuItem
            menuItemDelete.Icon = imgIcon;

            menuItemDelete.Click += this.DeletePointMarkerFileMenuItem_Clicked;

            cm.Items.Add(menuItemDelete);

            cm.IsOpen = true;
        }

        /// <summary>
        /// Stores the mode and immediately rebuilds the overlay views; turning the mode off
        /// therefore just clears them.
        /// </summary>
        public virtual void SetAnnotationViewMode(bool isEnabled)
        {
            this.IsInAnnotationViewMode = isEnabled;
            this.UpdateOnAnnotationsChanged();
        }


        /// <summary>
        /// Removes every AnnotationMinimalView from the overlay, then adds back views only for
        /// annotations whose category is visible, and only while view mode is on and the full
        /// annotation control is closed.
        /// </summary>
        public virtual void UpdateOnAnnotationsChanged()
        {
            List<AnnotationMinimalView> listToDelete = new List<AnnotationMinimalView>();
            // Matches are collected first and removed in a second loop, because removing children
            // while enumerating Children would invalidate the enumeration.
            foreach (UIElement child in this.mainCanvasOverlay.Children)
            {
                if (child is AnnotationMinimalView)
                {
                    AnnotationMinimalView child2 = (AnnotationMinimalView)child;
                    listToDelete.Add(child2);
                }
            }
            foreach (var child2 in listToDelete)
            {
                this.RemoveAnnotationMinimalView(child2);
            }

            foreach (var annotation in Annotations.Annotations)
            {
                if (Annotations.GetCategory(annotation.CategoryID).IsVisible && 
                    this.IsInAnnotationViewMode && this.IsAnnotationControlOpen == false)
                {
                    AnnotationMinimalView annotationView = this.AnnotationMinimalViews[annotation];
                    this.AddAnnotationMinimalView(annotationView);
                }
            }

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the mode of cursor in content area.
        /// </summary>
        /// <param name="cursorMode">Representation of <see cref="CursorMode"/> to switch to.</param>
        public virtual void SetCursorMode(CursorMode cursorMode)
        {
            // Stored before the switch, so an unknown value is already assigned when the exception
            // below is thrown.
            this.CursorMode = cursorMode;

            switch (cursorMode)
            {
                // Pointer is the only mode in which marker grab paths stay hit-testable; every
                // other mode turns them off so mouse input reaches the chart for selecting,
                // zooming or inserting.
                case CursorMode.Pointer:
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    foreach (var markerOffset in this.Markers)
                    {
                        // A marker with neither orientation keeps its previous cursor but still
                        // becomes hit-testable.
                        if (markerOffset.Orientation == MarkerOrientation.Horizontal)
                        {
                            markerOffset.ChartGrabPath.Cursor = System.Windows.Input.Cursors.SizeNS;
                        }
                        else if (markerOffset.Orientation == MarkerOrientation.Vertical)
                        {
                            markerOffset.ChartGrabPath.Cursor = System.Windows.Input.Cursors.SizeWE;
                        }

                        markerOffset.ChartGrabPath.IsHitTestVisible = true;
                    }
                    break;
                case CursorMode.Select:
                    this.Cursor = System.Windows.Input.Cursors.IBeam;
                    foreach (var markerOffset in this.Markers)
                    {
                        markerOffset.ChartGrabPath.Cursor = System.Windows.Input.Cursors.None;
                        markerOffset.ChartGrabPath.IsHitTestVisible = false;
                    }
                    break;
                case CursorMode.PinchZoom:
                    this.Cursor = System.Windows.Input.Cursors.SizeAll;
                    foreach (var markerOffset in this.Markers)
                    {
                        markerOffset.ChartGrabPath.Cursor = System.Windows.Input.Cursors.None;
                        markerOffset.ChartGrabPath.IsHitTestVisible = false;
                    }
                    break;
                case CursorMode.InsertAnnotation:
                    this.Cursor = System.Windows.Input.Cursors.Cross;
                    foreach (MarkerOffset markerOffset in this.Markers)
                    {
                        markerOffset.ChartGrabPath.Cursor = Cursors.None;
                        markerOffset.ChartGrabPath.IsHitTestVisible = false;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(cursorMode));
            }
            this.OnCursorModeChanged();
        }

        /// <summary>
        /// Sets the type of the x-Axis label.
        /// </summary>
        /// <remarks>
        /// If this called by some client application, upon return called chart components clients 
        /// must call <see cref="UpdateTraceDataFromDataSourceConditional"/> to reload current trace.
        /// </remarks>
        public virtual void SetXAxisLabelType(XAxisLabelType labelType)
        {
            // Double maps to "Time", DateTime to an empty title and Long to "Sample"; any other
            // value keeps the previous XAxisText.
            this.XAxisLabelType = labelType;

            if (this.XAxisLabelType == XAxisLabelType.Double)
            {
                this.XAxisText = "Time";
            }
            else if (this.XAxisLabelType == XAxisLabelType.DateTime)
            {
                this.XAxisText = "";
            }
            else if (this.XAxisLabelType == XAxisLabelType.Long)
            {
                this.XAxisText = "Sample";
            }

            // Listeners are notified before the traces are reloaded with the new label type.
            this.XGridLabelTypeChanged?.Invoke(this, EventArgs.Empty);

            // Reload traces with new time info (all the underlying data needs to be reinterpreted).
            this.UpdateTraceDataFromDataSourceConditional();

            this.UpdateAndCallback();
        }




        /// <summary>
        /// Blends each ARGB channel linearly: 0 gives color1 and 1 gives color2. Example: R from 0
        /// to 200 at 0.25 gives 0.784 × 0.25 × 255 = 50. Convert.ToByte rounds to the nearest byte
        /// and throws OverflowException outside 0..255, so a percentage outside 0..1 can throw when
        /// channels differ.
        /// </summary>
        public virtual Color InterpolateColors(Color color1, Color color2, float percentage)
        {
            double a1;  // alpha
            double r1;  // red
            double g1;  // green
            double b1;  // blue
            double a2;
            double r2;
            double g2;
            double b2;

            a1 = (color1.A / 255.0);
            r1 = (color1.R / 255.0);
            g1 = (color1.G / 255.0);
            b1 = (color1.B / 255.0);
            a2 = (color2.A / 255.0);
            r2 = (color2.R / 255.0);
            g2 = (color2.G / 255.0);
            b2 = (color2.B / 255.0);

            byte a3 = Convert.ToByte(((a1 + ((a2 - a1) * percentage))) * 255);
            byte r3 = Convert.ToByte(((r1 + ((r2 - r1) * percentage))) * 255);
            byte g3 = Convert.ToByte(((g1 + ((g2 - g1) * percentage))) * 255);
            byte b3 = Convert.ToByte(((b1 + ((b2 - b1) * percentage))) * 255);

            return Color.FromArgb(a3, r3, g3, b3);
        }

        /// <summary>
        /// Same per-channel blend as InterpolateColors, applied to the brushes' colours and
        /// returned as a new SolidColorBrush.
        /// </summary>
        public virtual Brush InterpolateBrushes(SolidColorBrush color1, SolidColorBrush color2, float percentage)
        {
            double a1;  // alpha
            double r1;  // red
            double g1;  // green
            double b1;  // blue
            double a2;
            double r2;
            double g2;
            double b2;

            a1 = (color1.Color.A / 255.0);
            r1 = (color1.Color.R / 255.0);
            g1 = (color1.Color.G / 255.0);
            b1 = (color1.Color.B / 255.0);
            a2 = (color2.Color.A / 255.0);
            r2 = (color2.Color.R / 255.0);
            g2 = (color2.Color.G / 255.0);
            b2 = (color2.Color.B / 255.0);

            byte a3 = Convert.ToByte(((a1 + ((a2 - a1) * percentage))) * 255);
            byte r3 = Convert.ToByte(((r1 + ((r2 - r1) * percentage))) * 255);
            byte g3 = Convert.ToByte(((g1 + ((g2 - g1) * percentage))) * 255);
            byte b3 = Convert.ToByte(((b1 + ((b2 - b1) * percentage))) * 255);

            return new SolidColorBrush { Color = Color.FromArgb(a3, r3, g3, b3) };
        }

        // http://social.msdn.microsoft.com/Forums/en/wpf/thread/3c08d229-0a89-442c-a07b-c27b19b9181d
        protected virtual uint ColorToUInt(Color color)
        {
            // Packs ARGB into one 32-bit value with alpha in the top byte; opaque red (255, 255,
            // 0, 0) becomes 0xFFFF0000.
            return (uint)(color.A << 24) | (uint)(color.R << 16) | (uint)(color.G << 8) | (uint)(color.B << 0);
        }

        protected virtual bool IsPointWithinControl(Point pt, FrameworkElement control)
        {
            // Half-open bounds: X must lie in 0 up to but excluding ActualWidth, and likewise Y
            // for height. pt must already be in the control's own coordinates.
            return pt.X >= 0 && pt.X < control.ActualWidth && pt.Y >= 0 && pt.Y < control.ActualHeight;
        }

        /// <summary>
        /// Applies the same half-open test as IsPointWithinControl.
        /// </summary>
        protected bool IsPointWithinUIControlBounds(Point pt, FrameworkElement element)
        {
            bool ok = false;
            if (pt.X >= 0 && pt.X < element.ActualWidth && pt.Y >= 0 && pt.Y < element.ActualHeight)
            {
                ok = true;
            }

            return ok;
        }


        public virtual bool IsRealNumber(double value)
        {
            // False for NaN and for both infinities; every other double counts as real.
            return !(double.IsNaN(value) || double.IsInfinity(value));
        }

        /// <summary>
        /// Uses MeasurementSpecialValues when set, otherwise DefaultMeasurementSpecialValues, and
        /// rejects the value if any of their conditions matches.
        /// </summary>
        public virtual bool IsValidMeasurement(double value)
        {
            List<MeasurmentSpecialValueDouble> measurementSpecialVals;
            if (this.MeasurementSpecialValues != null)
            {
                measurementSpecialVals = this.MeasurementSpecialValues;
            }
            else
            {
                measurementSpecialVals = this.DefaultMeasurementSpecialValues;
            }

            foreach (MeasurmentSpecialValueDouble specialVal in measurementSpecialVals)
            {
                if (specialVal.EvaluateCondition(value))
                {
                    return false;
                }
            }

            // Also rejects four fixed magnitudes by exact equality, so a value differing from one
            // of them only in a low digit still passes.
            return !(value == 9.2233720368547e+13 || value == -9.2233720368547e+13 || value == 9.9e+37 || value == -9.9e+37);
        }

        protected virtual bool AboutEqual(double v1, double v2, double epsilon)
        {
            // Inclusive test: values exactly epsilon apart count as equal.
            return Math.Abs(v1 - v2) <= epsilon;
        }

        /// <summary>
        /// Maps the fixed canvas point (290, 189) from canvas to grid to data and back through the
        /// matching inverse matrices. It then maps the same point directly from canvas to data and
        /// back, using true for the first argument and 1 for the numeric parameters. Results stay
        /// in locals, and the method returns nothing.
        /// </summary>
        public virtual void RunTest()
        {
            Point pt1 = new Point(290, 189);
            Matrix matrix;
            matrix = this.Canvas2GridTransformation(true);

            Point pt1b = new Point(0, 0);
            matrix.Transform(pt1b);

            Point pt2 = matrix.Transform(pt1);

            matrix = this.Grid2DataTransformation(1d, 1d, null, null);
            Point pt3 = matrix.Transform(pt2);

            matrix = this.Data2GridTransformation(1d, 1d, null, null);
            Point pt4 = matrix.Transform(pt3);

            matrix = this.Grid2CanvasTransformation(true);
            matrix.Transform(pt4);



            matrix = this.Canvas2DataTransformation(true, 1d, 1d, null, null);
            Point pt6 = matrix.Transform(pt1);

            matrix = this.Data2CanvasTransformation(true, 1d, 1d, null, null);
             matrix.Transform(pt6);
            Point pt1c = new Point(0, 0);

            matrix = this.Data2GridTransformation(1d, 1d, null, null);
            matrix = this.Data2CanvasTransformation(true, 1d, 1d, null, null);
        }

        #endregion Public Methods
    }
}
