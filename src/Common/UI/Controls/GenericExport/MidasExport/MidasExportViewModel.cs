/*
 * View model for the MIDAS export dialog. It keeps a static table of MIDASMetadata name/value
 * rows, which addNewMetaField grows and deleteMetaField shrinks; GetMetaDataFields later turns
 * that table into JSON strings. Separately, it manages eight tag text slots: AddTag reveals the
 * next slot, and Change removes one by shifting the following visible slots down. Every button and
 * key action reaches these methods through a lazily created RelayCommand. handleExportToMidas
 * closes the view held in _MidasExportView and records that export was chosen, so that field must
 * be set before the export command runs.
 */
namespace Keysight.BenchVue.Common.UI.Controls.GenericExport.MidasExport
{
    using Keysight.BenchVue.Common.Services.MidasServices;
    using Keysight.BenchVue.Common.TypeSystem;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    ///     Implements the MIDAS export dialog view model.
    /// </summary>
    public class MidasExportViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Static and public, so every instance and every MIDASMetadata.MidasData1 see the same
        /// collection. Each constructor call replaces it, discarding rows held by an earlier view
        /// model.
        /// </summary>
        public static ObservableCollection<MIDASMetadata> _Table;
        /// <summary>
        /// Backing stores for text1 to text8, the eight tag slots. Slot 1 has no visibility field
        /// because vis1 is fixed to Visible.
        /// </summary>
        string Txt1 = "";
        string Txt2 = "";
        string Txt3 = "";
        string Txt4 = "";
        string Txt5 = "";
        string Txt6 = "";
        string Txt7 = "";
        string Txt8 = "";

        /// <summary>
        /// Visibility of slots 2 to 8, all starting Hidden. Change treats a slot as occupied only
        /// when its value is exactly Visible.
        /// </summary>
        Visibility Vis2 = Visibility.Hidden;
        Visibility Vis3 = Visibility.Hidden;
        Visibility Vis4 = Visibility.Hidden;
        Visibility Vis5 = Visibility.Hidden;
        Visibility Vis6 = Visibility.Hidden;
        Visibility Vis7 = Visibility.Hidden;
        Visibility Vis8 = Visibility.Hidden;

        /// <summary>
        /// Not assigned anywhere in this class. handleExportToMidas calls Close on it, so whoever
        /// shows the dialog must set it first.
        /// </summary>
        public MidasExportView _MidasExportView;
        /// <summary>
        /// Set to true only by handleExportToMidas, after the view is closed. It stays false if the
        /// dialog closes any other way.
        /// </summary>
        public bool _IsExportButtonClicked = false;
        private string _DataLogFileName;
        private bool _IsMetadataAdded = false;
        private string _Description;
        /// <summary>
        /// Pulsed to true and back to false by AddTag, so each Enter press produces a pair of
        /// change notifications.
        /// </summary>
        private bool _ChangeKeyboardFocus = false;
        /// <summary>
        /// The row that deleteMetaField removes; it is set through the SelectedResult binding.
        /// </summary>
        private MIDASMetadata m_selectedResult;
        #endregion

        /// <summary>
        /// Command instances are created on first access by their property getters and then reused,
        /// so bindings always get the same object.
        /// </summary>
        private ICommand _IsEnterPressed;
        private ICommand _RemoveTag;
        private ICommand _DeleteMetaField;
        private ICommand _MidasExportHelpClicked;
        private ICommand _AddMetaField;
        private ICommand _ExportToMidas;
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MidasExportViewModel" /> class.
        /// </summary>
        public MidasExportViewModel()
        {
            // Seeds one empty row. addNewMetaField reads the last row without a null check, and
            // deleteMetaField never removes below one row, so the table is never empty.
            _Table = new ObservableCollection<MIDASMetadata>();
            _Table.Add(new MIDASMetadata());
            // Replace removes ".hdf5" or ".HDF5" anywhere in the name, not only at the end; other
            // casings such as ".Hdf5" stay. For example, "run1.hdf5" becomes "run1".
            DataLogFileName = MIDASServices.ExportFileName.Replace(".hdf5", "").Replace(".HDF5", "");
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public void Init()
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the export name text.
        /// </summary>
        /// <value>The export name text.</value>
        public string ExportNameText => "Name: ";

        /// <summary>
        /// Unlike most setters here, this one notifies only when the value actually changes.
        /// </summary>
        public string DataLogFileName
        {
            get
            {
                return _DataLogFileName;
            }
            set
            {
                if (_DataLogFileName != value)
                {
                    _DataLogFileName = value;
                    this.RaiseChanged(() => this.DataLogFileName);
                }
            }
        }

        /// <summary>
        /// Notifies on every set, even when the value is unchanged.
        /// </summary>
        public bool IsMetadataAdded
        {
            get { return _IsMetadataAdded; }
            set
            {
                _IsMetadataAdded = value;
                this.RaiseChanged(() => this.IsMetadataAdded);
            }
        }


        /// <summary>
        /// Notifies on every set; the value is stored as given, with no trimming or null handling.
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                this.RaiseChanged(() => this.Description);
            }
        }


        /// <summary>
        /// Each setter notifies unconditionally. Change depends on this so that every shifted slot
        /// text refreshes its binding.
        /// </summary>
        public string text1 { get { return Txt1; } set { Txt1 = value; this.RaiseChanged(() => this.text1); } }
        public string text2 { get { return Txt2; } set { Txt2 = value; this.RaiseChanged(() => this.text2); } }
        public string text3 { get { return Txt3; } set { Txt3 = value; this.RaiseChanged(() => this.text3); } }
        public string text4 { get { return Txt4; } set { Txt4 = value; this.RaiseChanged(() => this.text4); } }
        public string text5 { get { return Txt5; } set { Txt5 = value; this.RaiseChanged(() => this.text5); } }
        public string text6 { get { return Txt6; } set { Txt6 = value; this.RaiseChanged(() => this.text6); } }
        public string text7 { get { return Txt7; } set { Txt7 = value; this.RaiseChanged(() => this.text7); } }
        public string text8 { get { return Txt8; } set { Txt8 = value; this.RaiseChanged(() => this.text8); } }


        /// <summary>
        /// Read-only and always Visible, so slot 1 is never hidden. Change clears later slots but
        /// can only overwrite text1, never hide it.
        /// </summary>
        public Visibility vis1 { get { return Visibility.Visible; } }
        public Visibility vis2 { get { return Vis2; } set { Vis2 = value; this.RaiseChanged(() => this.vis2); } }
        public Visibility vis3 { get { return Vis3; } set { Vis3 = value; this.RaiseChanged(() => this.vis3); } }
        public Visibility vis4 { get { return Vis4; } set { Vis4 = value; this.RaiseChanged(() => this.vis4); } }
        public Visibility vis5 { get { return Vis5; } set { Vis5 = value; this.RaiseChanged(() => this.vis5); } }
        public Visibility vis6 { get { return Vis6; } set { Vis6 = value; this.RaiseChanged(() => this.vis6); } }
        public Visibility vis7 { get { return Vis7; } set { Vis7 = value; this.RaiseChanged(() => this.vis7); } }
        public Visibility vis8 { get { return Vis8; } set { Vis8 = value; this.RaiseChanged(() => this.vis8); } }
        /// <summary>
        /// Notifies on every set, so assigning true and then false produces two notifications.
        /// </summary>
        public bool ChangeKeyboardFocus { get { return _ChangeKeyboardFocus; } set { _ChangeKeyboardFocus = value; this.RaiseChanged(() => this.ChangeKeyboardFocus); } }


        /// <summary>
        /// This method adds a  new meta field to manage the Meta data in the Export Midas feature
        /// </summary>
        public void addNewMetaField()
        {
            // LastOrDefault would give null on an empty table, so this relies on the constructor's
            // seed row and on deleteMetaField's minimum of one row.
            string propertyName = MidasData.LastOrDefault().PropertyName;
            string propertyValue = MidasData.LastOrDefault().PropertyValue;
            // A new row is added only when the last row has both a name and a value, so at most
            // one blank row can trail the table. For example, a last row of ("gain", "") adds
            // nothing, while ("gain", "5") appends an empty row.
            if ((!string.IsNullOrEmpty(propertyName)) && (!string.IsNullOrEmpty(propertyValue)))
            {
                _Table.Add(new MIDASMetadata());
            }

        }


        // Utility function to create a MIDASMetadata Collection
        public static ObservableCollection<MIDASMetadata> MidasData
        {
            
            // Returns the static table itself, so callers that mutate it affect every view model
            // and every row's MidasData1.
            get
            {
                return _Table;
            }
        }

        /// <summary>
        /// Notifies by string name through OnPropertyChanged, not through the expression-based
        /// RaiseChanged used elsewhere. Renaming the property requires updating that string.
        /// </summary>
        public MIDASMetadata SelectedResult
        {
            get
            {
                return m_selectedResult;
            }
            set
            {
                m_selectedResult = value;
                this.OnPropertyChanged("SelectedResult");
            }
        }

        /// <summary>
        /// Forwards the command parameter unchanged to AddTag. That parameter is expected to be the
        /// number, as text, of the slot where Enter was pressed.
        /// </summary>
        public ICommand IsEnterPressed
        {
            get
            {
                if (this._IsEnterPressed == null)
                {
                    _IsEnterPressed = new RelayCommand((param) =>
                    {
                        this.AddTag(param);
                    });
                }
                return this._IsEnterPressed;
            }
        }
        /// <summary>
        /// Forwards the command parameter, the number of the slot to remove, to Change.
        /// </summary>
        public ICommand RemoveTag
        {
            get
            {
                if (this._RemoveTag == null)
                {
                    _RemoveTag = new RelayCommand((param) =>
                    {
                        this.Change(param);
                    });
                }
                return this._RemoveTag;
            }
        }
        /// <summary>
        /// Ignores its parameter and always removes the current SelectedResult.
        /// </summary>
        public ICommand DeleteMetaField
        {
            get
            {
                if (this._DeleteMetaField == null)
                {
                    _DeleteMetaField = new RelayCommand((param) =>
                    {
                        this.deleteMetaField();
                    });
                }
                return this._DeleteMetaField;
            }
        }
        public void deleteMetaField()
        {
            // Keeps at least one row, which addNewMetaField needs. If the selection is null or not
            // in the table, Remove finds nothing and the table is unchanged.
            if (_Table.Count > 1)
            {
                _Table.Remove(m_selectedResult);
            }
        }

        /// <summary>
        /// A parameter of "n" for n from 1 to 7 reveals slot n+1. Any other value, including "8",
        /// only clears the focus flag. The parameter must not be null, since ToString is called on
        /// it.
        /// </summary>
        public void AddTag(object param)
        {
            switch (param.ToString())
            {
                case "1":
                    {
                        vis2 = Visibility.Visible;
                        // Each reveal pulses ChangeKeyboardFocus to true and then, after the
                        // switch, to false. For example, "3" sets vis4 to Visible, then
                        // ChangeKeyboardFocus goes true and back to false.
                        ChangeKeyboardFocus = true;
                        break;
                    }
                case "2":
                    {
                        vis3 = Visibility.Visible;
                        ChangeKeyboardFocus = true;
                        break;
                    }
                case "3":
                    {
                        vis4 = Visibility.Visible;
                        ChangeKeyboardFocus = true;
                        break;
                    }
                case "4":
                    {
                        vis5 = Visibility.Visible;
                        ChangeKeyboardFocus = true;
                        break;
                    }
                case "5":
                    {
                        vis6 = Visibility.Visible;
                        ChangeKeyboardFocus = true;
                        break;
                    }
                case "6":
                    {
                        vis7 = Visibility.Visible;
                        ChangeKeyboardFocus = true;
                        break;
                    }
                case "7":
                    {
                        vis8 = Visibility.Visible;
                        ChangeKeyboardFocus = true;
                        break;
                    }
                default:
                    {
                        ChangeKeyboardFocus = false;
                        break;
                    }
            }
            // Always resets the flag, so it is false after every call whichever branch ran.
            ChangeKeyboardFocus = false;
        }


        /// <summary>
        /// Removes slot n for a parameter "n". It walks the following slots while they are Visible,
        /// shifts each of their texts down by one, clears the last visible slot and hides it. This
        /// assumes slots are revealed in order, so the visible ones form an unbroken run. For
        /// example, with slots 1 to 4 holding "a", "b", "c", "d", Change("2") gives "a", "c", "d"
        /// and hides slot 4.
        /// </summary>
        public void Change(object param)
        {
            switch (param.ToString())
            {
                case "1":
                    {
                        // For slot 1, if slot 2 is hidden nothing changes, so text1 keeps its
                        // value. Otherwise slot 2 onward shift down by one.
                        if (vis2 == Visibility.Visible)
                        {
                            if (vis3 == Visibility.Visible)
                            {
                                if (vis4 == Visibility.Visible)
                                {
                                    if (vis5 == Visibility.Visible)
                                    {
                                        if (vis6 == Visibility.Visible)
                                        {
                                            if (vis7 == Visibility.Visible)
                                            {
                                                // All eight slots are visible here, so every text
                                                // moves down one position and slot 8 becomes the
                                                // empty, hidden one.
                                                if (vis8 == Visibility.Visible)
                                                {
                                                    text1 = text2;
                                                    text2 = text3;
                                                    text3 = text4;
                                                    text4 = text5;
                                                    text5 = text6;
                                                    text6 = text7;
                                                    text7 = text8;
                                                    text8 = "";
                                                    vis8 = Visibility.Hidden;
                                                }
                                                else
                                                {
                                                    text1 = text2;
                                                    text2 = text3;
                                                    text3 = text4;
                                                    text4 = text5;
                                                    text5 = text6;
                                                    text6 = text7;
                                                    text7 = "";
                                                    vis7 = Visibility.Hidden;
                                                }
                                            }
                                            else
                                            {
                                                text1 = text2;
                                                text2 = text3;
                                                text3 = text4;
                                                text4 = text5;
                                                text5 = text6;
                                                text6 = "";
                                                vis6 = Visibility.Hidden;
                                            }
                                        }
                                        else
                                        {
                                            text1 = text2;
                                            text2 = text3;
                                            text3 = text4;
                                            text4 = text5;
                                            text5 = "";
                                            vis5 = Visibility.Hidden;
                                        }
                                    }
                                    else
                                    {
                                        text1 = text2;
                                        text2 = text3;
                                        text3 = text4;
                                        text4 = "";
                                        vis4 = Visibility.Hidden;
                                    }
                                }
                                else
                                {
                                    text1 = text2;
                                    text2 = text3;
                                    text3 = "";
                                    vis3 = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                // Only slots 1 and 2 were visible, so slot 2's text moves into
                                // slot 1 and slot 2 is cleared and hidden.
                                text1 = text2;
                                text2 = "";
                                vis2 = Visibility.Hidden;
                            }

                        }

                        break;
                    }

                case "2":
                    {
                        // From slot 2 onward, the removed slot itself is cleared and hidden when
                        // the slot after it is hidden. Otherwise the later texts shift into it and
                        // the last visible slot is hidden.
                        if (vis3 == Visibility.Visible)
                        {
                            if (vis4 == Visibility.Visible)
                            {
                                if (vis5 == Visibility.Visible)
                                {
                                    if (vis6 == Visibility.Visible)
                                    {
                                        if (vis7 == Visibility.Visible)
                                        {
                                            if (vis8 == Visibility.Visible)
                                            {
                                                text2 = text3;
                                                text3 = text4;
                                                text4 = text5;
                                                text5 = text6;
                                                text6 = text7;
                                                text7 = text8;
                                                text8 = "";
                                                vis8 = Visibility.Hidden;
                                            }
                                            else
                                            {
                                                text2 = text3;
                                                text3 = text4;
                                                text4 = text5;
                                                text5 = text6;
                                                text6 = text7;
                                                text7 = "";
                                                vis7 = Visibility.Hidden;
                                            }
                                        }
                                        else
                                        {
                                            text2 = text3;
                                            text3 = text4;
                                            text4 = text5;
                                            text5 = text6;
                                            text6 = "";
                                            vis6 = Visibility.Hidden;
                                        }
                                    }
                                    else
                                    {
                                        text2 = text3;
                                        text3 = text4;
                                        text4 = text5;
                                        text5 = "";
                                        vis5 = Visibility.Hidden;
                                    }
                                }
                                else
                                {
                                    text2 = text3;
                                    text3 = text4;
                                    text4 = "";
                                    vis4 = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                text2 = text3;
                                text3 = "";
                                vis3 = Visibility.Hidden;
                            }

                        }
                        else
                        {
                            // Slot 2 was the last visible slot, so it is emptied and hidden
                            // without any shift.
                            text2 = "";
                            vis2 = Visibility.Hidden;
                        }

                        break;
                    }
                case "3":
                    {
                        // Same pattern starting at slot 3: the nesting checks slots 4 to 8 in
                        // order to find the end of the visible run.
                        if (vis4 == Visibility.Visible)
                        {
                            if (vis5 == Visibility.Visible)
                            {
                                if (vis6 == Visibility.Visible)
                                {
                                    if (vis7 == Visibility.Visible)
                                    {
                                        if (vis8 == Visibility.Visible)
                                        {
                                            text3 = text4;
                                            text4 = text5;
                                            text5 = text6;
                                            text6 = text7;
                                            text7 = text8;
                                            text8 = "";
                                            vis8 = Visibility.Hidden;
                                        }
                                        else
                                        {
                                            text3 = text4;
                                            text4 = text5;
                                            text5 = text6;
                                            text6 = text7;
                                            text7 = "";
                                            vis7 = Visibility.Hidden;
                                        }
                                    }
                                    else
                                    {
                                        text3 = text4;
                                        text4 = text5;
                                        text5 = text6;
                                        text6 = "";
                                        vis6 = Visibility.Hidden;
                                    }
                                }
                                else
                                {
                                    text3 = text4;
                                    text4 = text5;
                                    text5 = "";
                                    vis5 = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                text3 = text4;
                                text4 = "";
                                vis4 = Visibility.Hidden;
                            }

                        }
                        else
                        {
                            text3 = "";
                            vis3 = Visibility.Hidden;
                        }
                        break;
                    }
                case "4":
                    {
                        // Same pattern starting at slot 4. For example, with slots 1 to 6 visible,
                        // texts 5 and 6 move to 4 and 5, and slot 6 is cleared and hidden.
                        if (vis5 == Visibility.Visible)
                        {
                            if (vis6 == Visibility.Visible)
                            {
                                if (vis7 == Visibility.Visible)
                                {
                                    if (vis8 == Visibility.Visible)
                                    {
                                        text4 = text5;
                                        text5 = text6;
                                        text6 = text7;
                                        text7 = text8;
                                        text8 = "";
                                        vis8 = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        text4 = text5;
                                        text5 = text6;
                                        text6 = text7;
                                        text7 = "";
                                        vis7 = Visibility.Hidden;
                                    }
                                }
                                else
                                {
                                    text4 = text5;
                                    text5 = text6;
                                    text6 = "";
                                    vis6 = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                text4 = text5;
                                text5 = "";
                                vis5 = Visibility.Hidden;
                            }

                        }
                        else
                        {
                            text4 = "";
                            vis4 = Visibility.Hidden;
                        }
                        break;
                    }
                case "5":
                    {
                        // Same pattern starting at slot 5, checking slots 6 to 8.
                        if (vis6 == Visibility.Visible)
                        {
                            if (vis7 == Visibility.Visible)
                            {
                                if (vis8 == Visibility.Visible)
                                {
                                    text5 = text6;
                                    text6 = text7;
                                    text7 = text8;
                                    text8 = "";
                                    vis8 = Visibility.Hidden;
                                }
                                else
                                {
                                    text5 = text6;
                                    text6 = text7;
                                    text7 = "";
                                    vis7 = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                text5 = text6;
                                text6 = "";
                                vis6 = Visibility.Hidden;
                            }

                        }
                        else
                        {
                            text5 = "";
                            vis5 = Visibility.Hidden;
                        }
                        break;
                    }
                case "6":
                    {
                        // Same pattern starting at slot 6, checking slots 7 and 8.
                        if (vis7 == Visibility.Visible)
                        {
                            if (vis8 == Visibility.Visible)
                            {
                                text6 = text7;
                                text7 = text8;
                                text8 = "";
                                vis8 = Visibility.Hidden;
                            }
                            else
                            {
                                text6 = text7;
                                text7 = "";
                                vis7 = Visibility.Hidden;
                            }

                        }
                        else
                        {
                            text6 = "";
                            vis6 = Visibility.Hidden;
                        }

                        break;
                    }
                case "7":
                    {
                        // Slot 8 is the only slot after 7, so its text moves into slot 7 when it
                        // is visible; otherwise slot 7 itself is cleared and hidden.
                        if (vis8 == Visibility.Visible)
                        {
                            text7 = text8;
                            text8 = "";
                            vis8 = Visibility.Hidden;

                        }
                        else
                        {
                            text7 = "";
                            vis7 = Visibility.Hidden;
                        }
                        break;
                    }
                case "8":
                    {
                        // Slot 8 has no slot after it, so it is simply cleared and hidden. A
                        // parameter matching no case leaves every slot untouched.
                        if (vis8 == Visibility.Visible)
                        {
                            text8 = "";
                            vis8 = Visibility.Hidden;
                        }
                        break;
                    }
            }

        }


        /// <summary>
        /// Produces one JSON object string per row, in table order, including any trailing blank
        /// row. For example, a row ("gain", "5") yields {"key":"gain","value":"5"}, and an empty
        /// row yields {"key":"","value":""}.
        /// </summary>
        public List<string> GetMetaDataFields()
        {
            var list = new List<string>();
            foreach (var meta in _Table)
            {
                // Key and value are inserted as JSON string content, between the quotes.
                list.Add("{\"key\":\"" + EscapeJson(meta.PropertyName) + "\",\"value\":\"" + EscapeJson(meta.PropertyValue) + "\"}");
            }
            return list;
        }

        private static string EscapeJson(string text)
        {
            if (text == null)
            {
                return "";
            }
            var sb = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Method to close the dialog window on click of remove/export button
        /// </summary>
        public void handleExportToMidas()
        {
            // The view is closed before the flag is set, so code reacting to the close still sees
            // _IsExportButtonClicked as false at that point.
            _MidasExportView.Close();
            _IsExportButtonClicked = true;
        }
        public void openExportMidasHelpFile()
        {
        }

        /// <summary>
        /// Wraps openExportMidasHelpFile and ignores the command parameter.
        /// </summary>
        public ICommand MidasExportHelpClicked
        {
            get
            {
                if (this._MidasExportHelpClicked == null)
                {
                    _MidasExportHelpClicked = new RelayCommand((param) =>
                    {
                        this.openExportMidasHelpFile();
                    });
                }
                return this._MidasExportHelpClicked;
            }
        }

        /// <summary>
        /// Wraps addNewMetaField, so a new row appears only when the last row is fully filled in.
        /// </summary>
        public ICommand AddMetaField
        {
            get
            {
                if (this._AddMetaField == null)
                {
                    _AddMetaField = new RelayCommand((param) =>
                    {
                        this.addNewMetaField();
                    });
                }
                return this._AddMetaField;
            }
        }
        /// <summary>
        /// Wraps handleExportToMidas. Invoking it before _MidasExportView is assigned fails at the
        /// Close call.
        /// </summary>
        public ICommand ExportToMidas
        {
            get
            {
                if (this._ExportToMidas == null)
                {
                    _ExportToMidas = new RelayCommand((param) =>
                   {
                       this.handleExportToMidas();
                   });
                }
                return this._ExportToMidas;
            }
        }

        #endregion
    }
}
