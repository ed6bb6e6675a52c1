/*
 * Code-behind for a toolbar that drives the DrawingCanvas assigned to DrawingCanvasElement. Tool
 * buttons set the canvas Tool from each button's Tag. The line-width combo, colour picker and font
 * dialog write the chosen value both to the canvas and to SettingsManager.ApplicationSettings,
 * saving settings as they go, and most of them then call HelperFunctions.ApplyProperties on the
 * canvas. Labels and tooltips come from DrawingToolStringProvider and are reassigned whenever the
 * canvas raises LanguageChangeEvent, which is subscribed on Loaded. Undo and redo commands forward
 * to the canvas, and DialogOpened/DialogClosed bracket the modal font dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Keysight.BenchVue.Common.UI.Controls.DrawingTools.Resources.Strings;
using Keysight.BenchVue.Common.UI.Controls.DrawingTools.Utilities;

namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    /// <summary>
    /// Carries the language value raised with the canvas's LanguageChangeEvent; the value is fixed
    /// at construction and exposed read-only.
    /// </summary>
    public class LanguageEventArgs : EventArgs
    {
        private Keysight.BenchVue.Common.Resources.enumLanguages _value;

        public LanguageEventArgs(Keysight.BenchVue.Common.Resources.enumLanguages NewValue)
        {
            _value = NewValue;
        }

        public Keysight.BenchVue.Common.Resources.enumLanguages Value
        {
            get
            {
                return _value;
            }
        }
    }

    public partial class DrawingToolBar
    {
        #region Dependency Properties
        /// <summary>
        /// String-typed property with the default "Horizontal"; the registered name must stay
        /// identical to the CLR wrapper below for XAML use.
        /// </summary>
        public static readonly DependencyProperty ToolBarOrientaionProperty =
            DependencyProperty.Register("ToolBarOrientaion",
            typeof(string), typeof(DrawingToolBar),
            new UIPropertyMetadata("Horizontal"));

        /// <summary>
        /// The canvas every handler in this class reads and writes; it has no default value.
        /// </summary>
        public static readonly DependencyProperty DrawingCanvasElementProperty =
           DependencyProperty.Register("DrawingCanvasElement",
           typeof(DrawingCanvas), typeof(DrawingToolBar),
           new UIPropertyMetadata());
        #endregion

        #region Private Data Members
        /// <summary>
        /// Set only by Save, to the path chosen in the save dialog.
        /// </summary>
        private string fileName;
        #endregion

        #region Public Properties

        public string ToolBarOrientaion
        {
            get { return (string)GetValue(ToolBarOrientaionProperty); }
            set { SetValue(ToolBarOrientaionProperty, value); }
        }

        public DrawingCanvas DrawingCanvasElement
        {
            get { return (DrawingCanvas)GetValue(DrawingCanvasElementProperty); }
            set { SetValue(DrawingCanvasElementProperty, value); }
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Both events are raised with null event args around the modal font dialog.
        /// </summary>
        public event EventHandler DialogOpened;
        /// <summary>
        /// Raised whether the font dialog is accepted or cancelled.
        /// </summary>
        public event EventHandler DialogClosed;
        #endregion

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because the following steps use the controls it
        /// creates.
        /// </summary>
        public DrawingToolBar()
        {
            this.InitializeComponent();
            // Runs before the colour-picker handlers below are attached, so seeding the picker's
            // colour does not reach the canvas.
            this.InitializePropertiesControls();

            // Register Toggle Buttons Preview Event 
            buttonToolPointer.PreviewMouseDown += ToolButton_PreviewMouseDown;
            buttonToolRectangle.PreviewMouseDown += ToolButton_PreviewMouseDown;
            buttonToolEllipse.PreviewMouseDown += ToolButton_PreviewMouseDown;
            buttonToolLine.PreviewMouseDown += ToolButton_PreviewMouseDown;
            buttonToolPencil.PreviewMouseDown += ToolButton_PreviewMouseDown;
            buttonToolText.PreviewMouseDown += ToolButton_PreviewMouseDown;
            buttonToolArrow.PreviewMouseDown += ToolButton_PreviewMouseDown;

            customColorPicker.SelectedColorChanged += customColorPicker_SelectedColorChanged;
            customColorPicker.ColorPickerClosed += customColorPicker_ColorPickerClosed;

            // Canvas subscription waits for Loaded instead of the constructor, because
            // DrawingCanvasElement, being a dependency property, can only be assigned after
            // construction.
            Loaded += DrawingToolBar_Loaded;
        }

        void DrawingToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Dereferences DrawingCanvasElement, so the canvas must be assigned before the control
            // loads.
            DrawingCanvasElement.LanguageChangeEvent += new EventHandler<LanguageEventArgs>(DrawingCanvasElement_LanguageChangeEvent);
        }

        /// <summary>
        /// Every string property re-queries the provider on each read, so reassigning them here
        /// picks up the new language; e.Value itself is not used.
        /// </summary>
        private void DrawingCanvasElement_LanguageChangeEvent(object sender, LanguageEventArgs e)
        {
            lbl_linewidth.Content = LBL_LineWidth;
            buttonToolPointer.ToolTip = ToolTip_ButtonToolPointer;
            buttonToolEllipse.ToolTip = ToolTip_ButtonToolEllipse;
            buttonToolLine.ToolTip = ToolTip_ButtonToolLine;
            buttonToolRectangle.ToolTip = ToolTip_ButtonToolRectangle;
            buttonToolArrow.ToolTip = ToolTip_ButtonToolArrow;
            buttonToolPencil.ToolTip = ToolTip_ButtonToolPencil;
            buttonToolText.ToolTip = ToolTip_ButtonToolText;
            buttonToolUndo.ToolTip = ToolTip_Undo;
            buttonToolRedo.ToolTip = ToolTip_Redo;
            comboPropertiesLineWidth.ToolTip = ToolTip_LineWidth;
            lblTextFont.Content = LBL_TextFont;
            buttonPropertiesFont.ToolTip = ToolTip_FontSelector;
            lblColor.Content = LBL_Color;
            customColorPicker.ToolTip = ToolTip_ButtonPropertiesColor;
            lblF.ToolTip = ToolTip_FontSelector;
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// The canvas properties are reapplied only when the picker reports that it closed.
        /// </summary>
        void customColorPicker_ColorPickerClosed(bool isClosed)
        {
            if (isClosed)
            {
                HelperFunctions.ApplyProperties(this.DrawingCanvasElement);
            }
        }

        /// <summary>
        /// Takes the colour from customColorPicker.SelectedColor rather than the argument, and
        /// saves settings on every change.
        /// </summary>
        void customColorPicker_SelectedColorChanged(Color obj)
        {
            this.DrawingCanvasElement.ObjectColor = customColorPicker.SelectedColor;
            SettingsManager.ApplicationSettings.ObjectColor = this.DrawingCanvasElement.ObjectColor;
            SettingsManager.SaveSettings();
        }

        /// <summary>
        /// The button's Tag text must match a ToolType member name, since Enum.Parse throws for an
        /// unknown name and a null Tag fails at ToString.
        /// </summary>
        void ToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DrawingCanvasElement.Tool = (ToolType)Enum.Parse(typeof(ToolType), ((ButtonBase)sender).Tag.ToString());
            // Marking the preview press handled stops it from being routed on to later handlers
            // for this press.
            e.Handled = true;
        }

        private void InitializePropertiesControls()
        {
            // Items are the strings "1" to "10", so a width of n sits at index n - 1.
            for (int i = 1; i <= 10; ++i)
            {
                comboPropertiesLineWidth.Items.Add(i.ToString(CultureInfo.InvariantCulture));
            }

            // The saved width is truncated and then clamped to 1..10. For example, 2.7 becomes 2
            // and selects index 1; 0 becomes 1 (index 0); 15 becomes 10 (index 9).
            int index = (int)SettingsManager.ApplicationSettings.LineWidth;
            if (index < 1)
            {
                index = 1;
            }
            if (index > 10)
            {
                index = 10;
            }

            comboPropertiesLineWidth.SelectedIndex = index - 1;
            // Handlers are attached only after SelectedIndex is set, so the initial selection does
            // not fire PropertiesLineWidth_SelectionChanged, which would write to the canvas and
            // settings.
            buttonPropertiesFont.Click += PropertiesFont_Click;
            comboPropertiesLineWidth.SelectionChanged += PropertiesLineWidth_SelectionChanged;
            customColorPicker.SelectedColor = SettingsManager.ApplicationSettings.ObjectColor;
        }

        /// <summary>
        /// Loads the saved font settings, pushes them to the canvas, and seeds the font dialog from
        /// the canvas. On acceptance it writes the chosen font back to both the canvas and the
        /// settings.
        /// </summary>
        private void PropertiesFont_Click(object sender, RoutedEventArgs e)
        {
            // update from application settings first
            SettingsManager.LoadSettings();

            this.DrawingCanvasElement.TextFontSize = SettingsManager.ApplicationSettings.TextFontSize;
            this.DrawingCanvasElement.TextFontFamilyName = SettingsManager.ApplicationSettings.TextFontFamilyName;
            // Settings keep style, weight and stretch as strings; FontConversions turns them into
            // WPF font values.
            this.DrawingCanvasElement.TextFontStyle = FontConversions.FontStyleFromString(SettingsManager.ApplicationSettings.TextFontStyle);
            this.DrawingCanvasElement.TextFontWeight = FontConversions.FontWeightFromString(SettingsManager.ApplicationSettings.TextFontWeight);
            this.DrawingCanvasElement.TextFontStretch = FontConversions.FontStretchFromString(SettingsManager.ApplicationSettings.TextFontStretch);

            var dlg = new FontDialog();
            dlg.DialogTitle = LBL_FontDlgTitle;
            dlg.FaceSize = this.DrawingCanvasElement.TextFontSize;
            // The dialog's starting typeface is built from the canvas values that were just loaded
            // from settings.
            dlg.Typeface = new Typeface(new FontFamily(this.DrawingCanvasElement.TextFontFamilyName),
                this.DrawingCanvasElement.TextFontStyle,
                this.DrawingCanvasElement.TextFontWeight,
                this.DrawingCanvasElement.TextFontStretch);

            Window parent = null;
            // The main window is used as the owner of the modal dialog.
            parent = Application.Current.MainWindow;

            if (this.DialogOpened != null)
            {
                this.DialogOpened(this, null);
            }

            // The result is a nullable bool, so both false and null count as cancel and leave the
            // canvas and settings unchanged.
            var result = dlg.ShowDialogModal(parent);
            if (result != true)
            {
                if (this.DialogClosed != null)
                {
                    this.DialogClosed(this, null);
                }
                return;
            }

            // On acceptance DialogClosed is raised before the new font is applied.
            if (this.DialogClosed != null)
            {
                this.DialogClosed(this, null);
            }
            this.DrawingCanvasElement.TextFontSize = dlg.FaceSize;
            this.DrawingCanvasElement.TextFontFamilyName = dlg.Typeface.FontFamily.ToString();
            this.DrawingCanvasElement.TextFontStyle = dlg.Typeface.Style;
            this.DrawingCanvasElement.TextFontWeight = dlg.Typeface.Weight;
            this.DrawingCanvasElement.TextFontStretch = dlg.Typeface.Stretch;

            // Mirrors the load step: the same FontConversions helpers turn the WPF values back
            // into strings before SaveSettings.
            SettingsManager.ApplicationSettings.TextFontSize = dlg.FaceSize;
            SettingsManager.ApplicationSettings.TextFontFamilyName = dlg.Typeface.FontFamily.ToString();
            SettingsManager.ApplicationSettings.TextFontStyle = FontConversions.FontStyleToString(dlg.Typeface.Style);
            SettingsManager.ApplicationSettings.TextFontWeight = FontConversions.FontWeightToString(dlg.Typeface.Weight);
            SettingsManager.ApplicationSettings.TextFontStretch = FontConversions.FontStretchToString(dlg.Typeface.Stretch);
            SettingsManager.SaveSettings();
        }

        private void PropertiesColor_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PropertiesLineWidth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is one of the invariant strings added at start-up; for example, "4"
            // parses to 4.0, which goes to the canvas and the settings.
            var value = Double.Parse(comboPropertiesLineWidth.SelectedValue.ToString(), CultureInfo.InvariantCulture);
            this.DrawingCanvasElement.LineWidth = value;
            SettingsManager.ApplicationSettings.LineWidth = value;
            SettingsManager.SaveSettings();
            HelperFunctions.ApplyProperties(this.DrawingCanvasElement);
        }

        /// <summary>
        /// Save always routes through Save As, so the user is prompted for a file every time.
        /// </summary>
        private void FileSaveCommand(object sender, ExecutedRoutedEventArgs args)
        {
            FileSaveAsCommand(sender, args);
        }

        /// <summary>
        /// Only records the chosen path in fileName and reports success.
        /// </summary>
        private bool Save(string file)
        {
            this.fileName = file;
            return true;
        }

        private void FileSaveAsCommand(object sender, ExecutedRoutedEventArgs args)
        {
            var dlg = new SaveFileDialog();
            // Each filter pair is a description followed by a pattern, with the parts separated by
            // '|'.
            dlg.Filter = "JPEG files (*.jpeg)|*.jpeg|JPG files (*.jpg)|*.jpg|All Files|*.*";
            dlg.OverwritePrompt = true;
            dlg.DefaultExt = "xml";
            dlg.RestoreDirectory = true;
            // ShowDialog returns a nullable bool; null or false is treated as cancel.
            if (!dlg.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            Save(dlg.FileName);
        }

        /// <summary>
        /// Undo and redo are forwarded straight to the canvas.
        /// </summary>
        private void EditUndoCommand(object sender, ExecutedRoutedEventArgs args)
        {
            DrawingCanvasElement.Undo();
        }

        private void EditRedoCommand(object sender, ExecutedRoutedEventArgs args)
        {
            DrawingCanvasElement.Redo();
        }
        /// <summary>
        /// These getters perform no caching; each read asks DrawingToolStringProvider for the key
        /// with the same name as the property.
        /// </summary>
        public String ToolTip_ButtonToolPointer { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonToolPointer"); } }
        public String ToolTip_ButtonToolEllipse { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonToolEllipse"); } }
        public String ToolTip_ButtonToolRectangle { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonToolRectangle"); } }
        public String ToolTip_ButtonToolLine { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonToolLine"); } }
        public String ToolTip_ButtonToolArrow { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonToolArrow"); } }
        public String ToolTip_ButtonToolPencil { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonToolPencil"); } }
        public String ToolTip_ButtonToolText { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonToolText"); } }
        public String ToolTip_Undo { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_Undo"); } }
        public String ToolTip_Redo { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_Redo"); } }
        public String LBL_LineWidth { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("LBL_LineWidth"); } }
        public String ToolTip_LineWidth { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_LineWidth"); } }
        public String ToolTip_ButtonPropertiesColor { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_ButtonPropertiesColor"); } }
        public String LBL_TextFont { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("LBL_TextFont"); } }
        public String ToolTip_FontSelector { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("ToolTip_FontSelector"); } }
        public String LBL_F { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("LBL_F"); } }
        public String LBL_A { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("LBL_A"); } }
        public String LBL_Color { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("LBL_Color"); } }
        public String LBL_FontDlgTitle { get { return DrawingToolStringProvider.Instance.AppStringProvider.GetString("LBL_FontDlgTitle"); } }
        #endregion

        /// <summary>
        /// Reapplies the canvas properties whenever the line-width drop-down closes, including when
        /// the selection did not change.
        /// </summary>
        private void comboPropertiesLineWidth_DropDownClosed(object sender, EventArgs e)
        {
            HelperFunctions.ApplyProperties(this.DrawingCanvasElement);
        }

        /// <summary>
        /// Acts only on the true-to-false transition, meaning the picker has just closed.
        /// </summary>
        private void colorPicker_OpenChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (e.OldValue == true && e.NewValue == false)
            {
                HelperFunctions.ApplyProperties(this.DrawingCanvasElement);
            }
        }
    }
}
