/*
 * Backs an export dialog. It loads an AppExportContext's ExportPreferences and a
 * GenericExportDialogSettings into bindable properties, lets the user edit them through relay
 * commands and file dialogs, and writes them back only when OKCommand runs. The target name comes
 * from a FilenameModel wrapped by a FilenameViewModel. Its events, the Browse command and column
 * toggles all route through GenerateUniqueName and CheckOverwriteVisibility, which probe the disk
 * to pick a free test number and to show or hide the overwrite checkbox. FileExtension and Filter
 * derive the suffix from the export target and image format, and so feed every path the class
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.ErrorManager;
using Brushes = System.Windows.Media.Brushes;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBox = System.Windows.Controls.TextBox;


namespace Keysight.BenchVue.Common.UI.Controls
{
   /// <summary>
   /// View model for the export dialog. All user-facing text comes from _rm lookups, and most
   /// setters raise a change notification through RaiseChanged so that bound controls re-read the
   /// value.
   /// </summary>
   public class GenericExportDlgViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of every label, tooltip and warning string; assigned once in the constructor.
        /// </summary>
        private IStringProvider _rm;
        /// <summary>
        /// Shared export context. Its ExportPreferences are read in InitDialog and written only in
        /// OkClickHandler, so dialog edits reach it only if OK runs.
        /// </summary>
        private AppExportContext _oExportContext;
        /// <summary>
        /// Dialog-specific switches and filename options. Never null after construction, because a
        /// default instance replaces a null argument.
        /// </summary>
        private GenericExportDialogSettings _oDlgSettings;
        private ICommand oKCommand;
        private ICommand browseCommand;
        private ICommand _RemoveAppendToDocPath;
        private ICommand handleAppendToDocBrowseDialog;
        private ICommand _appendToDocPathClickCommand;
        private ICommand pathClickCommand;
        private ICommand _HelpClicked;
        private ICommand selectColumnCommand;
        private bool _IsDirectoryExport = false;
        /// <summary>
        /// Per-column export choices. Null means no column selection, which makes CanSelectColumns
        /// false and OkEnabled always true. This is the caller's own dictionary, and
        /// OnSelectColumnCommand mutates it in place.
        /// </summary>
        private Dictionary<SequenceColumns, bool> _ColumnsToExport = null;
        private string columnSeperatorSelectedValue;
        private string[] columnSeperatorValues;
        /// <summary>
        /// Maximum number of captures one Export All range may span. It is a plain field, so
        /// changing it raises no notification and does not re-clamp the current range.
        /// </summary>
        public int ExportAllCaptureLimit;
        private int _nExportAllFromIndex;
        private int _nExportAllFromIndexMax;
        private int _nExportAllFromIndexMin;
        private int _nExportAllToIndex;
        private int _nExportAllToIndexMax;
        private int _nExportAllToIndexMin;
        private BenchInteropExportTargets _oExportTarget;
        private bool _bIsExportAllEnabled;
        private bool _bIsIncludeSetUpInfo;
        private bool _bIsIncludeAlarms;
        private long _nNumberOfChannels;
        private long _nTotalPoints;
        private Dictionary<string, object> _traceSummeryKeyValuePair;
        private bool _isSaveNotes;
        private bool _saveScopeConfiguration;
        private bool _appendToDoc;
        private string _appendToDocPath;
        private ObservableCollection<string> imageFileTypes;
        private ImageFormat _SelectedFileType;
        private string _strExportPath;
        private bool _isOverWriteCheckBoxChecked;
        private bool _overWriteCheckBoxVisibility;
        private bool _isAppendToDocBrowseEnable;
        private Visibility _isReadOnlyWarning;
        private FilenameViewModel _ScreenExportFilenameManager;
        private FilenameModel _ExportFilename;
        private string _readOnlyWarning;

        /// <summary>
        /// Builds the state in a fixed order: settings and strings, separator list, filename model
        /// and view model, column map, image formats, then InitDialog. _ColumnsToExport is assigned
        /// before SelectedImageFileType because that setter calls CheckOverwriteVisibility, which
        /// reads IsDirectoryExport and so the column map.
        /// </summary>
        public GenericExportDlgViewModel(AppExportContext oCxt, GenericExportDialogSettings oDlgSettings = null, Dictionary<SequenceColumns, bool> columnsToExport = null)
        {
            if (oDlgSettings == null)
                oDlgSettings = new GenericExportDialogSettings();
            this._oDlgSettings = oDlgSettings;
            this._oExportContext = oCxt;
            _rm = CommonStringProvider.Instance.AppStringProvider;
            OverWriteCheckBoxVisibility = false;
            // The array has exactly three slots. enumExportColumnSep must therefore have at most
            // three values: a fourth makes SetValue throw IndexOutOfRangeException, and fewer
            // leave null entries.
            this.columnSeperatorValues = new string[3];
            int indexCounter = 0;
            foreach (object enumValue in Enum.GetValues(typeof (enumExportColumnSep)))
            {
                this.columnSeperatorValues.SetValue(EnumHelper.GetEnumText((Enum) enumValue, CommonStringProvider.Instance.AppStringProvider), indexCounter);
                ++indexCounter;
            }
            // This first read of ExportFilename creates the FilenameModel from the dialog settings
            // and hooks its renumber event. The view model's event is hooked next, so filename
            // edits re-run the overwrite check.
            ScreenExportFilenameManager = new FilenameViewModel(ExportFilename);
            ScreenExportFilenameManager.ExplicitNotifyChanged += FilenameViewModel_ExplicitNotifyChanged;
            _ColumnsToExport = columnsToExport;
            ObservableCollection<string> fileFormates = new ObservableCollection<string>();
            // The list shows upper-case names such as PNG, while SelectedImageFileType holds the
            // ImageFormat object itself; Png is the initial choice.
            fileFormates.Add(ImageFormat.Png.ToString().ToUpper());
            fileFormates.Add(ImageFormat.Jpeg.ToString().ToUpper());
            fileFormates.Add(ImageFormat.Bmp.ToString().ToUpper());
            this.SelectedImageFileType = ImageFormat.Png;
            ImageFileTypes = fileFormates;
            // Append-to-document browsing depends on Word being installed; AppendToWordToolTip
            // switches its text on the same flag.
            IsAppendToDocBrowseEnable = Utility.IsMSOfficeWordInstalled();
            InitDialog();
            // ColumnsToExport and CanSelectColumns are getter-only with no setter to notify, so
            // they are announced here once the column map is in place.
            this.RaiseChanged(() => ColumnsToExport);
            this.RaiseChanged(() => CanSelectColumns);
        }

        /// <summary>
        /// Copies saved preferences and dialog settings into the bindable properties, then settles
        /// the file name and overwrite state. ExportTarget is assigned before
        /// ColumnSeperatorSelectedValue because that setter decides CSV handling from
        /// _oExportTarget. ExportAllFromIndex runs before ExportAllToIndex: the From setter may
        /// adjust the To value, and the saved To value then replaces that adjustment. During
        /// construction ExportAllEndIndex and ExportAllCaptureLimit still hold 0, so the To-range
        /// limits computed here use those zeros.
        /// </summary>
        void InitDialog()
        {
            ExportTarget = _oExportContext.ExportPreferences.ExportTarget;
            ColumnSeperatorSelectedValue = _oExportContext.ExportPreferences.ColumnSeparator;
            IsIncludeSetUpInfo = _oExportContext.ExportPreferences.IsIncludeSetupInfo;
            ExportDirectoryPath = _oExportContext.ExportPreferences.ExportDirectoryPath;
            IsScreenshotExportForScope = _oDlgSettings.IsScreenshotExportForScope;
            // The path setter clears AppendToDoc for an empty or read-only path, but the next line
            // assigns the saved flag, so the saved value is what AppendToDoc ends up holding.
            AppendToDocPath = _oExportContext.ExportPreferences.AppendToDocPath;
            AppendToDoc = _oExportContext.ExportPreferences.AppendToDoc;
            IsIncludeAlarms = _oExportContext.ExportPreferences.IsIncludeAlarms;
            IsIncludeAlarmsVisible = _oDlgSettings.IsIncludeAlarmsVisible;
            IsExportAllEnabled = _oExportContext.ExportPreferences.IsExportAllEnabled;
            ExportAllFromIndex = _oExportContext.ExportPreferences.ExportAllFromIndex;
            ExportAllToIndex = _oExportContext.ExportPreferences.ExportAllToIndex;
            IsExportAllVisible = _oDlgSettings.IsExportAllVisible;
            TraceSummeryKeyValuePair = _oDlgSettings.TraceSummeryKeyValuePair;
            IsTraceSummaryVisible = _oDlgSettings.IsTraceSummaryVisible;
            IsExportOptionsVisible = _oDlgSettings.IsExportOptionsVisible;
            IsIncludeSetupChkBxVisible = _oDlgSettings.IsIncludeSetupChkBxVisible;
            IsImageFormatVisible = _oDlgSettings.IsImageFormatVisible;
            // The unique name is chosen first, so the overwrite check below tests the name that
            // will actually be used.
            GenerateUniqueName();
            CheckOverwriteVisibility();
        }


        #region Commands

        /// <summary>
        /// Commits the dialog. It copies every editable value into the shared ExportPreferences,
        /// including the composed FullFileName and the overwrite choice. It also stores the
        /// filename options in the dialog settings, which the lazily created FilenameModel reads
        /// the next time these settings seed a dialog. ExportTarget is not written back, because it
        /// only ever comes from the preferences.
        /// </summary>
        private void OkClickHandler()
        {
            _oExportContext.ExportPreferences.ColumnSeparator = this.columnSeperatorSelectedValue;
            _oExportContext.ExportPreferences.ExportDirectoryPath = this.ExportDirectoryPath;
            // FullFileName reads ExportFilename, whose getter also refreshes
            // OverWriteCheckBoxVisibility as a side effect.
            _oExportContext.ExportPreferences.FileNameWithPath = this.FullFileName;
            _oExportContext.ExportPreferences.IsIncludeSetupInfo = this.IsIncludeSetUpInfo;
            _oExportContext.ExportPreferences.IsOverwriteFile = this.IsOverWriteCheckBoxChecked;
            _oExportContext.ExportPreferences.ImageFileType = this.SelectedImageFileType;
            _oExportContext.ExportPreferences.IsIncludeAlarms = this.IsIncludeAlarms;
            _oExportContext.ExportPreferences.AppendToDocPath = this.AppendToDocPath;
            _oExportContext.ExportPreferences.AppendToDoc = this.AppendToDoc;
            _oExportContext.ExportPreferences.IsExportAllEnabled = this.IsExportAllEnabled;
            _oExportContext.ExportPreferences.ExportAllFromIndex = this.ExportAllFromIndex;
            _oExportContext.ExportPreferences.ExportAllToIndex = this.ExportAllToIndex;
            _oDlgSettings.bIncludeDate = this.ExportFilename.IncludeDate;
            _oDlgSettings.bIncludeTestNumber = this.ExportFilename.IncludeTestNumber;
            _oDlgSettings.bIncludeTime = this.ExportFilename.IncludeTime;
            _oDlgSettings.TestName = this.ExportFilename.TestName;
        }

        /// <summary>
        /// Each command is created on first read and cached, so every binding to the property gets
        /// the same RelayCommand instance.
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                if (oKCommand == null)
                {
                    oKCommand = new RelayCommand(param => this.OkClickHandler()
                                                 );
                }
                return oKCommand;
            }
        }

        /// <summary>
        /// True when no column map is in use. Otherwise it is true only if at least one column is
        /// checked, so an empty map or an all-false map disables OK. OnSelectColumnCommand raises
        /// its change after each toggle.
        /// </summary>
        public bool OkEnabled
        {
            get
            {
                if (_ColumnsToExport == null)
                    return true;

                foreach (bool b in _ColumnsToExport.Values)
                {
                    if (b)
                        return true;
                }
                return false;
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                if (browseCommand == null)
                {
                    browseCommand = new RelayCommand(param => this.HandleBrowseCommand(param)
                                                     );
                }
                return browseCommand;
            }
        }

        public ICommand RemoveAppendToDocPath
        {
            get
            {
                if (_RemoveAppendToDocPath == null)
                {
                    _RemoveAppendToDocPath = new RelayCommand(param => this.HandleRemoveAppendToDocPath()
                                                     );
                }
                return _RemoveAppendToDocPath;
            }
        }

        /// <summary>
        /// AppendToDoc is cleared here, and assigning the empty path makes the AppendToDocPath
        /// setter clear it again and hide the read-only warning.
        /// </summary>
        private void HandleRemoveAppendToDocPath()
        {
            AppendToDoc = false;
            AppendToDocPath = string.Empty;
        }
        
        /// <summary>
        /// Lets the user pick a save location, then splits the chosen path into directory and bare
        /// name. The test number restarts from 0 and the name is recompiled, after which
        /// GenerateUniqueName moves the number past existing files. For example, picking
        /// C:\Data\Run.csv sets ExportDirectoryPath to C:\Data and TestName to Run. Any extension
        /// typed by the user is dropped, because FileExtension is appended whenever the path is
        /// composed.
        /// </summary>
        private void HandleBrowseCommand(object param)
        {
            using (SaveFileDialog ofd = new SaveFileDialog())
            {
                ofd.InitialDirectory = ExportDirectoryPath;
                // DefaultExt and Filter both follow the current export target, so the dialog
                // offers only the matching file type.
                ofd.DefaultExt = FileExtension;
                ofd.Filter = this.Filter;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string strTmpFileName = ofd.FileName.Trim();
                    if (strTmpFileName != string.Empty)
                    {
                        this.ExportDirectoryPath = System.IO.Path.GetDirectoryName(strTmpFileName);
                        this.ExportFilename.LastTestNumber = 0;
                        this.ExportFilename.TestName = System.IO.Path.GetFileNameWithoutExtension(strTmpFileName);
                        this.ExportFilename.CompileFilename(true);
                        GenerateUniqueName();

                    }
                }

                // Runs even when the dialog is cancelled, so the overwrite checkbox is
                // re-evaluated either way.
                CheckOverwriteVisibility();
            }
        }

        public ICommand HandleAppendToDocBrowseDialog
        {
            get
            {
                if (handleAppendToDocBrowseDialog == null)
                {
                    handleAppendToDocBrowseDialog = new RelayCommand(param => this.HandleAppendToDocBrowseDialogCommand()
                                                     );
                }
                return handleAppendToDocBrowseDialog;
            }
        }

        /// <summary>
        /// Picks an existing Word document for the append option, starting the dialog from the
        /// currently chosen path.
        /// </summary>
        private void HandleAppendToDocBrowseDialogCommand()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.InitialDirectory = this.AppendToDocPath;
                ofd.DefaultExt = FileExtension;
                ofd.Filter = "MS Word (*.doc, *.docx) | *.doc; *.docx";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string strTmpFileName = ofd.FileName.Trim();
                    if (strTmpFileName != string.Empty)
                    {
                        AppendToDocPath = strTmpFileName;
                        // The AppendToDocPath setter nulls the path for a read-only file, so this
                        // check turns AppendToDoc on only when the setter kept the path.
                        if (!string.IsNullOrEmpty(AppendToDocPath))
                        {
                            AppendToDoc = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a filter of the form (*ext) | *ext; for ".csv" it yields (*.csv) | *.csv.
        /// </summary>
        private string GetFilterForSaveDialog(string fileExtension)
        {
            return "(*" + fileExtension + ") | " + "*" + fileExtension;
        }

        public ICommand AppendToDocPathClickCommand
        {
            get
            {
                if (_appendToDocPathClickCommand == null)
                {
                    _appendToDocPathClickCommand = new RelayCommand(param => this.HandleAppendToDocPathClickCommand()
                                                     );
                }
                return _appendToDocPathClickCommand;
            }
        }

        /// <summary>
        /// Passes the chosen document path to explorer.exe, quoted so that spaces stay in one
        /// argument. Nothing happens when no document is chosen.
        /// </summary>
        private void HandleAppendToDocPathClickCommand()
        {
            if (!string.IsNullOrEmpty(AppendToDocPath))
            {
                Process.Start("explorer.exe", "\"" + AppendToDocPath + "\"");
            }
        }

        public ICommand PathClickCommand
        {
            get
            {
                if (pathClickCommand == null)
                {
                    pathClickCommand = new RelayCommand(param => this.HandlePathClickCommand()
                                                     );
                }
                return pathClickCommand;
            }
        }

        /// <summary>
        /// Opens Explorer on the export directory; the quotes keep a path with spaces as one
        /// argument.
        /// </summary>
        private void HandlePathClickCommand()
        {
            Process.Start("explorer.exe", "\"" + ExportDirectoryPath + "\"");
        }

        public ICommand HelpClicked
        {
            get
            {
                if (_HelpClicked == null)
                {
                    _HelpClicked = new RelayCommand(param => this.HandleHelpClickedCommand()
                                                     );
                }
                return _HelpClicked;
            }
        }

        /// <summary>
        /// Shows the export settings page of the help file.
        /// </summary>
        public void HandleHelpClickedCommand()
        {
            HelpFileExtractor.ShowHelpFile("/GUI/Export/Export%20Settings.htm", false, "");
        }

        public ICommand SelectColumnCommand
        {
            get
            {
                if (selectColumnCommand == null)
                {
                    selectColumnCommand = new RelayCommand(param => this.OnSelectColumnCommand(param)
                                                     );
                }
                return selectColumnCommand;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// True when at least one checked column has IsDirectoryExport set. In that case the naming
        /// and overwrite checks test for a folder named FullFileNameWithoutExtension instead of a
        /// file. For example, a directory column set to false plus a file column set to true yields
        /// false. The backing field is rewritten on every read, so it mirrors the last evaluation.
        /// </summary>
        public bool IsDirectoryExport
        {
            get
            {
                _IsDirectoryExport = false;
                if (_ColumnsToExport == null)
                    return _IsDirectoryExport;

                foreach (SequenceColumns seqCol in _ColumnsToExport.Keys)
                {
                    if (seqCol.IsDirectoryExport && _ColumnsToExport[seqCol])
                    {
                        _IsDirectoryExport = true;
                        break;
                    }
                }
                return _IsDirectoryExport;
            }
        }
        /// <summary>
        /// Returns the dictionary the caller passed in, so the caller sees toggles made in the
        /// dialog even without OK.
        /// </summary>
        public Dictionary<SequenceColumns, bool> ColumnsToExport
        {
            get
            {
                return _ColumnsToExport;
            }
        }
        /// <summary>
        /// Handles a column checkbox click. The parameter must be the CheckBox itself with its
        /// SequenceColumns in Tag, and _ColumnsToExport must be non-null. After storing the new
        /// state it refreshes the file-or-directory label, the unique name, the overwrite state and
        /// OkEnabled, because checking a directory-type column can switch IsDirectoryExport.
        /// </summary>
        private void OnSelectColumnCommand(object obj)
        {
            System.Windows.Controls.CheckBox chbx = (System.Windows.Controls.CheckBox)obj;
            SequenceColumns col = (SequenceColumns)chbx.Tag;
            // Casting a null IsChecked, which an indeterminate three-state box reports, to bool
            // throws InvalidOperationException, so only two-state boxes work here.
            bool IsChecked = (bool)chbx.IsChecked;
            _ColumnsToExport[col] = IsChecked;
            this.RaiseChanged(() => LBL_ExportFileName);
            GenerateUniqueName();
            CheckOverwriteVisibility();
            this.RaiseChanged(() => OkEnabled);
        }

        /// <summary>
        /// Column checkboxes are offered only when a column map was supplied to the constructor.
        /// </summary>
        public bool CanSelectColumns
        {
            get
            {
                if (_ColumnsToExport == null)
                    return false;
                return true;
            }
        }

        public string ToolTipCheckBox
        {
            get { return _rm.GetString("TT_ExportNotSupported"); }
        }

        public AppExportContext ExportContextObj
        {
            get
            {
                return this._oExportContext;
            }
        }

        public GenericExportDialogSettings DlgSettingsObj
        {
            get
            {
                return this._oDlgSettings;
            }
        }

        /// <summary>
        /// The column separator may not equal the current culture's decimal separator. For CSV the
        /// clash is refused: a notification is posted and the stored value stays as it was, while
        /// the change event still fires. For any other target, a semicolon is stored instead. For
        /// example, under a culture with a comma as decimal separator, choosing a comma for Excel
        /// stores a semicolon.
        /// </summary>
        public string ColumnSeperatorSelectedValue
        {
            get { return this.columnSeperatorSelectedValue; }
            set
            {
                if (this.columnSeperatorSelectedValue != value)
                {
                    if (value == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    {
                        if (_oExportTarget == BenchInteropExportTargets.CSV)
                        {

                            string strText = _rm.GetString("DataExportDecimalAndColumnSepCannotBeSame");
                            NotificationMessageModel model = new NotificationMessageModel("CmbColSeparatorErrorAnchorTag",
                                                                                CommonErrorSeverity.Message, strText);
                            CommonUIErrorManager.Instance.AddNotification(model);
                            
                        }
                        else
                        {
                            this.columnSeperatorSelectedValue = ";";
                        }
                    }
                    else
                    {
                        this.columnSeperatorSelectedValue = value;
                    }
                    this.RaiseChanged(() => ColumnSeperatorSelectedValue);
                }
            }
        }

        public string[] ColumnSeperatorValues
        {
            get { return this.columnSeperatorValues; }
        }

        /// <summary>
        /// Highest capture index available. ExportAllFromIndex uses it to cap ExportAllToIndexMax,
        /// but setting it alone re-clamps nothing.
        /// </summary>
        public int ExportAllEndIndex { get; set; }

        /// <summary>
        /// Setting the start index recomputes the allowed end range and pulls the current end index
        /// into it. The range starts at the new start and spans at most ExportAllCaptureLimit
        /// captures, capped by ExportAllEndIndex. With a limit of 100 and ExportAllEndIndex 500,
        /// start 10 allows ends 10 to 109: an end of 5 becomes 10, and an end of 200 becomes 109.
        /// Start 450 allows 450 to 500, since 549 would pass 500.
        /// </summary>
        public int ExportAllFromIndex
        {
            get
            {
                return _nExportAllFromIndex;
            }
            set
            {
                // Initialize the min value of the 'end' control to the start value that the user just set.
                ExportAllToIndexMin = value;
                
                // There may be more captures available than what we allow to save at one time.
                // If that's the case, limit the max 'end' index.
                if (ExportAllEndIndex < value + ExportAllCaptureLimit - 1)
                {
                    // Taken when fewer captures remain after the start than the limit allows.
                    ExportAllToIndexMax = ExportAllEndIndex;
                }
                else
                {
                    ExportAllToIndexMax = value + ExportAllCaptureLimit - 1;
                }
                
                // The field is stored before the end index is clamped, so the Excel warning raised
                // by the ExportAllToIndex setter is computed with the new start.
                _nExportAllFromIndex = value;

                // Keep the 'end at' value within the range allowed by the new 'start at' value.
                if (ExportAllToIndex < value)
                {
                    ExportAllToIndex = value;
                }
                else if (ExportAllToIndex > value + ExportAllCaptureLimit - 1)
                {
                    ExportAllToIndex = ExportAllToIndexMax;
                }
                this.RaiseChanged(() => ExportAllFromIndex);
                // The Excel size warning depends on both indexes, so it is refreshed whenever
                // either one changes.
                this.RaiseChanged(() => ExportSizeWarningForExcelVisible);
            }
        }

        public int ExportAllFromIndexMax
        {
            get
            {
                return _nExportAllFromIndexMax;
            }
            set
            {
                _nExportAllFromIndexMax = value;
                this.RaiseChanged(() => ExportAllFromIndexMax);
            }
        }

        public int ExportAllFromIndexMin
        {
            get
            {
                return _nExportAllFromIndexMin;
            }
            set
            {
                _nExportAllFromIndexMin = value;
                this.RaiseChanged(() => ExportAllFromIndexMin);

            }
        }

        /// <summary>
        /// Stored as given. Range clamping happens only in the ExportAllFromIndex setter.
        /// </summary>
        public int ExportAllToIndex
        {
            get
            {
                return _nExportAllToIndex;
            }
            set
            {
                _nExportAllToIndex = value;
                this.RaiseChanged(() => ExportAllToIndex);
                this.RaiseChanged(() => ExportSizeWarningForExcelVisible);
            }
        }

        /// <summary>
        /// Shown only for Excel exports with Export All on, when the end index exceeds the start by
        /// more than 255. From 1 to 256 gives 255 and no warning; from 1 to 257 gives 256 and shows
        /// it. It has no field, so the setters of ExportAllFromIndex, ExportAllToIndex and
        /// IsExportAllEnabled raise its change.
        /// </summary>
        public bool ExportSizeWarningForExcelVisible
        {
            get
            {
                return ExportTarget == BenchInteropExportTargets.Excel && IsExportAllEnabled && ExportAllToIndex - ExportAllFromIndex > 255;
            }
        }

        /// <summary>
        /// Upper bound for the end index, set only by the ExportAllFromIndex setter.
        /// </summary>
        public int ExportAllToIndexMax
        {
            get
            {
                return _nExportAllToIndexMax;
            }
            private set
            {
                _nExportAllToIndexMax = value;
                this.RaiseChanged(() => ExportAllToIndexMax);
            }
        }

        /// <summary>
        /// Lower bound for the end index; it always equals the last start index assigned.
        /// </summary>
        public int ExportAllToIndexMin
        {
            get
            {
                return _nExportAllToIndexMin;
            }
            private set
            {
                _nExportAllToIndexMin = value;
                this.RaiseChanged(() => ExportAllToIndexMin);
            }
        }

        /// <summary>
        /// Cached copy of the preferences' target, set in InitDialog. ColumnSeperatorSelectedValue
        /// and the Excel warning read it, while FileExtension, Filter and ExportDialogTitle read
        /// the preferences directly.
        /// </summary>
        public BenchInteropExportTargets ExportTarget
        {
            get
            {
                return _oExportTarget;
            }
            private set
            {
                _oExportTarget = value;
                this.RaiseChanged(() => ExportTarget);
            }
        }

        public bool IsExportAllEnabled
        {
            get
            {
                return _bIsExportAllEnabled;
            }
            set
            {
                _bIsExportAllEnabled = value;
                this.RaiseChanged(() => IsExportAllEnabled);
                this.RaiseChanged(() => ExportSizeWarningForExcelVisible);
            }
        }

        public bool IsIncludeSetUpInfo
        {
            get
            {
                return _bIsIncludeSetUpInfo;
            }
            set
            {
                _bIsIncludeSetUpInfo = value;
                this.RaiseChanged(() => IsIncludeSetUpInfo);
            }
        }

        public bool IsIncludeAlarms
        {
            get
            {
                return _bIsIncludeAlarms;
            }
            set
            {
                _bIsIncludeAlarms = value;
                this.RaiseChanged(() => IsIncludeAlarms);
            }
        }

        public long NumberOfChannels
        {
            get
            {
                return _nNumberOfChannels;
            }
            private set
            {
                _nNumberOfChannels = value;
                this.RaiseChanged(() => NumberOfChannels);
            }
        }

        public long TotalSamples
        {
            get
            {
                return _nTotalPoints;
            }
            private set
            {
                _nTotalPoints = value;
                this.RaiseChanged(() => TotalSamples);
            }
        }

        public string DatalogName {get; private set;}

        /// <summary>
        /// Unlike most properties here, its setter raises no change notification.
        /// </summary>
        public Dictionary<string, object> TraceSummeryKeyValuePair
        {
            get
            {
                return _traceSummeryKeyValuePair;
            }
            set
            {
                _traceSummeryKeyValuePair = value;
                
            }
        }

        public bool IsTraceSummaryVisible { get; private set; }

        public bool IsNumberOfChannelsVisible { get; private set; }

        public bool IsExcelRowLimitVisible { get; private set; }

        public bool IsExportOptionsVisible { get; private set; }

        public bool IsIncludeSetupChkBxVisible { get; private set; }

        public bool IsExportAllVisible { get; set; }

        public bool IsIncludeAlarmsVisible { get; set; }

        public bool IsScreenshotExportForScope { get; private set; }

        /// <summary>
        /// OkClickHandler does not copy this flag into the preferences.
        /// </summary>
        public bool SaveNotes
        {
            get { return _isSaveNotes; }
            set
            {
                _isSaveNotes = value;
                this.RaiseChanged(() => SaveNotes);
            }
        }

        /// <summary>
        /// OkClickHandler does not copy this flag into the preferences either.
        /// </summary>
        public bool SaveScopeConfiguration
        {
            get { return _saveScopeConfiguration; }
            set
            {
                _saveScopeConfiguration = value;
                this.RaiseChanged(() => SaveScopeConfiguration);
            }
        }

        public bool AppendToDoc
        {
            get { return _appendToDoc; }
            set
            {
                _appendToDoc = value;
                this.RaiseChanged(() => AppendToDoc);
            }
        }


        /// <summary>
        /// Validates the chosen document. An existing read-only file is rejected: the path is
        /// nulled, AppendToDoc is turned off and ReadOnlyWarning shows the file name. Any other
        /// non-empty path is kept and hides the warning, and an empty or null path also turns
        /// AppendToDoc off. The change event fires in every case, so after a rejection bindings
        /// read null.
        /// </summary>
        public string AppendToDocPath
        {
            get { return _appendToDocPath; }
            set
            {
                _appendToDocPath = value;
                if (!string.IsNullOrEmpty(_appendToDocPath))
                {
                    // FileInfo reports Exists as false for a missing file, so a path to a file
                    // that does not exist yet is kept.
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(_appendToDocPath);
                    if (fileInfo.Exists && fileInfo.IsReadOnly == true)
                    {
                        // The text is set before the visibility, so the message is in place when
                        // the warning appears.
                        ReadOnlyWarning = string.Format(_rm.GetString("ReadOnlyWarning"),fileInfo.Name);
                        _appendToDocPath = null;
                        AppendToDoc = false;
                        IsReadOnlyWarning = Visibility.Visible;
                    }
                    else
                        IsReadOnlyWarning = Visibility.Collapsed;
                }
                else
                {
                    AppendToDoc = false;
                    IsReadOnlyWarning = Visibility.Collapsed;
                }
                this.RaiseChanged(() => AppendToDocPath);
            }
        }

        public ObservableCollection<string> ImageFileTypes
        {
            get { return imageFileTypes; }
            private set
            {
                imageFileTypes = value;
                this.RaiseChanged(() => ImageFileTypes);
            }
        }

        /// <summary>
        /// For File exports the extension follows the image format, so the overwrite state is
        /// re-checked against the new extension before the change is announced.
        /// </summary>
        public ImageFormat SelectedImageFileType
        {
            get { return _SelectedFileType; }
            set
            {
                _SelectedFileType = value;
                CheckOverwriteVisibility();
                this.RaiseChanged(() => SelectedImageFileType);
            }
        }

        public bool IsImageFormatVisible { get; private set; }

        /// <summary>
        /// Announces OverWriteCheckBoxVisibility without recomputing it; InitDialog and
        /// HandleBrowseCommand run CheckOverwriteVisibility after setting the path.
        /// </summary>
        public string ExportDirectoryPath
        {
            get { return _strExportPath; }
            set
            {
                _strExportPath = value;
                this.RaiseChanged(() => ExportDirectoryPath);
                this.RaiseChanged(() => OverWriteCheckBoxVisibility);
            }
        }

        public bool IsOverWriteCheckBoxChecked
        {
            get { return _isOverWriteCheckBoxChecked; }
            set { _isOverWriteCheckBoxChecked = value;
                this.RaiseChanged(() => IsOverWriteCheckBoxChecked);
            }
        }
        
        /// <summary>
        /// Joins directory, compiled name and extension, then collapses doubled separators. A
        /// directory of C:\Data\ with name Run1 and .csv first gives C:\Data\\Run1.csv, which
        /// becomes C:\Data\Run1.csv.
        /// </summary>
        public string FullFileName
        {
            get
            {
                return (ExportDirectoryPath + "\\" + ExportFilename.Filename + FileExtension).Replace("\\\\", "\\");
            }
        }

        /// <summary>
        /// Same join without the extension; used as the folder name when IsDirectoryExport is true.
        /// </summary>
        public string FullFileNameWithoutExtension
        {
            get
            {
                return (ExportDirectoryPath + "\\" + ExportFilename.Filename).Replace("\\\\", "\\");
            }
        }

        /// <summary>
        /// Shows the overwrite checkbox when the target already exists: a folder named
        /// FullFileNameWithoutExtension for directory exports, otherwise the file FullFileName.
        /// Each path read here passes through the ExportFilename getter, which sets the same flag
        /// from the file path first. The assignment made below is the one that stands.
        /// </summary>
        private void CheckOverwriteVisibility()
        {
            if (this.IsDirectoryExport)
            {
                if (System.IO.Directory.Exists(this.FullFileNameWithoutExtension))
                {
                    OverWriteCheckBoxVisibility = true;
                }
                else
                {
                    OverWriteCheckBoxVisibility = false;
                }
            }
            else
            {
                if (System.IO.File.Exists(this.FullFileName))
                {
                    OverWriteCheckBoxVisibility = true;
                }
                else
                {
                    OverWriteCheckBoxVisibility = false;
                }
            }
        }

        /// <summary>
        /// Holds a bool rather than a Visibility; true means an existing target was found.
        /// </summary>
        public bool OverWriteCheckBoxVisibility
        {
            get { return _overWriteCheckBoxVisibility; }
            set
            {
                _overWriteCheckBoxVisibility = value;
                this.RaiseChanged(() => OverWriteCheckBoxVisibility);
            }
        }

        public bool IsAppendToDocBrowseEnable
        {
            get { return _isAppendToDocBrowseEnable; }
            set
            {
                _isAppendToDocBrowseEnable = value;
                this.RaiseChanged(() => IsAppendToDocBrowseEnable);
            }
        }

        /// <summary>
        /// Visibility of the read-only document warning; only the AppendToDocPath setter changes
        /// it.
        /// </summary>
        public Visibility IsReadOnlyWarning
        {
            get { return _isReadOnlyWarning; }
            set
            {
                _isReadOnlyWarning = value;
                this.RaiseChanged(() => IsReadOnlyWarning);
            }
        }

        public FilenameViewModel ScreenExportFilenameManager
        {
            get
            {
                return _ScreenExportFilenameManager;
            }
            private set
            {
                _ScreenExportFilenameManager = value;
                this.RaiseChanged(() => ScreenExportFilenameManager);
            }
        }

       /// <summary>
       /// Creates the filename model from the dialog settings on first read and subscribes to its
       /// renumber event. Every read also tests whether the file form of the target path exists and
       /// updates OverWriteCheckBoxVisibility, even for directory exports, so reading this property
       /// has effects. For scope screenshots with no test name, a compiled name of Datalog is
       /// replaced by Screen.
       /// </summary>
       public FilenameModel ExportFilename
       {
           get
           {
               if (_ExportFilename == null)
               {
                   _ExportFilename = new FilenameModel();
                   _ExportFilename.IncludeDate = _oDlgSettings.bIncludeDate;
                   _ExportFilename.IncludeTime = _oDlgSettings.bIncludeTime;
                   _ExportFilename.IncludeTestNumber = _oDlgSettings.bIncludeTestNumber;
                   _ExportFilename.TestName = _oDlgSettings.TestName;
                   _ExportFilename.LastNumberNeededNotifyChanged += ExportFilename_LastNumberNeededNotifyChanged;
               }
               string exportFileName = this.ExportDirectoryPath + "\\" + _ExportFilename.Filename + this.FileExtension;
               exportFileName = exportFileName.Replace("\\\\", "\\");
               CheckIfFileExists(exportFileName);
               if (String.IsNullOrEmpty(_ExportFilename.TestName) && IsScreenshotExportForScope)
               {
                   if (_ExportFilename.Filename == "Datalog")
                   {
                       _ExportFilename.Filename = "Screen";
                   }
               }
               return _ExportFilename;
           }
           // Subscribes the new model without detaching a previous one; SetFilenameModel detaches
           // first. A null value throws NullReferenceException at the subscription.
           private set{
               this._ExportFilename=value;
               _ExportFilename.LastNumberNeededNotifyChanged += ExportFilename_LastNumberNeededNotifyChanged;
             }
       }

       /// <summary>
       /// Sets the overwrite flag from whether filePath names an existing file. A null or empty
       /// path leaves the flag untouched, because the nested if and its else both sit under the
       /// emptiness check.
       /// </summary>
       public void CheckIfFileExists(string filePath)
       {
           if(!string.IsNullOrEmpty(filePath))
            if (System.IO.File.Exists(filePath))
            {
                OverWriteCheckBoxVisibility = true;
            }
            else
            {
                OverWriteCheckBoxVisibility = false;
            }
       }

        /// <summary>
        /// Raised when the model needs a fresh number. It restarts the test number at 0, recompiles
        /// the name, and lets GenerateUniqueName advance it past existing files.
        /// </summary>
        void ExportFilename_LastNumberNeededNotifyChanged(object sender, EventArgs e)
        {
            this.ExportFilename.LastTestNumber = 0;
            this.ExportFilename.CompileFilename(true);
            GenerateUniqueName();
        }

        /// <summary>
        /// Swaps in a caller-supplied filename model, which must be non-null. Old handlers are
        /// detached first, so the replaced view model and model no longer call back into this
        /// instance. The private setter then attaches the new model's event, and a new
        /// FilenameViewModel is built around it. Last, the name is made unique and the overwrite
        /// state refreshed.
        /// </summary>
        public void SetFilenameModel(FilenameModel model)
        {
            if (this.ScreenExportFilenameManager != null)
            {
                this.ScreenExportFilenameManager.ExplicitNotifyChanged -= FilenameViewModel_ExplicitNotifyChanged;
            }
            if (this._ExportFilename != null)
            {
                this._ExportFilename.LastNumberNeededNotifyChanged -= ExportFilename_LastNumberNeededNotifyChanged;
            }
            this.ExportFilename = model;
            ScreenExportFilenameManager = new FilenameViewModel(ExportFilename);
            ScreenExportFilenameManager.ExplicitNotifyChanged += FilenameViewModel_ExplicitNotifyChanged;
            GenerateUniqueName();
            CheckOverwriteVisibility();
        }

        /// <summary>
        /// Re-checks the overwrite state whenever the filename view model reports an edit.
        /// </summary>
        private void FilenameViewModel_ExplicitNotifyChanged(object sender, EventArgs e)
        {
            CheckOverwriteVisibility();
        }

       /// <summary>
       /// Acts only when the name includes a test number. It then increments the number while a
       /// folder (directory export) or file (otherwise) with the current name exists. The counter
       /// is tested before each increment, so at most 1000 increments run and the loop ends even if
       /// every candidate exists, keeping the last name. For example, if the current number and the
       /// next two are taken, three increments run. Without a test number a colliding name stays,
       /// and the overwrite checkbox reports it.
       /// </summary>
       private void GenerateUniqueName()
       {
           int nCounter = 0;

           if (ExportFilename.IncludeTestNumber)
           {
               //check if a directory of the same name already exists
               if (IsDirectoryExport)
               {
                   while (System.IO.Directory.Exists(FullFileNameWithoutExtension))
                   {
                       if (nCounter++ >= 1000)
                           break;
                       ExportFilename.IncrementTestNumber();
                   }
               }
               else
               {
                   //check for the unique file name
                   while (System.IO.File.Exists(FullFileName))
                   {
                       if (nCounter++ >= 1000)
                           break;
                       ExportFilename.IncrementTestNumber();
                   }
               }
           }
       }
        #endregion

        /// <summary>
        /// Maps the preferences' export target to the extension, dot included, appended to every
        /// composed path. File exports use .binx for byte data, otherwise the lower-cased image
        /// format name, such as .png for ImageFormat.Png. For Excel, version 12 or later gets .xlsx
        /// and older versions get .xls. A target or option not matched here yields an empty string.
        /// </summary>
        private string FileExtension
        {
            get
            {
                string strFileExtension = "";
                switch (this._oExportContext.ExportPreferences.ExportTarget)
                {
                    case BenchInteropExportTargets.File:

                            if (_oExportContext.ExportPreferences.ExportOption == BenchInteropExportOptions.ByteData)
                            {
                                strFileExtension = ".binx";
                            }
                                else if (SelectedImageFileType == ImageFormat.Bmp ||
                                SelectedImageFileType == ImageFormat.Jpeg ||
                                SelectedImageFileType == ImageFormat.Png)
                            {
                               strFileExtension = "." + SelectedImageFileType.ToString().ToLower();
                            }
                       
                        break;
                    case BenchInteropExportTargets.CSV:
                        strFileExtension = ".csv";
                        break;
                    case BenchInteropExportTargets.Excel:

                        if (Utility.GetExcelVersion() >= 12)
                        {
                            strFileExtension = ".xlsx";
                        }
                        else
                        {
                            strFileExtension = ".xls";
                        }
                        break;
                    case BenchInteropExportTargets.Word:
                        strFileExtension = ".doc";
                        break;
                    case BenchInteropExportTargets.Matlab:
                        strFileExtension = ".mat";
                        break;
                    case BenchInteropExportTargets.HDF5:
                        strFileExtension = ".h5";
                        break;
                    case BenchInteropExportTargets.ADS:
                        strFileExtension = ".ds";
                        break;
                }

                return strFileExtension;

            }
        }

        /// <summary>
        /// Builds the SaveFileDialog filter from the pattern {0} (*{1}) | *{2}, picking label and
        /// extension by the same rules as FileExtension; CSV gives CSV (*.csv) | *.csv. The two
        /// must stay in step, or the dialog would offer a type that the composed path does not use.
        /// </summary>
        private string Filter
        {
            get
            {
                string filterFormat = "{0} (*{1}) | *{2}";

                switch (this._oExportContext.ExportPreferences.ExportTarget)
                {
                    case BenchInteropExportTargets.File:
                        {
                            if (_oExportContext.ExportPreferences.ExportOption == BenchInteropExportOptions.ByteData)
                            {
                                filterFormat = string.Format(filterFormat.ToString(), "Byte", ".binx", ".binx");
                            }
                            else if (SelectedImageFileType == ImageFormat.Bmp ||
                              SelectedImageFileType == ImageFormat.Jpeg ||
                              SelectedImageFileType == ImageFormat.Png)
                            {
                                filterFormat = string.Format(filterFormat.ToString(), "Image",
                                      "." + SelectedImageFileType.ToString().ToLower(),
                                      "." + SelectedImageFileType.ToString().ToLower());
                            }
                            break;
                        }
                    case BenchInteropExportTargets.CSV:
                        {
                            filterFormat = string.Format(filterFormat.ToString(), "CSV", ".csv", ".csv");
                            break;
                        }
                    case BenchInteropExportTargets.Excel:
                        {
                            if (Utility.GetExcelVersion() >= 12)
                            {
                                filterFormat = string.Format(filterFormat.ToString(), "Excel", ".xlsx", ".xlsx");
                            }
                            else
                            {
                                filterFormat = string.Format(filterFormat.ToString(), "Excel", ".xls", ".xls");
                            }
                            break;
                        }
                    case BenchInteropExportTargets.Word:
                        {
                            filterFormat = string.Format(filterFormat.ToString(), "MSWord", ".doc", ".doc");
                            break;
                        }
                    case BenchInteropExportTargets.Matlab:
                        {
                            filterFormat = string.Format(filterFormat.ToString(), "MatLab", ".mat", ".mat");
                            break;
                        }
                    case BenchInteropExportTargets.HDF5:
                        {
                            filterFormat = string.Format(filterFormat.ToString(), "HDF5", ".h5", ".h5");
                            break;
                        }
                    case BenchInteropExportTargets.ADS:
                        {
                            filterFormat = string.Format(filterFormat.ToString(), "ADS", ".ds", ".ds");
                            break;
                        }
                }
                return filterFormat;
            }
        }

        /// <summary>
        /// Picks the title string by target and option. It returns an empty string when the
        /// preferences are null or no case matches, such as a Word export whose option is neither
        /// Data nor Screenshot.
        /// </summary>
        public string ExportDialogTitle
        {
            get
            {
                string strTitle = "";
                if (_oExportContext.ExportPreferences != null)
                {
                    switch (_oExportContext.ExportPreferences.ExportTarget)
                    {
                        case BenchInteropExportTargets.File:
                            if (_oExportContext.ExportPreferences.ExportOption == BenchInteropExportOptions.ByteData)
                                strTitle = _rm.GetString("LBL_ExportToBinary");
                            else if (SelectedImageFileType == ImageFormat.Bmp ||
                                     SelectedImageFileType == ImageFormat.Jpeg ||
                                     SelectedImageFileType == ImageFormat.Png)
                                strTitle = _rm.GetString("LBL_Export_ScreenShotToFile");
                        
                            break;
                        case BenchInteropExportTargets.CSV:
                            strTitle = _rm.GetString("LBL_ExportToCSV");
                            break;
                        case BenchInteropExportTargets.Excel:
                            strTitle = _rm.GetString("LBL_ExportToExcel");
                            break;
                        case BenchInteropExportTargets.Word:
                            if (_oExportContext.ExportPreferences.ExportOption == BenchInteropExportOptions.Data)
                                strTitle = _rm.GetString("LBL_ExportToWord");
                            else if (_oExportContext.ExportPreferences.ExportOption == BenchInteropExportOptions.Screenshot)
                                strTitle = _rm.GetString("LBL_Export_ScreenShotToWord");
                            
                            break;
                        case BenchInteropExportTargets.Matlab:
                            strTitle = _rm.GetString("LBL_ExportToMatlab");
                            break;
                        case BenchInteropExportTargets.HDF5:
                            strTitle = _rm.GetString("LBL_ExportToHDF5");
                            break;
                        case BenchInteropExportTargets.ADS:
                            strTitle = _rm.GetString("LBL_ExportToADS");
                            break;
                    }
                }
                
                return strTitle;
            }
        }

        public string TT_Export_IncludeSetupTextTooltip
        {
            get { return _rm.GetString("Export_IncludeSetupTextTooltip"); }
        }

        public string TT_ExportAllCaptures
        {
            get { return _rm.GetString("TT_ExportAll"); }
        }

        public string TT_ExportAllEndAt
        {
            get { return _rm.GetString("TT_ExportAllEndAt"); }
        }

        public string TT_ExportAllStartAt
        {
            get { return _rm.GetString("TT_ExportAllStartAt"); }
        }

        /// <summary>
        /// Inserts ExportAllCaptureLimit into the localized text. The limit is a field with no
        /// notification, so the tooltip shows whatever value it holds when the binding reads it.
        /// </summary>
        public string TT_ExportMultipleCaptures
        {
            get { return string.Format(_rm.GetString("TT_ExportMultipleCaptures"), ExportAllCaptureLimit); }
        }

        public string TT_IncludeAlarms
        {
            get { return _rm.GetString("TT_IncludeAlarms"); }
        }

        /// <summary>
        /// Labels that end in a colon get it appended here rather than from the resource string.
        /// </summary>
        public string LBL_ExportAllCaptures
        {
            get { return _rm.GetString("LBL_ExportAllCaptures") + ":"; }
        }

        public string LBL_ExportMultipleCaptures
        {
            get { return _rm.GetString("LBL_ExportMultipleCaptures"); }
        }

        public string LBL_IncludeAlalrms
        {
            get { return _rm.GetString("LBL_IncludeAlalrms"); }
        }

        public string LBL_ExportFileDetails
        {
            get { return _rm.GetString("LBL_ExportFileDetails"); }
        }

        public string LBL_DataLogSummary
        {
            get { return _rm.GetString("LBL_DataLogSummary"); }
        }

        public string LBL_Name
        {
            get { return _rm.GetString("LBL_Name") + ":"; }
        }

        public string LBL_From
        {
            get { return _rm.GetString("LBL_From") + ":"; }
        }

        public string LBL_To
        {
            get { return _rm.GetString("LBL_To") + ":"; }
        }

        public string LBL_NumChannels
        {
            get { return _rm.GetString("LBL_NumberOfChannels") + ":"; }
        }

        public string LBL_DataPoints
        {
            get { return _rm.GetString("LBL_TotalSamples")+ ":"; }
        }

        public string LBL_ExcelRowLimitReached
        {
            get { return _rm.GetString("LBL_ExcelRowLimitReached"); }
        }

        /// <summary>
        /// Reads directory name or file name according to IsDirectoryExport. OnSelectColumnCommand
        /// raises its change because a column toggle can switch that.
        /// </summary>
        public string LBL_ExportFileName
        {
            get
            {
                if (IsDirectoryExport)
                    return _rm.GetString("LBL_DirectoryName") + ":";
                return _rm.GetString("LBL_FileName") + ":";

            }
        }

        public string LBL_ExportPath
        {
            get { return _rm.GetString("LBL_ExportPath") + ":"; }
        }

        public string LBL_ImageFormat
        {
            get { return _rm.GetString("LBL_FileType") + ":"; }
        }

        public string LBL_Browse
        {
            get { return _rm.GetString("LBL_Browse"); }
        }

        public string CommonUIFilenameIncludeDate
        {
            get { return _rm.GetString("CommonUIFilenameIncludeDate"); }
        }

        public string CommonUIFilenameIncludeTime
        {
            get { return _rm.GetString("CommonUIFilenameIncludeTime"); }
        }

        public string CommonUIFilenameIncludeTestNumber
        {
            get {
                return _rm.GetString("CommonUIFilenameIncludeTestNumber");
            }
        }

        public string CommonUIAppendText
        {
            get
            {
                return _rm.GetString("CommonUIAppendText");
            }
        }

        public string CommonUIFilenameIncludeTestNumberToolTip
        {
            get
            {
                return _rm.GetString("CommonUIFilenameIncludeTestNumberToolTip");
            }
        }

        public string OverWriteFileText
        {
            get
            {
                return _rm.GetString("LBL_OverWriteFileText");
            }
        }

        public string LBL_ColumnSeparator
        {
            get { return _rm.GetString("LBL_ColumnSeparator") + ":"; }
        }

        public string LBL_ExportConfiguration
        {
            get { return _rm.GetString("LBL_ExportConfiguration"); }
        }

        /// <summary>
        /// Returns the include-setup text resource, whose key differs from this property's name.
        /// </summary>
        public string LBL_MeasurementConfiguration
        {
            get { return _rm.GetString("LBL_Include_SetUp_Text"); }
        }

        public string SaveNotesText
        {
            get { return _rm.GetString("ExportDialogSaveNotesText"); }
        }

        public string ScopeConfigurationText
        {
            get { return _rm.GetString("ExportDialogScopeConfigurationText"); }
        }

        public string ExportDialogAppendScreenshotText
        {
            get { return _rm.GetString("ExportDialogAppendScreenshotText"); }
        }

        public string AppendLabel
        {
            get { return _rm.GetString("AppendLabel"); }
        }

        public string FileNameControlToolTip
        {
            get
            {
                return _rm.GetString("FileNameControlToolTip");
            }
        }

        public string BrowseExportPathToolTip
        {
            get
            {
                return _rm.GetString("BrowseExportPathToolTip");
            }
        }

        public string LBL_ExportToExcelTimeWarningForLargeTraces
        {
            get { return _rm.GetString("LBL_ExportToExcelTimeWarningForLargeTraces"); }
        }

        /// <summary>
        /// Returns the Word-not-installed text when IsAppendToDocBrowseEnable is false, which the
        /// constructor sets from the Word check.
        /// </summary>
        public string AppendToWordToolTip
        {
            get
            {
                if(IsAppendToDocBrowseEnable)
                    return _rm.GetString("AppendToWordToolTip");
                return _rm.GetString("AppendToWordToolTipMSWordNotInstalled");
            }
        }

        public string DocFileValidationText
        {
            get
            {
                return _rm.GetString("DocFileValidationText");
            }
        }
        /// <summary>
        /// Formatted message naming the rejected read-only document. It keeps its last text after
        /// the warning is hidden, since other paths reset only the visibility.
        /// </summary>
        public string ReadOnlyWarning
        {
            get
            {
                return _readOnlyWarning;
            }
            set
            {
                _readOnlyWarning = value;
                this.RaiseChanged(() => ReadOnlyWarning);
            }
        }
    }
}
