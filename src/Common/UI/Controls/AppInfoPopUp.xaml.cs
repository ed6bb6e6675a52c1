/*
 * Popup content for an application entry, exposing bindable PopupOpen and ShowAutoStart flags, a
 * by-name visual-state switch for connection status, and its grid1 element as Arrrow. Clicks
 * inside are kept from bubbling to parents, and any key release sets PopupOpen to false.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.Controls
{
  /// <summary>
  /// Interaction logic for AppInfoPopUp.xaml
  /// </summary>
  public partial class AppInfoPopUp : UserControl
  {

    /// <summary>
    /// Defaults to false, and every change is passed through PopupOpenChanged.
    /// </summary>
    public static readonly DependencyProperty PopupOpenProperty =
DependencyProperty.Register("PopupOpen", typeof(bool),
  typeof(AppInfoPopUp), new UIPropertyMetadata(false, PopupOpenChanged));


    public bool PopupOpen
    {
      get { return (bool)GetValue(PopupOpenProperty); }
      set { SetValue(PopupOpenProperty, value); }
    }

    public static void PopupOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      (obj as AppInfoPopUp).HandlePopupOpenChanged(args.OldValue, args.NewValue);
    }

    void HandlePopupOpenChanged(Object oldValue, Object newValue)
    {
      bool from = (bool)oldValue;
      bool to = (bool)newValue;
    }


    public static readonly DependencyProperty ShowAutoStartProperty =
DependencyProperty.Register("ShowAutoStart", typeof(bool),
  typeof(AppInfoPopUp), new UIPropertyMetadata(false));




    public bool ShowAutoStart
    {
      get { return (bool)GetValue(ShowAutoStartProperty); }
      set { SetValue(ShowAutoStartProperty, value); }
    }

    /// <summary>
    /// Gives owners direct access to the grid named grid1 in the XAML.
    /// </summary>
    public Grid Arrrow { get { return grid1; } }

    public AppInfoPopUp()
    {
      InitializeComponent();
    }

    /// <summary>
    /// stateName must match a visual state defined for this control; GoToState leaves the state
    /// unchanged when no state has that name.
    /// </summary>
    public void SetConnectionStatusVisualState(string stateName)
    {
      VisualStateManager.GoToState(this, stateName, true);
    }

    /// <summary>
    /// Marking the routed event handled keeps mouse presses inside the popup from reaching ancestor
    /// controls.
    /// </summary>
    private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Right)
      {
      }
    }

    /// <summary>
    /// Any key, whichever it is, clears PopupOpen.
    /// </summary>
    private void UserControl_KeyUp(object sender, KeyEventArgs e)
    {
      PopupOpen = false;
    }
  }
}
