using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class GraphicsCanvas : UserControl
    {
        #region Fields

        // Unique key generated to track control added - Starts with 1
        private int nKey = 1;

        /// <summary>
        /// Keeps a map of key pairs, Unique Key to Holders
        /// </summary>
        private Dictionary<int, Holders> mapKey2Holders = new Dictionary<int, Holders>();

        /// <summary>
        /// Used to track the position of the next Control added to the Canvas.  Must be
        /// initialized to -20 for starting position in the Canvas
        /// </summary>
        private int posInRootCanvas = -20;

        // Arithmetic Calculations based on Screen resolutions
        private double dCanvasPreviousHeight;
        private double dCanvasPreviousWidth;

        /// <summary>
        /// Used to track the Z-index of the Active Control when it is clicked
        /// </summary>
        private int nZIndex = 0;

        // Close Control Delegate - Calls back on close of a control holder
        private CallbackOnDlgClose _delCloseHandler;

        // Control Clicked Delegate - Calls back on click of control in the GraphicsCanvas
        private ControlClicked _delControlClicked;

        // Drawing Pattern Change Deleagete - Trigger all gadgets to draw
        private DrawingPatternChanged _delDrawingPatternChanged;

        /// <summary>
        /// Delegate called When gadget is closed 
        /// </summary>
        public GadgetClosedDelagate GadgetClosedDel;

        /// <summary>
        /// Used to Track value of Active Gadget
        /// </summary>
        private ControlHolder _activeGadget;

        // Used to track the Count of the various Gadgets added to the Graphical Canvas
        public Dictionary<enumControlType, int> MapType2Count = new Dictionary<enumControlType, int>();

        // Map Control Type to Base Button
        private Dictionary<enumControlType, BaseButton> mapCtrlType2BaseButton = new Dictionary<enumControlType, BaseButton>();

        // flag to know which graphics area is currently displayed
        private bool IsSettingAuto { get; set; }

        /// <summary>
        /// A list that was being maintained for Gadgets created on the Canvas
        /// </summary>
        private List<ControlHolder> _gadgetsList = new List<ControlHolder>();

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Tracks the order in which the Gadgets were created to allow the Properties
        /// panel gadget to be brought to the front if no selection change is made
        /// </summary>
        public List<ControlHolder> GadgetsList
        {
            get
            {
                UpdateGadgetsList();
                return _gadgetsList;
            }
        }

        /// <summary>
        /// Generate a Holders List for save/load
        /// </summary>
        public List<Holders> HoldersList
        {
            get
            {
                // Returns a new list each time; changing it does not affect the map.
                return mapKey2Holders.Values.ToList<Holders>();
            }
        }

        /// <summary>
        /// Tracks the Active Gadget the operator has clicked
        /// </summary>
        public ControlHolder ActiveGadget
        {
            get
            {
                return _activeGadget;
            }
            set
            {
                // The equality check ends the loop between this setter, the combo box's two-way
                // SelectedItem binding and HolderClickedHandler, which all assign ActiveGadget
                // back.
                if (value == _activeGadget)
                {
                    return;
                }
                else
                {
                    _activeGadget = value;
                    this.cmbBringGadgetToFront.SelectedItem = _activeGadget;
                    if (value != null)
                    {
                        // Choosing a gadget in the combo box comes through here, and
                        // HolderClickedHandler raises its Z-index; that is what brings it to the
                        // front. Assigning null only clears the combo box selection.
                        HolderClickedHandler(value);
                    }
                }
            }
        }

        /// <summary>
        /// Tool-Tip for the Bring gadget to front combo box
        /// </summary>
        public string LBL_BringGadgetToFront
        {
            get
            {
                return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.LBL_BringGadgetToFront;
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Constructor for the Graphical Canvas
        /// </summary>
        public GraphicsCanvas()
        {
            InitializeComponent();

            _delCloseHandler = new CallbackOnDlgClose(HandlerOnClose);
            _delControlClicked = new ControlClicked(HolderClickedHandler);

            MapType2Count.Add(enumControlType.AlarmView, 0);
            MapType2Count.Add(enumControlType.BarMeterView, 0);
            MapType2Count.Add(enumControlType.HistogramView, 0);
            MapType2Count.Add(enumControlType.ReadingView, 0);
            MapType2Count.Add(enumControlType.StripChart, 0);
            MapType2Count.Add(enumControlType.SwitchView, 0);
            MapType2Count.Add(enumControlType.TableView, 0);
            MapType2Count.Add(enumControlType.TextView, 0);
        }


        /// <summary>
        /// Add control to the Toolbox
        /// </summary>
        /// <param name="eCtrlType">Type of control to be dynamically added</param>
        /// <param name="addControlButton">UI to add control</param>
        public void RegisterControl(enumControlType eCtrlType, BaseButton addControlButton)
        {
            // Each control type can have only one toolbar button. A second registration of the
            // same type throws, and AddControlsAndProp throws for any type that was never
            // registered.
            if (mapCtrlType2BaseButton.ContainsKey(eCtrlType))
            {
                throw new Exception("You have already added this Control Type");
            }
            else
            {
                addControlButton.Margin = new Thickness(4);
                this.ToolBar4btns.Children.Add(addControlButton);
                mapCtrlType2BaseButton.Add(eCtrlType, addControlButton);
            }
        }

        /// <summary>
        /// Add element that is not control type to toolbar
        /// </summary>
        /// <param name="cntrl"></param>
        public void RegisterHorizontalSeparatorControl(FrameworkElement cntrl)
        {
            // Separators are added to the toolbar only, not to the type map, so they are not
            // checked for duplicates.
            cntrl.Margin = new Thickness(0, 4, 0, 4);
            this.ToolBar4btns.Children.Add(cntrl);
        }

        /// <summary>
        /// Get the BaseButton object
        /// </summary>
        /// <param name="eCtrlType"></param>
        /// <returns></returns>
        public BaseButton ButtonCtrl(enumControlType eCtrlType)
        {
            // Throws KeyNotFoundException if the type was never registered.
            return mapCtrlType2BaseButton[eCtrlType];
        }


        /// <summary>
        /// Returns the Left, Right, Top & Bottom positions of the control created in the graphics
        /// canvas
        /// </summary>
        /// <param name="nUniqueKey">uniqueKey corresponding to the control</param>
        /// <returns></returns>
        public PosInCanvas GetPosInCanvas(int nUniqueKey)
        {
            // Throws KeyNotFoundException for an unknown or already closed key. AddControlsAndProp
            // sets only Left and Top, so Right and Bottom keep WPF's default of NaN.
            Holders holder = mapKey2Holders[nUniqueKey];
            ControlHolder control = holder.ControlHolder;
            return new PosInCanvas(Canvas.GetTop(control), Canvas.GetLeft(control), Canvas.GetRight(control), Canvas.GetBottom(control));
        }

        /// <summary>
        /// Add control and properties to the graphical user interface the user designs for his control needs
        /// </summary>
        /// <param name="addControlButton"></param>
        /// <param name="control"></param>
        /// <param name="controlProperties"></param>
        /// <param name="posInCanvas"></param>
        public void AddControlsAndProp(BaseButton addControlButton, BaseControl control, BaseCtrlProperties controlProperties, PosInCanvas posInCanvas = null)
        {
            // While IsSettingAuto is true the call does nothing and throws nothing.
            if (!IsSettingAuto)
            {
                if (mapCtrlType2BaseButton.ContainsKey(addControlButton.ControlType))
                {
                    // New Control Drawn in the center
                    posInRootCanvas += 25;
                    if ((posInRootCanvas > this.ManualCanvas.ActualHeight - 30) || (posInRootCanvas > this.ManualCanvas.ActualWidth - 30))
                    {
                        posInRootCanvas = 10;
                    }

                    // Holds on to the Control and Control Properties
                    Holders holder = new Holders(nKey++, addControlButton.ControlType, addControlButton, control, controlProperties);
                    mapKey2Holders.Add(holder.UniqueKey, holder);

                    // Ensure Tool-Tip is kept inline with the newly created Gadgets
                    UpdateGadgetsList();

                    //Add Control - Position the new control
                    ControlHolder controlHolder = holder.ControlHolder;
                    if (posInCanvas == null)
                    {
                        Canvas.SetLeft(controlHolder, posInRootCanvas);
                        Canvas.SetTop(controlHolder, posInRootCanvas);
                    }
                    else
                    {
                        Canvas.SetLeft(controlHolder, posInCanvas.Left);
                        Canvas.SetTop(controlHolder, posInCanvas.Top);
                    }

                    // Register the Graphics Canvas - Dialog closing/Control clicked
                    holder.ControlHolder.RegisterForCallBackOnClose(_delCloseHandler);
                    holder.ControlHolder.RegisterForControlClicked(_delControlClicked);
                    _delDrawingPatternChanged += holder.ControlHolder.DrawingPatternChanged;

                    holder.PropertiesHolder.ControlProperties.InitializePropertyControl();

                    // Line Up the Border colors
                    SetBorderColors(ManualCanvas, controlHolder);

                    ManualCanvas.Children.Add(controlHolder);

                    holder.ControlHolder.Control.PropertyChanged += OnControlPropertyChanged;

                    // Properties Canvas - Add Properties Control
                    PropertiesCanvas.Children.Clear();
                    Canvas.SetLeft(holder.PropertiesHolder, 0);
                    Canvas.SetTop(holder.PropertiesHolder, 0);
                    PropertiesCanvas.Children.Add(holder.PropertiesHolder);

                    // Track Control being created
                    if (MapType2Count.ContainsKey(addControlButton.ControlType))
                    {
                        MapType2Count[addControlButton.ControlType]++;
                    }

                    // Set the Active Gadget
                    ActiveGadget = holder.ControlHolder;

                }
                else
                {
                    throw new Exception("You have not added BaseButton to GraphicsCanvas.ToolBar");
                }
            }
        }

        /// <summary>
        /// What the user wants the graphical holder canvas to be - set to an Image
        /// </summary>
        /// <param name="ib"></param>
        public void SetCanvasBackground(ImageBrush ib)
        {
            // A null brush is ignored; RemoveBackground is the call that clears the background.
            if (null != ib)
            {
                if (null != ManualCanvas)
                {
                    ManualCanvas.Background = ib;
                }
            }
        }

        /// <summary>
        /// Remove background image from the graphics canvas
        /// </summary>
        public void RemoveBackground()
        {
            if (null != ManualCanvas)
            {
                ManualCanvas.Background = null;
            }
        }

        /// <summary>
        /// Remove all gadgets and clear graphics canvas
        /// </summary>
        public void RemoveAllGadgets()
        {
            // The count is captured first because each close removes the element at index 0 and
            // shifts the rest down.
            int count = ManualCanvas.Children.Count;
            for (int i = 0; i < count; i++)
            {
                object sender = ManualCanvas.Children[0];
                HandlerOnClose(sender);
            }
        }

        /// <summary>
        /// Handling Call Back (Closing of Dialog)
        /// </summary>
        /// <param name="sender"></param>
        private void HandlerOnClose(object sender)
        {
            ControlHolder controlHolder = (ControlHolder)sender;

            if (IsSettingAuto)
            {
                int key = controlHolder.UniqueKey;
                this.PropertiesCanvas.Children.Clear();

                // A gadget moved out of a Viewbox must be detached before it can be placed in
                // another, because a WPF element has only one parent.
                if (Fourth.Child != null && ((ControlHolder)Fourth.Child).UniqueKey == key)
                {
                    Fourth.Child = null;
                    ControlHolder viewControlHolder = ((ControlHolder)Third.Child);
                    PropertiesHolder holder = mapKey2Holders[viewControlHolder.UniqueKey].PropertiesHolder;
                    Canvas.SetLeft(holder, 0);
                    Canvas.SetTop(holder, 0);
                    this.PropertiesCanvas.Children.Add(holder);
                    mapKey2Holders.Remove(controlHolder.UniqueKey);

                    // Ensure Tool-Tip is kept inline with the newly created Gadgets
                    UpdateGadgetsList();
                    ActiveGadget = viewControlHolder;
                }
                else if (((ControlHolder)Third.Child).UniqueKey == key)
                {
                    Third.Child = null;
                    ControlHolder fourthGadget = (ControlHolder)Fourth.Child;
                    // Fourth is cleared before its gadget is assigned to Third, since the element
                    // cannot be a child of both at once.
                    Fourth.Child = null;
                    Third.Child = fourthGadget;

                    ControlHolder viewControlHolder = ((ControlHolder)Third.Child);
                    if (viewControlHolder != null)
                    {
                        PropertiesHolder holder = mapKey2Holders[viewControlHolder.UniqueKey].PropertiesHolder;
                        Canvas.SetLeft(holder, 0);
                        Canvas.SetTop(holder, 0);
                        this.PropertiesCanvas.Children.Add(holder);
                    }
                    mapKey2Holders.Remove(controlHolder.UniqueKey);

                    // Ensure Tool-Tip is kept inline with the newly created Gadgets
                    UpdateGadgetsList();
                    ActiveGadget = viewControlHolder;
                }
            }
            else
            {
                for (int i = 0; i < ManualCanvas.Children.Count; i++)
                {
                    ControlHolder ctrlHolder = ((ControlHolder)ManualCanvas.Children[i]);

                    if (ctrlHolder.UniqueKey == controlHolder.UniqueKey)
                    {
                        // Remove from ControlCanvas
                        ManualCanvas.Children.Remove(controlHolder);

                        // Notify that a gadget was closed
                        if (null != GadgetClosedDel)
                        {
                            GadgetClosedDel();
                        }

                        //Track Gadgets Added
                        if (MapType2Count.ContainsKey(controlHolder.ControlType) && MapType2Count[controlHolder.ControlType] > 0)
                        {
                            MapType2Count[controlHolder.ControlType]--;
                        }

                        if (PropertiesCanvas.Children.Count > 0)
                        {
                            PropertiesHolder curHolder = ((PropertiesHolder)PropertiesCanvas.Children[0]);
                            int nUniKey = curHolder.UniqueKey;
                            // The properties panel is replaced only when it belongs to the gadget
                            // being closed. The last remaining child, the most recently added,
                            // then becomes the selection.
                            if (nUniKey == controlHolder.UniqueKey)
                            {
                                PropertiesCanvas.Children.Clear();

                                int nEnd = ManualCanvas.Children.Count - 1;
                                if (nEnd >= 0)
                                {
                                    ControlHolder controlHolderEnd = ((ControlHolder)ManualCanvas.Children[nEnd]);
                                    SetBorderColors(ManualCanvas, controlHolderEnd);
                                    PropertiesHolder holder = mapKey2Holders[controlHolderEnd.UniqueKey].PropertiesHolder;
                                    Canvas.SetLeft(holder, 0);
                                    Canvas.SetTop(holder, 0);
                                    //Add Control - Add Properties 
                                    PropertiesCanvas.Children.Add(holder);

                                    ActiveGadget = mapKey2Holders[controlHolderEnd.UniqueKey].ControlHolder;
                                }

                                if (ManualCanvas.Children.Count == 0)
                                {
                                    ActiveGadget = null;
                                }
                            }
                        }

                        // The key is read before controlHolder is set to null. The properties
                        // holder is looked up before the map entry is removed, because the lookup
                        // needs that key.
                        int key = controlHolder.UniqueKey;
                        controlHolder.Control.DisposeMe();
                        controlHolder.Control = null;
                        controlHolder = null;

                        PropertiesHolder propHolder = mapKey2Holders[key].PropertiesHolder;

                        propHolder.ControlProperties.DisposeMe();
                        // Setting null also empties the PropertiesHolder's CenterGrid, which
                        // detaches the disposed panel.
                        propHolder.ControlProperties = null;

                        mapKey2Holders.Remove(key);

                        // Ensure Tool-Tip is kept inline with the newly created Gadgets
                        UpdateGadgetsList();

                        // Keys are unique, so the search stops at the first match.
                        break;
                    }
                }

                // Resetting to 0 makes the next new gadget start the cascade at 25.
                if (ManualCanvas.Children.Count == 0)
                {
                    posInRootCanvas = 0;
                }

                if (ManualCanvas.Children.Count > 0)
                {
                    ControlHolder ctrlHolder = (ControlHolder)(ManualCanvas.Children[ManualCanvas.Children.Count - 1]);
                    ctrlHolder.Focus();
                }
            }
        }

        /// <summary>
        /// Handler for control being clicked
        /// </summary>
        /// <param name="sender"></param>
        private void HolderClickedHandler(object sender)
        {
            ControlHolder Sender = (ControlHolder)sender;

            if (IsSettingAuto)
            {
                // Line Up the Border colors
                SetBorderColors(AutoGrid, Sender);

                PropertiesCanvas.Children.Clear();
                if (mapKey2Holders.Count > 0)
                {
                    PropertiesHolder holder = mapKey2Holders[Sender.UniqueKey].PropertiesHolder;
                    Canvas.SetLeft(holder, 0);
                    Canvas.SetTop(holder, 0);
                    // Add Control - Add Properties 
                    PropertiesCanvas.Children.Add(holder);

                    // Set the current gadget to be active
                    ActiveGadget = Sender;
                }
            }
            else
            {
                // Line Up the Border colors
                SetBorderColors(ManualCanvas, Sender);

                PropertiesCanvas.Children.Clear();
                int pos = ManualCanvas.Children.Count;
                if (pos > 0)
                {
                    PropertiesHolder holder = mapKey2Holders[Sender.UniqueKey].PropertiesHolder;
                    Canvas.SetLeft(holder, 0);
                    Canvas.SetTop(holder, 0);
                    //Add Control - Add Properties 
                    PropertiesCanvas.Children.Add(holder);

                    // Set the Active Gadget
                    ActiveGadget = Sender;
                }
            }
        }

        /// <summary>
        /// Changing the border colors for All control holders on the graphics
        /// to the deselection color
        /// </summary>
        /// <param name="ActiveCanvas">ManualCanvas</param>
        /// <param name="Sender">ControlHolder presenting control</param>
        private void SetBorderColors(Canvas ActiveCanvas, ControlHolder Sender)
        {
            // reset Z index to prevent maximum Z index error
            if (nZIndex >= Int32.MaxValue)
            {
                nZIndex = 0;
                for (int i = 0; i < ActiveCanvas.Children.Count; i++)
                {
                    // Set the current control position
                    Panel.SetZIndex((ControlHolder)ActiveCanvas.Children[i], nZIndex);
                    nZIndex++;
                }
            }
            // Set the current control position
            Panel.SetZIndex(Sender, nZIndex);
            nZIndex++;

            // The sender may not be in Children yet (a new gadget), which is why its selection
            // brush is set after this loop.
            for (int i = 0; i < ActiveCanvas.Children.Count; i++)
            {
                ControlHolder ctrlHolder = ((ControlHolder)ActiveCanvas.Children[i]);
                ctrlHolder.BorderBrush = ctrlHolder.DeSelectionBrush;
            }

            // Set the Select border color for the selected control
            Sender.BorderBrush = Sender.SelectionBrush;
        }

        /// <summary>
        /// Changing the border colors for All control holders on the graphics
        /// to the deselection color
        /// </summary>
        /// <param name="ActiveGrid">AutoGrid</param>
        /// <param name="Sender">ControlHolder presenting control</param>
        private void SetBorderColors(Grid ActiveGrid, ControlHolder Sender)
        {
            for (int i = 0; i < ActiveGrid.Children.Count; i++)
            {
                // Each AutoGrid child is a Viewbox; an empty slot has a null Child and is skipped.
                // No Z-index change is made in this layout.
                ControlHolder ctrlHolder = ((ControlHolder)((Viewbox)ActiveGrid.Children[i]).Child);
                if (ctrlHolder != null)
                {
                    ctrlHolder.BorderBrush = ctrlHolder.DeSelectionBrush;
                }
            }

            // Set the Select border color for the selected control
            Sender.BorderBrush = Sender.SelectionBrush;
        }

        /// <summary>
        /// Measure Screen Resolution, all controls must be constrained to within the canvas
        /// EXCLUDING the PropertiesCanvas & LHS of the GraphicsCanvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ManualCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This is likely to be called upon initial startup
            if ((e.PreviousSize.Width > 0) && (e.PreviousSize.Height > 0) &&
                (e.NewSize.Width > 0) && (e.NewSize.Height > 0))
            {
                // The ratios are old size over new size, so dividing a position by them scales it
                // with the canvas. For example, if the width shrinks from 800 to 400 the ratio is
                // 2, and a gadget at x = 600 moves to 300. This only runs when both the old and
                // new sizes are non-zero, so no division by zero can happen.
                double widthRatio = e.PreviousSize.Width / e.NewSize.Width;
                double heightRatio = e.PreviousSize.Height / e.NewSize.Height;

                // Read location and adjust to fit new canvas size if needed
                foreach (UIElement element in ManualCanvas.Children)
                {
                    // Reads the rendered offset of the gadget relative to the canvas rather than
                    // the Canvas.Left and Canvas.Top values.
                    Point pt = element.TransformToAncestor(ManualCanvas).Transform(new Point(0, 0));

                    double x = pt.X / widthRatio;
                    double y = pt.Y / heightRatio;

                    // Shrink location to fit if outside boundaries of the entire canvas
                    x = (x > e.NewSize.Width - 50) ? e.NewSize.Width - ((FrameworkElement)element).ActualWidth : x;
                    y = (y > e.NewSize.Height - 50) ? e.NewSize.Height - ((FrameworkElement)element).ActualHeight : y;

                    // Ensure the Control is not outside of the active canvas
                    x = (x < -35) ? -35 : x;
                    y = (y < 0) ? 0 : y;

                    // Update the location
                    Canvas.SetLeft(element, x);
                    Canvas.SetTop(element, y);
                }
            }
            else
            {
                // Growing from a zero size gives no usable ratio, so positions are only clamped
                // here, not scaled. This happens only when an earlier non-zero size was recorded.
                if (e.PreviousSize.Width == 0 && e.PreviousSize.Height == 0)
                {
                    // If maximized, shift to last possible valid position in the gadget X and Y positions
                    if (dCanvasPreviousHeight > 0 && dCanvasPreviousWidth > 0)
                    {
                        foreach (UIElement element in ManualCanvas.Children)
                        {
                            // Width First
                            if (Canvas.GetLeft(element) >= e.NewSize.Width - 50)
                            {
                                Canvas.SetLeft(element, e.NewSize.Width - ((FrameworkElement)element).ActualWidth);
                            }
                            else if (Canvas.GetLeft(element) < -35)
                            {
                                Canvas.SetLeft(element, -35);
                            }

                            // Height Second
                            if (Canvas.GetTop(element) >= e.NewSize.Height - 50)
                            {
                                Canvas.SetTop(element, e.NewSize.Height - ((FrameworkElement)element).ActualHeight);
                            }
                            else if (Canvas.GetTop(element) <= 0)
                            {
                                Canvas.SetTop(element, 0);
                            }
                        }
                    }
                }
            }

            // Stores the size before this change, not the new one. After a shrink to zero these
            // fields still hold the last non-zero size, which lets the branch above run when the
            // canvas grows again.
            dCanvasPreviousHeight = e.PreviousSize.Height;
            dCanvasPreviousWidth = e.PreviousSize.Width;
        }

        private void UpdateGadgetsList()
        {
            _gadgetsList.Clear();

            // The list follows the dictionary's enumeration order and is rebuilt on every read of
            // GadgetsList.
            foreach (KeyValuePair<int, Holders> _d in mapKey2Holders)
            {
                _gadgetsList.Add(mapKey2Holders[_d.Key].ControlHolder);
            }

            // List<T> raises no change notifications, so the combo box has to be told to re-read
            // its items.
            this.cmbBringGadgetToFront.Items.Refresh();
        }

        /// <summary>
        /// When a new gadget is added to the canvas, the tool-tip should reflect this
        /// </summary>
        private void OnControlPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Shows the active gadget's banner, so renaming the selected gadget is reflected in
            // the combo box text.
            if (e.PropertyName == "TopBanner")
            {
                this.cmbBringGadgetToFront.Text = _activeGadget.Control.TopBanner;
            }
        }

        #endregion // Methods       
    }

    /// <summary>
    /// Class that holds unique key, control, type, button and properties
    /// </summary>
    public class Holders
    {
        // Unique key is generated to track control added
        public int UniqueKey { get; set; }

        // Type of control added in the Graphical canvas
        public enumControlType ControlType { get; private set; }

        internal BaseButton      AddControlButton { get; set; }
        private ControlHolder     controlHolder;
        private PropertiesHolder propertiesHolder;

        #region Properties
        public ControlHolder ControlHolder
        {
            get { return controlHolder; }
            private set { controlHolder = value; }
        }
        public PropertiesHolder PropertiesHolder
        {
            get { return propertiesHolder; }
            private set { propertiesHolder = value; }
        }

        #endregion // Properties

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nkey"></param>
        /// <param name="eCtrlType"></param>
        /// <param name="addControlButton"></param>
        /// <param name="control"></param>
        /// <param name="controlProperties"></param>
        public Holders(int nkey, enumControlType eCtrlType, BaseButton addControlButton, BaseControl control, BaseCtrlProperties controlProperties)
        {
            // The same key is stamped on the button, the ControlHolder and the PropertiesHolder.
            // GraphicsCanvas pairs a gadget with its panel by this key.
            UniqueKey = nkey;
            ControlType = eCtrlType;

            this.AddControlButton = addControlButton;
            AddControlButton.UniqueKey = nkey;
             
            this.controlHolder    = new ControlHolder(control);
            this.propertiesHolder = new PropertiesHolder(controlProperties);
            // Each change from the properties panel is delivered to both the control and its
            // holder.
            controlProperties.paramChangedDelegate += new ParamChangedDelegate(control.ParamChangedHandler);
            controlProperties.paramChangedDelegate += new ParamChangedDelegate(ControlHolder.ParamChangedHandler);
            ControlHolder.UniqueKey = nkey;
            PropertiesHolder.UniqueKey = nkey;
        }
    }

    /// <summary>
    /// Class that defines Top, Left, Right & Bottom positions of a Gadget
    /// defined onto a Graphical Canvas
    /// </summary>
    public class PosInCanvas
    {
        public double Top;
        public double Left;
        public double Right;
        public double Bottom;

        public PosInCanvas(double nTop, double nLeft, double nRight, double nBottom)
        {
            Top = nTop;
            Right = nRight;
            Left = nLeft;
            Bottom = nBottom;
        }
    }

    /// <summary>
    /// Class that is used by WPF decorator to launch custom gadget. Graphics Canvas
    /// brings up the Title when launching Add Control
    /// </summary>
    public class Loader
    {
        public double LaunchHeight { get; set; }
        public double LaunchWidth { get; set; }
        public string Title = "";

        public Loader()
        {
            // A new Loader starts at 125 x 125 with an empty title.
            LaunchHeight = 125;
            LaunchWidth = 125;
        }
    }

    /// <summary>
    /// Properties holder class to hold control and its properties
    /// </summary>
    public partial class PropertiesHolder : UserControl, IControlPropertiesHolder
    {
        #region Fields

        private enumControlType _eControlType;

        private BaseCtrlProperties _ControlProperties;


        // Default Uniquekey for the control added
        private int _nUniqueKey = -1;

        #endregion

        /// <param name="controlProperties"></param>
        public PropertiesHolder(BaseCtrlProperties controlProperties)
        {
            InitializeComponent();
            ControlProperties = controlProperties;

            // Bindings in the XAML resolve against this holder itself.
            this.DataContext = this;
        }

        #region Properties

        public BaseCtrlProperties ControlProperties
        {
            get
            {
                return _ControlProperties;
            }
            set
            {
                _ControlProperties = value;
                // Ensure gadget properties still display after change of selection in toolbar
                CenterGrid.Children.Clear();
                if (value != null)
                    CenterGrid.Children.Add(value);
            }
        }

        public enumControlType ControlType
        {
            get
            {
                return _eControlType;
            }
            set
            {
                _eControlType = value;
            }
        }

        public int UniqueKey
        {
            get
            {
                return _nUniqueKey;
            }
            set
            {
                _nUniqueKey = value;
            }
        }
        #endregion // Properties
    }

    /// <summary>
    /// Helper user control for instrument connection/edit dialogs, and system configuration dialog for instrument tab.
    /// </summary>
    public partial class InstrumentConnectionHelper : UserControl
    {
        public InstrumentConnectionHelper()
        {
            InitializeComponent();
        }

        // Play nice with keyboard navigation.
        private void ScrollViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken only when the click lands on the ScrollViewer itself, not on its
            // content, so the arrow keys can scroll it.
            if(e.Source is ScrollViewer)
                (e.Source as ScrollViewer).Focus();
        }
    }
}
