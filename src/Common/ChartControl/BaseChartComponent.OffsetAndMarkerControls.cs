/*
 * Captures a screen region to an image file, handles the export and pinch-zoom menu items, and
 * builds and wires the draggable controls around the chart. These controls are the per-trace
 * vertical offsets on the left canvas, the trigger and horizontal-reference time offsets on the
 * bottom canvas, the vertical, horizontal and limit markers, and the time-selection overlay. The
 * drag handlers take the pixel distance moved since mouse down, map it back into data units
 * through the chart's data/canvas transforms, store the new offset and then call Update to redraw.
 * Markers are filed both in the flat Markers list and in a per-kind dictionary keyed by Key. Their
 * line and grab paths live in mainCanvasOverlay, so changes to their order in the overlay are made
 * through Canvas ZIndex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Drawing.Imaging;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Convert.ToInt32 rounds each value to the nearest integer, with ties going to the even
        /// number (10.5 becomes 10 and 11.5 becomes 12), before the values are used as screen pixel
        /// coordinates and bitmap size. The region is copied into a 32-bit ARGB bitmap. The user is
        /// then asked for a file name, and nothing is written if the dialog is cancelled.
        /// </summary>
        public virtual void CaptureScreen(double x, double y, double width, double height)
        {
            int xScreen = Convert.ToInt32(x);
            int yScreen = Convert.ToInt32(y);
            int ixWidth = Convert.ToInt32(width);
            int iyHeight = Convert.ToInt32(height);
            try
            {
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ixWidth, iyHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                System.Drawing.Graphics gfxScreen = System.Drawing.Graphics.FromImage(bmp);
                gfxScreen.CopyFromScreen(xScreen, yScreen, xScreen, yScreen, new System.Drawing.Size(ixWidth, iyHeight), System.Drawing.CopyPixelOperation.SourceCopy);
                SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.DefaultExt = "png";
                sfd.Filter = "PNG Files|*.png|BMP Files|*.bmp|JPG Files|*.jpg";
                // ShowDialog returns a nullable bool, so only an explicit OK counts. A file name
                // made only of whitespace is also rejected.
                if (sfd.ShowDialog() == true && sfd.FileName.Trim() != String.Empty)
                {
                    bmp.Save(sfd.FileName,System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The region arguments are built by PrepareDataRegionEventArgs even when nobody listens.
        /// ExportRequest is raised only when it has at least one subscriber.
        /// </summary>
        protected virtual void ExportMenuItem_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            ChartDataExportEventArgs args = PrepareDataRegionEventArgs();
            if (this.ExportRequest != null)
            {
                ExportRequest(this, args);
            }
        }

        /// <summary>
        /// Switches the shared cursor mode, so any other cursor mode set earlier is replaced.
        /// </summary>
        protected virtual void PinchZoomMenuItem_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            SetCursorMode(CursorMode.PinchZoom);
        }

        /// <summary>
        /// Reuses the chart object's existing VerticalControl if it has one, so the same instance
        /// survives a RemoveVerticalOffset and a later re-add. The control must not already sit in
        /// a panel, because a WPF element can be the child of only one panel and adding it again
        /// throws. Tag and RelatedChartObject both point to the chart object: the drag handler
        /// reads Tag, and the z-order handlers read RelatedChartObject.
        /// </summary>
        protected virtual void AddVerticalOffset(ChartObject chartObject)
        {
            if (chartObject.VerticalControl == null)
            {
                chartObject.VerticalControl = new ChartControl.VerticalOffset();
            }

            VerticalOffset verticalControl = chartObject.VerticalControl;

            verticalControl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            verticalControl.LabelText = chartObject.Label;
            verticalControl.Label2Text = chartObject.Description;
            verticalControl.Foreground = chartObject.Brush;
            // The control starts collapsed. It only appears once other code makes it visible.
            verticalControl.Visibility = System.Windows.Visibility.Collapsed;
            verticalControl.Tag = chartObject;
            verticalControl.RelatedChartObject = chartObject;
            verticalControl.Width = 35;
            // The ground indicator is shown only for analog traces. Every other ChartObjectType
            // hides it.
            verticalControl.GroundVisibility = chartObject.Type == ChartObjectType.Analog ? Visibility.Visible : Visibility.Collapsed;

            leftCanvas.Children.Add(verticalControl);
            verticalControl.ValueChangeStarted += verticalControl_ValueChangeStarted;
            verticalControl.ValueChanged += new EventHandler<ChartControl.VerticalOffsetChangedCanvasOffsetEventArgs>(VerticalOffset_ValueChanged);
            verticalControl.ValueChangeCompleted += verticalControl_ValueChangeCompleted;
            verticalControl.MoveVisualToBottom += VerticalOffset_MoveVisualToBottom;
            verticalControl.MoveVisualToTop += VerticalControl_MoveVisualToTop;
            verticalControl.CustomLabelTextChanged += VerticalControl_CustomLabelTextChanged;

            // The label width depends on the label texts just copied in, so it is recomputed after
            // each add. It is also recomputed whenever a custom label changes.
            SetTraceLabelWidth();
        }

        private void VerticalControl_CustomLabelTextChanged(object sender, VerticalOffsetChangedEventArgs e)
        {
            SetTraceLabelWidth();
        }

        /// <summary>
        /// Moves the offset control to the last child of its canvas, which WPF draws above its
        /// siblings when they have equal ZIndex. The related chart object then gets a ZIndex one
        /// higher than the highest among all chart objects. For example, ZIndexes 0, 3 and 5 give
        /// 6. The object's own ZIndex is part of the scan, so calling this again on the top object
        /// still bumps it, for example from 6 to 7.
        /// </summary>
        protected virtual void VerticalControl_MoveVisualToTop(object sender, EventArgs e)
        {
            VerticalOffset offset = (VerticalOffset)sender;
            Canvas canvas = (Canvas)offset.Parent;
            // Skips the remove-and-add when the control is already last, which avoids needless
            // layout churn.
            if (canvas.Children.IndexOf(offset) != canvas.Children.Count - 1)
            {
                canvas.Children.Remove(offset);
                canvas.Children.Add(offset);
            }

            ChartObject chartObject = offset.RelatedChartObject;
            int maxZIndex = Int32.MinValue;
            foreach (ChartObject eachChartObject in this.chartObjects)
            {
                if (eachChartObject.ZIndex > maxZIndex)
                {
                    maxZIndex = eachChartObject.ZIndex;
                }
            }
            chartObject.ZIndex = maxZIndex + 1;
        }

        /// <summary>
        /// Mirror of the move-to-top handler. The control becomes the first child and the chart
        /// object gets one less than the lowest ZIndex, so ZIndexes 0, 3 and 5 give -1.
        /// </summary>
        protected virtual void VerticalOffset_MoveVisualToBottom(object sender, EventArgs e)
        {
            VerticalOffset offset = (VerticalOffset)sender;
            Canvas canvas = (Canvas)offset.Parent;
            if (canvas.Children.IndexOf(offset) != 0)
            {
                canvas.Children.Remove(offset);
                canvas.Children.Insert(0, offset);
            }

            ChartObject chartObject = offset.RelatedChartObject;
            int minZIndex = Int32.MaxValue;
            foreach (ChartObject eachChartObject in this.chartObjects)
            {
                if (eachChartObject.ZIndex < minZIndex)
                {
                    minZIndex = eachChartObject.ZIndex;
                }
            }
            chartObject.ZIndex = minZIndex - 1;
        }

        /// <summary>
        /// Unsubscribing with a freshly created delegate still works, because delegates compare
        /// equal by target and method. chartObject.VerticalControl is left set, which lets
        /// AddVerticalOffset reuse this instance.
        /// </summary>
        protected virtual void RemoveVerticalOffset(ChartControl.VerticalOffset verticalControl)
        {
            verticalControl.ValueChangeStarted -= verticalControl_ValueChangeStarted;
            verticalControl.ValueChanged -= new EventHandler<ChartControl.VerticalOffsetChangedCanvasOffsetEventArgs>(VerticalOffset_ValueChanged);
            verticalControl.ValueChangeCompleted -= verticalControl_ValueChangeCompleted;
            verticalControl.MoveVisualToBottom -= VerticalOffset_MoveVisualToBottom;
            verticalControl.MoveVisualToTop -= VerticalControl_MoveVisualToTop;
            leftCanvas.Children.Remove(verticalControl);
        }

        private void verticalControl_ValueChangeStarted(object sender, ChartControl.VerticalOffsetChangedEventArgs e)
        {
            OnVerticalOffsetChangeStarted(e);
        }

        /// <summary>
        /// A manual drag switches the Y auto scroll/auto scale mode off first, so that mode does
        /// not rescale the trace while the user positions it.
        /// </summary>
        protected virtual void VerticalOffset_ValueChanged(object sender, ChartControl.VerticalOffsetChangedCanvasOffsetEventArgs e)
        {
            this.SetIsAutoScrollAutoScaleYOnAndRaise(false);

            // The sender must be a VerticalOffset whose Tag holds a ChartObject. Otherwise the
            // casts throw InvalidCastException.
            VerticalOffset offset = (ChartControl.VerticalOffset)sender;
            ChartObject chartObject = (ChartObject)offset.Tag;

            double canvasOffset = e.CanvasOffset;
            // The base is the value at mouse down, not the current value, so CanvasOffset is
            // treated as the total drag distance since the press. The data value is mapped to
            // canvas Y with this trace's vertical scale, the pixel distance is subtracted, and the
            // result is mapped back. As an example, take a transform of 10 px per unit where
            // canvas Y shrinks as data Y grows, a start value of 2 and a CanvasOffset of 30.
            // Canvas Y drops by 30 px, which is 3 units, so the new offset is 5.
            Matrix dataTransformation = Data2CanvasTransformation(false, 0, chartObject.VerticalScale, null,null);
            Point startPoint = dataTransformation.Transform(new Point(0, offset.ValueAtMouseDown));
            Point newPoint = Canvas2DataTransformation(false, 0, chartObject.VerticalScale, null, null).Transform(new Point(0, startPoint.Y - canvasOffset));
            double newOffset = newPoint.Y;

            SetVerticalOffset(chartObject, newOffset);

            // Redraws with the new offset. Each ValueChanged event therefore triggers a full
            // Update.
            this.Update();
        }

        private void verticalControl_ValueChangeCompleted(object sender, ChartControl.VerticalOffsetChangedEventArgs e)
        {
            OnVerticalOffsetChangeCompleted(e);
        }

        /// <summary>
        /// Creates a new TimeOffset on every call and replaces the TriggerTimeOffset property. The
        /// previous instance and its handlers are not detached here. Foreground and background are
        /// parsed from the same hex colour string, and the control uses bottomCanvas as its
        /// MainCanvas.
        /// </summary>
        protected virtual void AddTriggerTimeOffset()
        {
            TriggerTimeOffset = new TimeOffset();
            TriggerTimeOffset.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            TriggerTimeOffset.MainCanvas = bottomCanvas;
            TriggerTimeOffset.Foreground = (Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString("#C4760F");
            TriggerTimeOffset.Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString("#C4760F");
            bottomCanvas.Children.Add(TriggerTimeOffset);
            TriggerTimeOffset.ValueChangeStarted += TriggerTimeOffset_ValueChangeStarted;
            TriggerTimeOffset.ValueChanged += TriggerTimeOffset_ValueChanged;
            TriggerTimeOffset.ValueChangeCompleted += TriggerTimeOffset_ValueChangeComplete;
        }

        /// <summary>
        /// Repackages the control's own event arguments into the chart-level type, carrying both
        /// the double and the long form of the offset.
        /// </summary>
        private void TriggerTimeOffset_ValueChangeStarted(object sender, TimeOffsetChangedEventArgs e)
        {
            TriggerTimeOffsetChangedEventArgs args = new TriggerTimeOffsetChangedEventArgs();
            args.Offset = e.Offset;
            args.OffsetLong = e.OffsetLong;
            OnTriggerTimeOffsetChangeStarted(args);
        }

        /// <summary>
        /// The routed event arguments must actually be TimeOffsetRoutedEventArgs, or the cast
        /// throws. Their Offset is the pixel distance dragged since mouse down. Both branches use
        /// the transforms that leave out the trigger time offset, so the offset being dragged does
        /// not feed back into its own conversion.
        /// </summary>
        protected virtual void TriggerTimeOffset_ValueChanged(object sender, RoutedEventArgs e)
        {
            TimeOffsetRoutedEventArgs args = (TimeOffsetRoutedEventArgs)e;


            TimeOffset triggerTimeOffset = (TimeOffset)sender;
            double offset = args.Offset;

            // On a double X axis the trigger value is negated on the way into canvas space and
            // negated again on the way out. In data space the trigger therefore sits at the
            // negative of its stored value.
            if (this.XAxisDataType == XAxisDataType.Double)
            {
                Matrix data2CanvasTransformation = DataWithoutTriggerTimeOffset2CanvasTransformation(false, 0, 1, null,null);

                Point startPoint = data2CanvasTransformation.Transform(new Point(-triggerTimeOffset.ValueAtMouseDown, 0));
                Matrix canvas2DataTransformation = Canvas2DataWithoutTriggerTimeOffsetTransformation(false, 0, 1, null, null);
                Point newPoint = canvas2DataTransformation.Transform(new Point(startPoint.X + offset, 0));
                newPoint = new Point(-newPoint.X, 0);

                //keep it in line with starting point increment for now.
                double increment = this.HorizontalScale / 20;
                // The cast to int truncates toward zero. With HorizontalScale 1 the increment is
                // 0.05, so 0.123 becomes 2.46, then 2, then 0.1, and -0.123 becomes -0.1.
                newPoint.X = (int)(newPoint.X / increment) * increment;

                // The inner expression reduces to StartX + (new - old). The visible window shifts
                // by exactly the change in the trigger offset. For example, StartX -0.5, an old
                // value of 0.1 and a new value of 0.3 give -0.3 before coercion. This line must
                // run before Value is overwritten on the next lines, because it reads the old
                // Value.
                this.StartX = BoundCoerceStartX((this.StartX + (-(-newPoint.X + triggerTimeOffset.Value))));
               
                // A second clamp runs on StartX, based on the EndX minimum and maximum, after the
                // plain StartX bound has been applied.
                BoundCoerceStartXBasedOnEndXMinMax();                

                triggerTimeOffset.Value = newPoint.X;
                OnTriggerTimeOffsetChanged(new TriggerTimeOffsetChangedEventArgs(triggerTimeOffset.Value));
            }
            else if (this.XAxisDataType == XAxisDataType.Long)
            {
                Matrix dataTransformation = DataWithoutTriggerTimeOffset2CanvasTransformation(false, 0, 1, null,null);

                Point startPoint = dataTransformation.Transform(new Point(triggerTimeOffset.ValueLongAtMouseDown, 0));
                Matrix canvasTransformation = Canvas2DataWithoutTriggerTimeOffsetTransformation(false, 0, 1, null,null);
                Point newPoint = canvasTransformation.Transform(new Point(startPoint.X+ offset, 0));
                newPoint = new Point(+newPoint.X, 0);

                this.StartXLong = BoundCoerceStartXLong((long)(this.StartXLong + (newPoint.X -  triggerTimeOffset.ValueLong)));

                triggerTimeOffset.ValueLong = newPoint.X;
                OnTriggerTimeOffsetChanged(new TriggerTimeOffsetChangedEventArgs(triggerTimeOffset.ValueLong));
            }
            else
            {
                // Any X axis data type other than Double or Long throws during a drag.
                throw new NotImplementedException();
            }

            this.Update();
        }

        /// <summary>
        /// Reports the control's double Value, whichever X axis data type is in use.
        /// </summary>
        protected virtual void TriggerTimeOffset_ValueChangeComplete(object sender, RoutedEventArgs e)
        {
            TimeOffset triggerTimeOffset = (TimeOffset)sender;
            OnTriggerTimeOffsetChangeCompleted(new TriggerTimeOffsetChangedEventArgs(triggerTimeOffset.Value));
        }

        /// <summary>
        /// When changeStartX is set, StartX is chosen so that the trigger offset lands at the
        /// selected reference position. For Center, SpanX 10 and offset 2, StartX becomes -3, so
        /// the window is -3 to 7 with 2 in the middle. Left uses offset + SpanX *
        /// LeftHorizontalReferenceOffset, and Right uses offset - SpanX + SpanX *
        /// RightHorizontalReferenceOffset. The EndX-based clamp runs even when changeStartX is
        /// false.
        /// </summary>
        public virtual void SetTriggerTimeOffsetValue(double offset, bool changeStartX)
        {
            double triggerTimeOffsetOffset = offset;
            if (changeStartX)
            {
                switch (this.HorizontalReferencePosition)
                {
                    case HorizontalReferencePositionEnum.Left:
                        this.StartX = BoundCoerceStartX(triggerTimeOffsetOffset + (this.SpanX * LeftHorizontalReferenceOffset));
                        break;
                    case HorizontalReferencePositionEnum.Center:
                        this.StartX = BoundCoerceStartX((-this.SpanX) / 2 + triggerTimeOffsetOffset);
                        break;
                    case HorizontalReferencePositionEnum.Right:
                        this.StartX = BoundCoerceStartX((-this.SpanX)  + triggerTimeOffsetOffset + (this.SpanX * RightHorizontalReferenceOffset));
                        break;
                    default:
                        // A reference position outside Left, Center and Right throws here, but
                        // only when changeStartX is true.
                        throw new Exception("Case unsupported.");

                }

            }

            BoundCoerceStartXBasedOnEndXMinMax();

            // Value is assigned last, and unlike the drag handler this method raises no
            // TriggerTimeOffsetChanged notification.
            TriggerTimeOffset.Value = offset;
        }

        protected virtual void HorizontalRefeferenceSelectionButton_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            // The 'as' cast yields null for a sender of another type. Null, or any button other
            // than the three reference buttons, falls through to the Center default.
            HorizontalReferenceButton senderButton = sender as HorizontalReferenceButton;

            HorizontalReferencePositionEnum selectedHorizontalReferencePosition = HorizontalReferencePositionEnum.Center;
            if (senderButton == LeftHorRefButton)
            {
                selectedHorizontalReferencePosition = HorizontalReferencePositionEnum.Left;
            }
            else if (senderButton == CenterHorRefButton)
            {
                selectedHorizontalReferencePosition = HorizontalReferencePositionEnum.Center;
            }
            else if (senderButton == RightHorRefButton)
            {
                selectedHorizontalReferencePosition = HorizontalReferencePositionEnum.Right;
            }
            ChangeHorizontalReference(selectedHorizontalReferencePosition);
        }

        /// <summary>
        /// Checks exactly one of the three buttons and stores the position. A value outside the
        /// three leaves both the buttons and the property unchanged. The view reset, the
        /// HorizontalReferencePositionChanged event and the data refresh still run in that order on
        /// every call, even when the position is unchanged.
        /// </summary>
        public virtual void ChangeHorizontalReference(HorizontalReferencePositionEnum horizontalReferencePosition)
        {
            if (horizontalReferencePosition == HorizontalReferencePositionEnum.Left)
            {
                LeftHorRefButton.IsChecked = true;
                CenterHorRefButton.IsChecked = false;
                RightHorRefButton.IsChecked = false;
                this.HorizontalReferencePosition = HorizontalReferencePositionEnum.Left;
            }
            else if (horizontalReferencePosition == HorizontalReferencePositionEnum.Center)
            {
                LeftHorRefButton.IsChecked = false;
                CenterHorRefButton.IsChecked = true;
                RightHorRefButton.IsChecked = false;
                this.HorizontalReferencePosition = HorizontalReferencePositionEnum.Center;
            }
            else if (horizontalReferencePosition == HorizontalReferencePositionEnum.Right)
            {
                LeftHorRefButton.IsChecked = false;
                CenterHorRefButton.IsChecked = false;
                RightHorRefButton.IsChecked = true;
                this.HorizontalReferencePosition = HorizontalReferencePositionEnum.Right;
            }

            ResetViewBasedOnHorizontalReference();
            if (this.HorizontalReferencePositionChanged != null)
            {
                this.HorizontalReferencePositionChanged(this, new EventArgs());
            }
            UpdateTraceDataFromDataSourceConditionalAndUpdate();
        }

        /// <summary>
        /// This TimeOffset is only a display. IsHitTestVisible is off and no handlers are attached,
        /// so the user cannot drag it. It is given no background, unlike the trigger offset.
        /// </summary>
        protected virtual void AddHorizontalReferenceOffset()
        {
            HorizontalReferenceOffset = new TimeOffset();
            HorizontalReferenceOffset.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            HorizontalReferenceOffset.MainCanvas = bottomCanvas;
            HorizontalReferenceOffset.Foreground = (Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString("#C4760F");
            HorizontalReferenceOffset.IsHitTestVisible = false;
            bottomCanvas.Children.Add(HorizontalReferenceOffset);
        }

        /// <summary>
        /// The edge canvas is chosen by ControlPosition, and any other position leaves the control
        /// out of every canvas. Vertical markers, non-limit horizontal markers and limit horizontal
        /// markers go into separate dictionaries. A Key therefore only has to be unique within its
        /// own dictionary, and a duplicate there makes Dictionary.Add throw ArgumentException.
        /// Every marker is also appended to Markers.
        /// </summary>
        public virtual void AddMarker(MarkerOffset markerOffset)
        {
            markerOffset.MainCanvas = mainCanvas;
            markerOffset.OffsetChanged += new EventHandler<MarkerOffsetChangedEventArgs>(MarkerOffset_ValueChanged);
            markerOffset.UpdateGridValueRequest += MarkerOffset_UpdateGridValueRequest;
            markerOffset.ChartGrabPath.MouseLeftButtonDown += MarkerLinePath_MouseLeftButtonDown;
            markerOffset.MoveVisualToBottom += markerOffset_MoveVisualToBottom;
            markerOffset.MoveVisualToTop += markerOffset_MoveVisualToTop;

            if (markerOffset.ControlPosition == MarkerControlPosition.Top)
            {
                topCanvas2.Children.Add(markerOffset);
            }
            else if (markerOffset.ControlPosition == MarkerControlPosition.Right)
            {
                rightCanvas.Children.Add(markerOffset);
            }
            else if (markerOffset.ControlPosition == MarkerControlPosition.Left)
            {
                leftCanvas.Children.Add(markerOffset);
            }
            else if (markerOffset.ControlPosition == MarkerControlPosition.Bottom)
            {
                bottomCanvas2.Children.Add(markerOffset);
            }

            if (markerOffset.Orientation == MarkerOrientation.Vertical)
            {
                VerticalMarkers.Add(markerOffset.Key, markerOffset);
            }
            else if (markerOffset.Orientation == MarkerOrientation.Horizontal 
                && markerOffset.IsThisLimitMarker == false)
            {
                HorizontalMarkers.Add(markerOffset.Key, markerOffset);
            }
            if (markerOffset.Orientation == MarkerOrientation.Horizontal && markerOffset.IsThisLimitMarker)
            {
                LimitMarkers.Add(markerOffset.Key, markerOffset);
            }
            Markers.Add(markerOffset);


            // The grab path is added after the line path, so at equal ZIndex it is drawn above the
            // line and receives the clicks.
            mainCanvasOverlay.Children.Add(markerOffset.ChartLinePath);
            mainCanvasOverlay.Children.Add(markerOffset.ChartGrabPath);
        }

        /// <summary>
        /// The control is raised within its own edge canvas, and its two overlay paths are raised
        /// above every element in mainCanvasOverlay. With a highest ZIndex of 4, the line gets 5
        /// and the grab path gets 6, which keeps the grab path above its own line. Elements with no
        /// ZIndex set count as 0. The scan includes this marker's own paths, so each repeat raises
        /// them further.
        /// </summary>
        private void markerOffset_MoveVisualToTop(object sender, EventArgs e)
        {
            MarkerOffset offset = (MarkerOffset)sender;
            Canvas canvas = (Canvas)offset.Parent;
            if (canvas.Children.IndexOf(offset) != canvas.Children.Count - 1)
            {
                canvas.Children.Remove(offset);
                canvas.Children.Add(offset);
            }

            //get largest zindex in canvas
            int maxZIndex = Int32.MinValue;
            foreach (Object o in mainCanvasOverlay.Children)
            {
                if (Canvas.GetZIndex((UIElement)o) > maxZIndex)
                {
                    maxZIndex = Canvas.GetZIndex((UIElement)o);
                }
            }
            maxZIndex++;
            Canvas.SetZIndex(offset.ChartLinePath, maxZIndex );
            Canvas.SetZIndex(offset.ChartGrabPath, maxZIndex+1);
        }

        /// <summary>
        /// Lowers both paths below everything in the overlay while keeping the grab path above its
        /// line. A lowest ZIndex of 0 gives the line -2 and the grab path -1.
        /// </summary>
        private void markerOffset_MoveVisualToBottom(object sender, EventArgs e)
        {
            MarkerOffset offset = (MarkerOffset)sender;
            Canvas canvas = (Canvas)offset.Parent;
            if (canvas.Children.IndexOf(offset) != 0)
            {
                canvas.Children.Remove(offset);
                canvas.Children.Insert(0, offset);
            }

            int minZIndex = Int32.MaxValue;
            foreach (Object o in mainCanvasOverlay.Children)
            {
                if (Canvas.GetZIndex((UIElement)o) < minZIndex)
                {
                    minZIndex = Canvas.GetZIndex((UIElement)o);
                }
            }
            minZIndex=minZIndex-2;
            Canvas.SetZIndex(offset.ChartLinePath, minZIndex);
            Canvas.SetZIndex(offset.ChartGrabPath, minZIndex + 1);
        }

        /// <summary>
        /// Removal looks up the canvas and dictionary from ControlPosition, Orientation and
        /// IsThisLimitMarker. If these change between AddMarker and RemoveMarker, the marker is
        /// left in its old canvas or dictionary. Dictionary.Remove with a missing key simply
        /// returns false, and List.Remove drops only the first matching entry.
        /// </summary>
        public virtual void RemoveMarker(MarkerOffset markerOffset)
        {
            markerOffset.OffsetChanged -= MarkerOffset_ValueChanged;
            markerOffset.UpdateGridValueRequest -= MarkerOffset_UpdateGridValueRequest;
            markerOffset.ChartGrabPath.MouseLeftButtonDown -= MarkerLinePath_MouseLeftButtonDown;
            markerOffset.MoveVisualToBottom -= markerOffset_MoveVisualToBottom;
            markerOffset.MoveVisualToTop -= markerOffset_MoveVisualToTop;

            if (markerOffset.ControlPosition == MarkerControlPosition.Top)
            {
                topCanvas2.Children.Remove(markerOffset);
            }
            else if (markerOffset.ControlPosition == MarkerControlPosition.Right)
            {
                rightCanvas.Children.Remove(markerOffset);
            }
            else if (markerOffset.ControlPosition == MarkerControlPosition.Left)
            {
                leftCanvas.Children.Remove(markerOffset);
            }
            else if (markerOffset.ControlPosition == MarkerControlPosition.Bottom)
            {
                bottomCanvas2.Children.Remove(markerOffset);
            }

            if (markerOffset.Orientation == MarkerOrientation.Vertical)
            {
                VerticalMarkers.Remove(markerOffset.Key);
            }
            else if (markerOffset.Orientation == MarkerOrientation.Horizontal 
                && markerOffset.IsThisLimitMarker == false)
            {
                HorizontalMarkers.Remove(markerOffset.Key);
            }
            if (markerOffset.Orientation == MarkerOrientation.Horizontal && markerOffset.IsThisLimitMarker)
            {
                LimitMarkers.Remove(markerOffset.Key);
            }
            Markers.Remove(markerOffset);

            mainCanvasOverlay.Children.Remove(markerOffset.ChartLinePath);
            mainCanvasOverlay.Children.Remove(markerOffset.ChartGrabPath);
        }

        /// <summary>
        /// Returns false at once when neither the group flag nor either per-marker flag is on.
        /// Otherwise it returns true only if some vertical marker is Visible. Hidden and Collapsed
        /// markers do not count, and an empty dictionary gives false.
        /// </summary>
        protected bool AreAnyVerticalMarkersVisible()
        {
            bool areAnyVerticalMarkersVisible = false;

            if (AreVerticalMarkersEnabled == false && IsVerticalMarker1Enabled == false && IsVerticalMarker2Enabled == false)
            {
                return false;
            }

            foreach (MarkerOffset markerOffset in this.VerticalMarkers.Values)
             {
                 if (markerOffset.Visibility == Visibility.Visible)
                 {
                     areAnyVerticalMarkersVisible = true;
                     break;
                 }
             }

             return areAnyVerticalMarkersVisible;

        }

        /// <summary>
        /// Same rule as for vertical markers. Only HorizontalMarkers is scanned, so limit markers
        /// never make this true.
        /// </summary>
        protected bool AreAnyHorizontalMarkersVisible()
        {
            bool areAnyHorizontalMarkersVisible = false;

            if (AreHorizontalMarkersEnabled == false && IsHorizontalMarker1Enabled == false && IsHorizontalMarker2Enabled == false)
            {
                return false;
            }

            foreach (MarkerOffset markerOffset in this.HorizontalMarkers.Values)
             {
                 if (markerOffset.Visibility == Visibility.Visible)
                 {
                     areAnyHorizontalMarkersVisible = true;
                     break;
                 }
             }

             return areAnyHorizontalMarkersVisible;

        }



        /// <summary>
        /// Replaces all four marker collections with new empty ones, then builds two markers of
        /// each kind. Vertical markers sit on the top canvas. Horizontal and limit markers sit on
        /// the right canvas. All start at value 0 and collapsed. Keys restart at "1" in each group,
        /// which is allowed because each group has its own dictionary. Markers must exist before
        /// any of the visibility checks above are called, or those checks meet null collections.
        /// </summary>
        protected virtual void AddMarkers()
        {
            

            Markers = new List<MarkerOffset>();
            VerticalMarkers = new Dictionary<string, MarkerOffset>();
            HorizontalMarkers = new Dictionary<string, MarkerOffset>();
            LimitMarkers = new Dictionary<string, MarkerOffset>();

            VerticalMarkerCount = 2;
            HorizontalMarkerCount = 2;
            LimitMarkerCount = 2;

            BrushConverter bc = new System.Windows.Media.BrushConverter();
            MarkerOffset previousMarkerOffset=null;
            for (int i = 0; i < VerticalMarkerCount; i++)
            {
                int index = i + 1;
                MarkerOffset markerOffset = new MarkerOffset();
                markerOffset.Key = (index).ToString();
                markerOffset.Shape = MarkerShape.Arrow;
                markerOffset.Orientation = MarkerOrientation.Vertical;
                markerOffset.ControlPosition = MarkerControlPosition.Top;
                markerOffset.Text = (index).ToString(CultureInfo.InvariantCulture);
                markerOffset.Foreground = Brushes.Black;
                markerOffset.Fill = (Brush)bc.ConvertFromInvariantString("#FFDC9A20");
                markerOffset.BorderBrush = (Brush)bc.ConvertFromInvariantString("Orange");
                markerOffset.ChartLineBrush = System.Windows.Media.Brushes.Orange;

                markerOffset.Value = 0;
                markerOffset.GridValue = 0;
                markerOffset.Visibility = Visibility.Collapsed;
                // Links each marker to the one created just before it, in both directions. With a
                // count of 2, markers 1 and 2 of a group list each other.
                if (previousMarkerOffset != null)
                {
                    markerOffset.AssociatedMarkers.Add(previousMarkerOffset);
                    previousMarkerOffset.AssociatedMarkers.Add(markerOffset);
                }
                previousMarkerOffset = markerOffset;
                AddMarker(markerOffset);
            }

            // Resetting the previous marker keeps the links inside one group. A horizontal marker
            // is never linked to a vertical or a limit marker.
            previousMarkerOffset = null;
            for (int i = 0; i < HorizontalMarkerCount; i++)
            {
                int index = i + 1;
                MarkerOffset markerOffset = new MarkerOffset();
                markerOffset.Key = (index).ToString();
                markerOffset.Shape = MarkerShape.Arrow;
                markerOffset.Orientation = MarkerOrientation.Horizontal;
                markerOffset.ControlPosition = MarkerControlPosition.Right;

                markerOffset.Text = (index).ToString(CultureInfo.InvariantCulture);
                markerOffset.Foreground = Brushes.Black;
                markerOffset.Fill = (Brush)bc.ConvertFromInvariantString("#FFDC9A20");
                markerOffset.BorderBrush = (Brush)bc.ConvertFromInvariantString("Orange");
                markerOffset.ChartLineBrush = System.Windows.Media.Brushes.Orange;
                markerOffset.Value = 0;
                markerOffset.GridValue = 0;
                markerOffset.Visibility = Visibility.Collapsed;
                if (previousMarkerOffset != null)
                {
                    markerOffset.AssociatedMarkers.Add(previousMarkerOffset);
                    previousMarkerOffset.AssociatedMarkers.Add(markerOffset);
                }
                previousMarkerOffset = markerOffset;
                AddMarker(markerOffset);
            }

            previousMarkerOffset = null;
            for (int i = 0; i < LimitMarkerCount; i++)
            {
                int index = i + 1;
                MarkerOffset markerOffset = new MarkerOffset();
                // The limit flag is set before AddMarker runs, because AddMarker files the marker
                // into LimitMarkers by reading that flag. Limit markers get "Limit-" texts and set
                // only a border brush, leaving the other brushes at the MarkerOffset defaults.
                markerOffset.IsThisLimitMarker = true;
                markerOffset.Key = (index).ToString();
                markerOffset.Shape = MarkerShape.Arrow;
                markerOffset.Orientation = MarkerOrientation.Horizontal;
                markerOffset.ControlPosition = MarkerControlPosition.Right;
                markerOffset.Text = "Limit-"+(index).ToString(CultureInfo.InvariantCulture);
                markerOffset.BorderBrush = (Brush)bc.ConvertFromInvariantString("White");
                markerOffset.Value = 0;
                markerOffset.GridValue = 0;
                markerOffset.Visibility = Visibility.Collapsed;
                if (previousMarkerOffset != null)
                {
                    markerOffset.AssociatedMarkers.Add(previousMarkerOffset);
                    previousMarkerOffset.AssociatedMarkers.Add(markerOffset);
                }
                previousMarkerOffset = markerOffset;
                AddMarker(markerOffset);
            }
        }

        /// <summary>
        /// Adds a translucent selection border and two edge paths to the overlay, all collapsed.
        /// The edge paths use a Transparent rather than a null stroke. WPF still hit-tests a
        /// Transparent brush, so the 10-pixel stroke acts as an invisible grab band with a resize
        /// cursor. Both edges share the same three mouse handlers.
        /// </summary>
        public virtual void AddSelectTimeControls()
        {
            selectTimeBorder = new System.Windows.Controls.Border();
            selectTimeBorder.BorderThickness = new Thickness(0);
            var bc = new System.Windows.Media.BrushConverter();
            selectTimeBorder.Background = (Brush)bc.ConvertFrom("#517BC0F4");
            selectTimeBorder.Visibility = System.Windows.Visibility.Collapsed;
            selectTimeBorder.MouseDown += selectTimeBorder_MouseDown;
            mainCanvasOverlay.Children.Add(selectTimeBorder);

            selectTimeLeftPath = new System.Windows.Shapes.Path();
            selectTimeLeftPath.Stroke = Brushes.Transparent;
            selectTimeLeftPath.StrokeThickness = 10;
            selectTimeLeftPath.Cursor = System.Windows.Input.Cursors.SizeWE;
            selectTimeLeftPath.MouseLeftButtonDown += selectTimePath_MouseLeftButtonDown;
            selectTimeLeftPath.MouseLeftButtonUp += selectTimePath_MouseLeftButtonUp;
            selectTimeLeftPath.MouseMove += selectTimePath_MouseMove;
            selectTimeLeftPath.Visibility = Visibility.Collapsed;
            mainCanvasOverlay.Children.Add(selectTimeLeftPath);

            selectTimeRightPath = new System.Windows.Shapes.Path();
            selectTimeRightPath.Stroke = Brushes.Transparent;
            selectTimeRightPath.StrokeThickness = 10;
            selectTimeRightPath.Cursor = System.Windows.Input.Cursors.SizeWE;
            selectTimeRightPath.MouseLeftButtonDown += selectTimePath_MouseLeftButtonDown;
            selectTimeRightPath.MouseLeftButtonUp += selectTimePath_MouseLeftButtonUp;
            selectTimeRightPath.MouseMove += selectTimePath_MouseMove;
            selectTimeRightPath.Visibility = Visibility.Collapsed;
            mainCanvasOverlay.Children.Add(selectTimeRightPath);
        }

        /// <summary>
        /// Does nothing unless DragDropRequest has subscribers. isInDragTraceMode is true only for
        /// the duration of the OnDragDropRequest call. didStartDragDropAction stays true afterwards
        /// for other code to read.
        /// </summary>
        protected virtual void selectTimeBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DragDropRequest != null)
            {
                isInDragTraceMode = true;
                didStartDragDropAction = true;
                ChartDataExportEventArgs args = PrepareDataRegionEventArgs();
                OnDragDropRequest(args);
                isInDragTraceMode = false;
            }
        }



        protected virtual void selectTimePath_MouseMove(object sender, MouseEventArgs e)
        {
            
        }

        protected virtual void selectTimePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }
        
        protected virtual void selectTimePath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
