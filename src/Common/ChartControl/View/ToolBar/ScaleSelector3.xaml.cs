/*
 * A WPF user control that exposes the selected scale, the list of scale choices and a unit string
 * as dependency properties so that a parent can bind to them. Its handlers work with the value
 * text box and the scale list. Pressing Return in the text box pushes the typed text to its
 * binding source at once. Focusing the box selects its whole text, and any change of selection in
 * the list closes the list popup.
 */
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{

public partial class ScaleSelector3 : UserControl
{
    /// <summary>
    /// The dependency properties are registered with empty metadata, so they have no change
    /// callbacks, and SelectedScale and ScaleItems default to null.
    /// </summary>
    public static readonly DependencyProperty SelectedScaleProperty =
                DependencyProperty.Register("SelectedScale",
                typeof(ScaleViewModel),
                typeof(ScaleSelector3),
                new PropertyMetadata());

    public ScaleViewModel SelectedScale
    {
        get
        {
            return (ScaleViewModel)GetValue(SelectedScaleProperty);
        }
        set { SetValue(SelectedScaleProperty, value); }
    }

    public static readonly DependencyProperty ScaleItemsProperty =
                DependencyProperty.Register("ScaleItems",
                typeof(ObservableCollection<ScaleViewModel>),
                typeof(ScaleSelector3),
                new PropertyMetadata());

    public ObservableCollection<ScaleViewModel> ScaleItems
    {
        get { return (ObservableCollection<ScaleViewModel>)GetValue(ScaleItemsProperty); }
        set { SetValue(ScaleItemsProperty, value); }
    }

    public static readonly DependencyProperty UnitProperty =
                DependencyProperty.Register("Unit",
                typeof(string),
                typeof(ScaleSelector3),
                new PropertyMetadata());

    public string Unit
    {
        get { return (string)GetValue(UnitProperty); }
        set { SetValue(UnitProperty, value); }
    }
    public ScaleSelector3()
    {
        InitializeComponent();
    }
    
    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Marking the event handled stops the Return key from being routed on to the text box and
        // its parents after the value has been committed.
        if (e.Key is Key.Return)
        {
            // This forces the TextBox binding to be applied, which isn't the default as the TextBox lost 
            // focus.  It's weird, but it's less convoluted than the alternatives.
            ValueTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            e.Handled = true;
        }
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        // With the whole text selected, the first key typed replaces the old value rather than
        // adding to it.
        ValueTextBox.SelectAll();
    }

    private void ScalesListListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The popup closes on any selection change, including one made from code or by binding.
        ScalesListToggledPopup.IsOpen = false;
    }
}
}
