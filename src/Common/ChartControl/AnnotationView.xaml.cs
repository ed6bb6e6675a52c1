/*
 * An editable popup shows one chart annotation and lets the user change its label, time, category
 * and trace while it sits on a canvas. The constructor copies the Annotation into an
 * AnnotationItemCompactViewModel, which becomes the DataContext, and VMtoM copies the edits back.
 * The close paths raise Closed with Result set, and the delete paths raise Deleted. The time,
 * category and trace change handlers write back at once and raise AnnotationValueChanged, except
 * while the constructor runs. The mouse handlers drag and resize the control inside its parent
 * Panel and raise MovedWindow after each step.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Shapes;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.Resources.Resources;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    ///     Interaction logic for AnnotationView.xaml
    /// </summary>
    public partial class AnnotationView : UserControl
    {
        /// <summary>
        /// Show where the message is pointing on screen.
        /// </summary>
        public static readonly DependencyProperty PopupArrowPlacementProperty =
            DependencyProperty.Register("PopupArrowPlacement", typeof(AnnotationPopupArrowPlacement),
                typeof(AnnotationView), new FrameworkPropertyMetadata(AnnotationPopupArrowPlacement.BottomRight));

        /// <summary>
        /// Registered without metadata, so the value is false until something sets it.
        /// </summary>
        public static readonly DependencyProperty IsTraceSelectionEnabledProperty =
            DependencyProperty.Register("IsTraceSelectionEnabled", typeof(bool), typeof(AnnotationView));

        /// <summary>
        /// True only during the constructor body, so change handlers fired while the view model and
        /// time input are being filled neither write to Annotation nor raise
        /// AnnotationValueChanged.
        /// </summary>
        private bool initInProgress;
        /// <summary>
        /// Set false by the cancel path and true by DoClose and DoClose1, just before Closed is
        /// raised, so Closed subscribers can read it.
        /// </summary>
        public bool Result;
        public Line Connection;
        public Size MarginSpace;

        /// <summary>
        /// The move and resize flags are each true only between a successful mouse capture and the
        /// matching button release. Both modes share initialMouseDown, but a move stores it in
        /// parent coordinates and a resize stores it in this control's coordinates.
        /// </summary>
        private bool isInMoveMode;
        private bool isInResizeMode;
        private Point initialMouseDown;
        private Size initialSize;
        private Point initialPosition;
        /// <summary>
        /// A placeholder "None" entry appended to the trace list, so the combo can show that no
        /// trace is chosen. VMtoM maps it back to null.
        /// </summary>
        private ChartObject coNone;
        public Point AnnotationMarkerOffset;

        public event EventHandler Closed;
        public event EventHandler Deleted;
        public event EventHandler MovedWindow;
        public event EventHandler ViewAllAnnotationsRequest;
        public event EventHandler AnnotationValueChanged;

        public Annotation Annotation { get; set; }
        public AnnotationCollection Annotations { get; set; }

        public AnnotationItemCompactViewModel AnnotationModelView { get; set; }

        public AnnotationPopupArrowPlacement PopupArrowPlacement
        {
            get => (AnnotationPopupArrowPlacement)GetValue(PopupArrowPlacementProperty);
            set => SetValue(PopupArrowPlacementProperty, value);
        }

        public bool IsTraceSelectionEnabled
        {
            get => (bool)GetValue(IsTraceSelectionEnabledProperty);
            set => SetValue(IsTraceSelectionEnabledProperty, value);
        }

        public string AnnotationTitle => CommonStrings.CommonUIChartAnnotation;

        public string OKButtonLabel => CommonStrings.LBL_Ok;

        public string DeleteButtonLabel => CommonStrings.CommonUIChartAnnotationDelete;

        public string DeleteButtonToolTip => CommonStrings.CommonUIChartAnnotationDeleteToolTip;

        public string SaveAndCloseString => CommonStrings.LBL_SaveCloseTooltip;

        /// <summary>
        /// The format string is invariant, but ToLongDateString and ToShortTimeString still follow
        /// the current culture.
        /// </summary>
        public string LastEditTime => string.Format(CultureInfo.InvariantCulture, "Edited on: {0} - {1}",
                                                                AnnotationModelView.EditDateTime.ToLongDateString(),
                                                                AnnotationModelView.EditDateTime.ToShortTimeString());

        /// <summary>
        /// Copies chartObjects into a new collection, so the caller's list is not modified. The
        /// category is picked by comparing each entry of Annotations.Categories with GetCategory's
        /// result using ==.
        /// </summary>
        public AnnotationView(Annotation annotation, AnnotationCollection annotations, List<ChartObject> chartObjects)
        {
            InitializeComponent();

            // Set only after InitializeComponent, and cleared at the very end, so every view-model
            // assignment below is covered.
            initInProgress = true;
            Annotation = annotation;
            Annotations = annotations;

            Result = false;
            MarginSpace = new Size(50, 50);

            AnnotationModelView = new AnnotationItemCompactViewModel();
            AnnotationModelView.Label = annotation.Label;
            AnnotationModelView.Time = annotation.Time;
            // If SetTime raises TimeChanged, the handler only updates the view model, because
            // initInProgress is still true.
            AnnotationTimeInput.SetTime(AnnotationModelView.Time);
            AnnotationModelView.EditDateTime = annotation.EditDateTime;
            EditedOnMenuItem.Header = string.Format(CultureInfo.InvariantCulture, "Edited on: {0} - {1}",
                                                                AnnotationModelView.EditDateTime.ToLongDateString(),
                                                                AnnotationModelView.EditDateTime.ToShortTimeString());

            var traces = new ObservableCollection<ChartObject>();
            foreach (var t in chartObjects)
            {
                traces.Add(t);
            }

            // Appended after the real traces, and used as the selection when the annotation has no
            // trace.
            coNone = new ChartObject();
            coNone.Label = "None";
            traces.Add(coNone);
            AnnotationModelView.Traces = traces;
            AnnotationModelView.Trace = annotation.Trace != null ? annotation.Trace : coNone;

            var cat = Annotations.GetCategory(annotation.CategoryID);

            var categories = new ObservableCollection<CategoryItemViewModel>();
            foreach (var c in Annotations.Categories)
            {
                var newCat = new CategoryItemViewModel();
                newCat.ID = c.ID;
                newCat.IsVisible = c.IsVisible;
                // Empty or null category labels are shown as "(no label)".
                newCat.Label = !string.IsNullOrEmpty(c.Label) ? c.Label : "(no label)";
                // Parses the stored colour text, such as "Red" or "#FF0000", into a Brush. Text
                // BrushConverter cannot parse throws here.
                newCat.Color = (Brush)new BrushConverter().ConvertFromString(c.Color);

                categories.Add(newCat);

                if (c == cat)
                {
                    AnnotationModelView.Category = newCat;
                }
            }

            AnnotationModelView.Categories = categories;

            // Assigned after the view model is fully filled, so bindings see complete data on
            // first evaluation.
            DataContext = AnnotationModelView;

            Loaded += AnnotationView_Loaded;
            initInProgress = false;

        }

        public void Init()
        {
        }

        private void AnnotationView_Loaded(object sender, RoutedEventArgs e)
        {
            MessageTextBox.Focus();
        }

        /// <summary>
        /// Leaves Annotation unchanged and sets Result false, but only when Closed has a
        /// subscriber. Otherwise nothing happens.
        /// </summary>
        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
            {
                Result = false;
                Closed(this, null);
            }
        }

        private void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// Copies every edited field back to Annotation and maps coNone to null, so the model never
        /// holds the placeholder. EditDateTime gets the local time on every call, so each handled
        /// change or save refreshes it.
        /// </summary>
        private void VMtoM()
        {
            Annotation.Label = AnnotationModelView.Label;
            Annotation.CategoryID = AnnotationModelView.Category.ID;
            Annotation.Trace = AnnotationModelView.Trace != coNone ? AnnotationModelView.Trace : null;
            Annotation.Time = AnnotationModelView.Time;
            Annotation.EditDateTime = DateTime.Now;
        }

        /// <summary>
        /// The view model always takes the new time, but it reaches Annotation only after
        /// construction has finished.
        /// </summary>
        private void TimeInput_TimeChanged(object sender, RoutedEventArgs e)
        {
            AnnotationModelView.Time = ((TimeInput)sender).Time;
            if (!initInProgress)
            {
                VMtoM();
                AnnotationValueChanged(this, EventArgs.Empty);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Deleted(this, EventArgs.Empty);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// Writes the edits back even when nobody listens to Closed. Result and the Closed event
        /// follow only when there is a subscriber.
        /// </summary>
        public void DoClose()
        {
            VMtoM();
            if (Closed != null)
            {
                Result = true;
                Closed(this, null);
            }
        }

        /// <summary>
        /// Same as DoClose but without VMtoM, so label edits held only in the view model are not
        /// copied. Time, category and trace changes were already written by their handlers.
        /// </summary>
        public void DoClose1()
        {
            if (Closed != null)
            {
                Result = true;
                Closed(this, null);
            }

        }


        private void CloseWithSave_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void CloseWithOutSave_Click(object sender, RoutedEventArgs e)
        {
            DoClose1();
        }

        private void SaveAndCloseMeButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void DeleteMeButton_Click(object sender, RoutedEventArgs e)
        {
            Deleted(this, EventArgs.Empty);
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the context menu open exactly while the toggle is checked.
            MoreButton.ContextMenu.IsOpen = MoreButton.IsChecked == true;
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Deleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the model rather than the view model, so unsaved label edits are not copied. A
        /// category "Alarms" and label "Peak" give "Alarms", the formatted time and "Peak",
        /// separated by tabs.
        /// </summary>
        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var time = ChartUtilities.FormatTime(Annotation.Time, string.Empty);
            var timestamp = string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", Annotations.GetCategory(Annotation.CategoryID).Label, time,
                Annotation.Label);
            // Both clipboard calls are inside the try, so either failure is rethrown as a
            // BenchVueException with a localized message and the original exception as inner.
            try
            {
                TypeSystem.Utility.TryForceCloseClipboard();
                Clipboard.SetText(timestamp);
            }
            catch (Exception ex)
            {
                throw new TypeSystem.BenchVueException(CommonStringProvider.Instance.AppStringProvider.GetString("NOTIFICATION_MESSAGE_Copy_Failed"), ex);
            }
        }

        /// <summary>
        /// Resizing starts only if the grip captures the mouse. Marking the event handled stops it
        /// from bubbling to UserControl_MouseLeftButtonDown, which would otherwise start a move as
        /// well.
        /// </summary>
        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ResizeGrip.CaptureMouse())
            {
                initialMouseDown = e.GetPosition(this);
                initialSize = RenderSize;
                isInResizeMode = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The new width is the initial width plus the pointer's horizontal travel. It is clamped
        /// to at least zero, then so the right edge is at least 25, then so it stays 5 px inside
        /// the parent. The last clamp wins. For example, left 100, width 200 and a 50 px drag give
        /// 250, but a parent 320 wide limits it to 215. Height is computed the same way.
        /// </summary>
        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if (isInResizeMode)
            {
                var currentPosition = e.GetPosition(this);
                var parent = (Panel)Parent;
                var annotationPosition = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));

                var newWidth = initialSize.Width + currentPosition.X - initialMouseDown.X;
                var MinHeight = 25;
                var margin = 5;
                if (newWidth < 0)
                {
                    newWidth = 0;
                }

                if ((annotationPosition.X + newWidth < MinHeight))
                {
                    newWidth = MinHeight - annotationPosition.X;
                }

                if ((annotationPosition.X + newWidth > parent.ActualWidth - margin))
                {
                    newWidth = parent.ActualWidth - margin - annotationPosition.X;
                }

                Width = newWidth;

                var newHeight = initialSize.Height + currentPosition.Y - initialMouseDown.Y;
                if (newHeight < 0)
                {
                    newHeight = 0;
                }

                if ((annotationPosition.Y + newHeight < MinHeight))
                {
                    newHeight = MinHeight - annotationPosition.Y;
                }

                if ((annotationPosition.Y + newHeight > parent.ActualHeight - margin))
                {
                    newHeight = parent.ActualHeight - margin - annotationPosition.Y;
                }

                Height = newHeight;

                // Raised after every step, so subscribers can follow the new size.
                MovedWindow(this, EventArgs.Empty);
            }
        }

        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ResizeGrip.ReleaseMouseCapture();
            isInResizeMode = false;
        }

        /// <summary>
        /// The pointer is stored relative to the parent, because the control moves under the
        /// pointer and positions relative to itself would shift during the drag.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CaptureMouse())
            {
                isInMoveMode = true;
                initialPosition = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
                initialMouseDown = e.GetPosition(Parent as UIElement);
                e.Handled = true;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            isInMoveMode = false;
        }

        /// <summary>
        /// The new left is the initial left plus the pointer's travel. It is clamped so at least 25
        /// px of the control stays inside the parent. A control 200 wide may go as far left as
        /// -175, and in a parent 600 wide as far right as 575. Top is handled the same way with
        /// heights.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (isInMoveMode)
            {
                var currentPosition = e.GetPosition(Parent as UIElement);
                double position;

                position = initialPosition.X + currentPosition.X - initialMouseDown.X;
                var parent = (Panel)this.Parent;
                var MinHeight = 25;
                if (position < -(ActualWidth - MinHeight))
                {
                    position = -(ActualWidth - MinHeight);
                }

                if (position > (parent.ActualWidth - MinHeight))
                {
                    position = (parent.ActualWidth - MinHeight);
                }
                Canvas.SetLeft(this, position);

                position = initialPosition.Y + currentPosition.Y - initialMouseDown.Y;
                if (position < -(ActualHeight - MinHeight))
                {
                    position = -(ActualHeight - MinHeight);
                }

                if (position > (parent.ActualHeight - MinHeight))
                {
                    position = (parent.ActualHeight - MinHeight);
                }
                Canvas.SetTop(this, position);

                MovedWindow(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises ViewAllAnnotationsRequest only when it has a subscriber.
        /// </summary>
        private void ViewAllTagsMenuItem_Click(object sender, EventArgs e)
        {
            if (ViewAllAnnotationsRequest != null)
            {
                ViewAllAnnotationsRequest(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// After construction, each category change is written to Annotation at once.
        /// </summary>
        private void TagCategoryCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initInProgress)
            {
                VMtoM();
                AnnotationValueChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Clamps the control fully inside the parent with a 5 px margin. The lower bound is
        /// applied last, so a control wider than the parent minus 10 is pinned at 5. For example, a
        /// parent 300 wide and a control 400 wide first give -105, which is then raised to 5.
        /// </summary>
        public void PositionOnParentResize()
        {
            var Parent = (Panel)this.Parent;

            Point currentPosition;
            double value;
            double margin = 5;

            currentPosition = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));

            value = currentPosition.X;
            if (value > Parent.ActualWidth - ActualWidth - margin)
            {
                value = Parent.ActualWidth - ActualWidth - margin;
            }

            if (value < margin)
            {
                value = margin;
            }
            Canvas.SetLeft(this, value);

            value = currentPosition.Y;

            if (value > Parent.ActualHeight - ActualHeight - margin)
            {
                value = Parent.ActualHeight - ActualHeight - margin;
            }

            if (value < margin)
            {
                value = margin;
            }
            Canvas.SetTop(this, value);

        }

        /// <summary>
        /// After construction, each trace change is written to Annotation at once, with coNone
        /// stored as null.
        /// </summary>
        private void TagTraceCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initInProgress)
            {
                VMtoM();
                AnnotationValueChanged(this, EventArgs.Empty);
            }
        }

        private void AnnotationTimeInput_TimeChanged(object sender, RoutedEventArgs e)
        {

        }
    }
}
