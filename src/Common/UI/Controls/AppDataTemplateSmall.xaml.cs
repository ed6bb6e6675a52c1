/*
 * A list tile control that shows selection through visual states, runs a bound command on a left
 * double-click, and opens a context popup on a right-click. A right-click opens `popup`, shows
 * either the instrument-info content or the general content depending on ShowInstInfo, and then
 * CheckPopup measures that content and picks a Left, Right or Center state and offset relative to
 * the main window. Mouse enter and leave on both the control and the popup share one hover flag.
 * StartPopupCloser reads that flag after 50 ms and returns the cached control `me` to the "Normal"
 * state. The file also holds a converter that shows an element only when a bound int exceeds a
 * numeric parameter.
 */
using Keysight.BenchVue.Common.Resources;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.UI.Controls
{
  /// <summary>
  /// Interaction logic for AppDataTemplateSmall.xaml
  /// </summary>
  public partial class AppDataTemplateSmall : UserControl
  {
    /// <summary>
    /// When true, a right-click shows instPopUpContent and hides popUpContent; with the default
    /// false, the reverse happens.
    /// </summary>
    public static readonly DependencyProperty ShowInstInfoProperty =
DependencyProperty.Register("ShowInstInfo", typeof(bool),
  typeof(AppDataTemplateSmall), new PropertyMetadata(false));


    public bool ShowInstInfo
    {
      get { return (bool)GetValue(ShowInstInfoProperty); }
      set { SetValue(ShowInstInfoProperty, value); }
    }
    public static readonly DependencyProperty ShowAutoStartProperty =
DependencyProperty.Register("ShowAutoStart", typeof(bool),
  typeof(AppDataTemplateSmall), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleShowAutoStartChanged)));


    public bool ShowAutoStart
    {
      get { return (bool)GetValue(ShowAutoStartProperty); }
      set { SetValue(ShowAutoStartProperty, value); }
    }

    public static void HandleShowAutoStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
    }

    /// <summary>
    /// Each change is routed through HandleIsSelectedChanged to the "Selected" or "Unselected"
    /// visual state.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty =
DependencyProperty.Register("IsSelected", typeof(bool),
  typeof(AppDataTemplateSmall), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsSelectedChanged)));


    public bool IsSelected
    {
      get { return (bool)GetValue(IsSelectedProperty); }
      set { SetValue(IsSelectedProperty, value); }
    }

    public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      // The callback is registered only on this control type, so the cast target is the control
      // itself, passed as both the receiver and the state target.
      var obj2 = obj as AppDataTemplateSmall;
      obj2.HandleSelectedChanged((bool)args.NewValue, obj2);
    }


    // The Command property
    public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(AppDataTemplateSmall), new UIPropertyMetadata(null));

    public ICommand DoubleClickCommand
    {
      get { return (ICommand)GetValue(DoubleClickCommandProperty); }
      set { SetValue(DoubleClickCommandProperty, value); }
    }

    /// <summary>
    /// Only left-button double-clicks count, and the command is executed with a null parameter;
    /// when no command is bound, nothing happens.
    /// </summary>
    private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        if (DoubleClickCommand != null)
        {
          DoubleClickCommand.Execute(null);
        }
      }
    }

    /// <summary>
    /// Each read looks up the localized text again by its fixed key in the shared string provider.
    /// </summary>
    public string SendDeviceClearString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISendDeviceClear"); }
    public string WebInterfaceString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWebInterface"); }
    public string ProductWebpageString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIProductWebpage"); }
    public string RefreshInstrumentString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument"); }

    public AppDataTemplateSmall()
    {
      this.InitializeComponent();
    }
    /// <summary>
    /// stateRef also seeds `me` when it is still empty, so the popup closer has a control to reset
    /// even before any mouse leave.
    /// </summary>
    private void HandleSelectedChanged(bool newValue, Control stateRef)
    {
      if (me == null)
        me = stateRef;
      if (newValue)
      {
        VisualStateManager.GoToState(stateRef, "Selected", true);
      }
      else
      {
        VisualStateManager.GoToState(stateRef, "Unselected", true);
      }
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      _IsMouseOver = true;
    }

    /// <summary>
    /// The reference's left edge is converted to main-window coordinates; if TransformToAncestor
    /// throws (for example when the control is not inside that window), the origin is used instead.
    /// </summary>
    private void CheckPopup(Control reference, Control popUpContent)
    {
      Point locationFromScreen;
      try
      {
        locationFromScreen = reference.TransformToAncestor((Application.Current.MainWindow))
          .Transform(new Point(0, 0));
      }
      catch (Exception)
      {
        locationFromScreen = new Point(0, 0);
      }
      // Measuring with infinite space yields the content's natural DesiredSize, which the centring
      // arithmetic below relies on.
      popup.Child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
      var CenterRef = locationFromScreen.X + reference.ActualWidth / 2;
      var left = CenterRef - popup.Child.DesiredSize.Width / 2;
      var right = CenterRef + popup.Child.DesiredSize.Width / 2;
      popup.VerticalOffset = -1 * (popup.Child.DesiredSize.Height / 2);
      // Example: a reference at X=20 with width 40 has its centre at 50, and content 300 wide
      // gives left = -100, so the "Right" state is chosen with HorizontalOffset 150 - 85 = 65;
      // content that would pass the window's right edge gets the mirrored offset and the "Left"
      // state.
      if (left < 0)
      {
        VisualStateManager.GoToState(popUpContent, "Right", true);
        popup.HorizontalOffset = popup.Child.DesiredSize.Width / 2 - 85;
      }
      else if (right > Application.Current.MainWindow.ActualWidth)
      {
        VisualStateManager.GoToState(popUpContent, "Left", true);
        popup.HorizontalOffset = (-1 * (popup.Child.DesiredSize.Width / 2 - 85));
      }
      else
      {
        VisualStateManager.GoToState(popUpContent, "Center", true);
        popup.HorizontalOffset = 0;
      }
    }

    /// <summary>
    /// Holds the control whose state the closer resets; it is filled from the first sender or
    /// stateRef seen and is not replaced afterwards.
    /// </summary>
    Control me;
    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      if (me == null)
      {
        me = (Control)sender;
      }
      _IsMouseOver = false;
    }

    /// <summary>
    /// Written by the UI-thread mouse handlers and read on the worker thread in StartPopupCloser;
    /// it is true while the pointer is over the control or the popup.
    /// </summary>
    bool _IsMouseOver = false;
    private void popup_MouseEnter(object sender, MouseEventArgs e)
    {
      _IsMouseOver = true;
    }

    private void popup_MouseLeave(object sender, MouseEventArgs e)
    {
      _IsMouseOver = false;
    }

    /// <summary>
    /// The 50 ms pause lets a move from the control into the popup (leave, then enter) set the flag
    /// again before it is checked; the state change is sent back through the Dispatcher because
    /// visual states must change on the UI thread.
    /// </summary>
    private void StartPopupCloser()
    {
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += (a, b) =>
      {
        System.Threading.Thread.Sleep(50);
        if (!_IsMouseOver) 
        {
          this.Dispatcher.BeginInvoke(new Action(() =>
          {
            VisualStateManager.GoToState(me, "Normal", true);
          }));
        }
      };
      worker.RunWorkerAsync();
    }

    private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Right)
      {
        // The flag is set before the popup opens, so a pending closer check does not reset the
        // state while the menu is appearing.
        _IsMouseOver = true;
        if (me == null)
        {
          me = (Control)sender;
        }
        popup.IsOpen = true;
        if (ShowInstInfo)
        {
          instPopUpContent.Visibility = Visibility.Visible;
          popUpContent.Visibility = Visibility.Hidden;
          CheckPopup((Control)sender, instPopUpContent);
        }
        else
        {
          instPopUpContent.Visibility = Visibility.Hidden;
          popUpContent.Visibility = Visibility.Visible;
          CheckPopup((Control)sender, popUpContent);
        }
      }

    }
  }





  /// <summary>
  /// Returns Visible only when the bound value is strictly greater than the parameter: value 3 with
  /// parameter "2" gives Visible, while value 2 gives Collapsed. The value must be a boxed int and
  /// the parameter a string holding an integer.
  /// </summary>
  public class IntToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
                          System.Globalization.CultureInfo culture)
    {
      int testValue = (int)value;
      int parameterValue = int.Parse((string)parameter);
      if (testValue > parameterValue)
        return Visibility.Visible;
      else
        return Visibility.Collapsed;
    }

    /// <summary>
    /// The converter is one-way; a binding that writes back gets NotSupportedException.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
    {
      throw new System.NotSupportedException();
    }
  }
}
