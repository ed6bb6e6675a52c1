/*
 * Writes an export document's layout data into a MATLAB .MAT file through csmatio's MatFileWriter.
 * Export fixes the target path, applies the overwrite rule, opens the writer, and passes each
 * layout element to a serializer chosen by its exact runtime type. Numeric columns are written in
 * chunks of 1000 as N×1 variables under cleaned, de-duplicated labels. Complex columns are written
 * as a real pass followed by an imaginary pass. String columns that reference namespaces or
 * datalogs start nested exports whose status events are relayed, and image and byte-array
 * references are saved as side files next to the .MAT. The fields hold the writer, progress
 * counters, cancellation and used labels, all set up by Export before any serializer runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManager.FileExport;
using Keysight.BenchVue.DataManagerShared;
using TraceType = Keysight.BenchVue.DataManagerShared.TraceType;
using csmatio.io;
using csmatio.types;
using System.IO;


namespace Keysight.BenchVue.DataManager
{
  public class MatlabExportFilter : ExportFilter
  {
    /// <summary>
    /// Source of the layout elements, their data and the total point count. Close disposes it and
    /// sets it to null.
    /// </summary>
    private ExportDocumentData _exportDocumentData;
    private DataManager _dataManager;
    /// <summary>
    /// Open writer for the current .MAT file. It is non-null only inside Export, between opening
    /// and closing, so the finally block there can tell whether it still needs closing.
    /// </summary>
    private MatFileWriter _streamWriter = null;
    /// <summary>
    /// Denominator for progress percentages, taken from ExportDataCount when the export starts.
    /// </summary>
    private long _totalNoOfDataPointstoExport;
    /// <summary>
    /// Running count of points written. Double chunks and complex chunks add their lengths, and
    /// namespace and datalog rows add one each.
    /// </summary>
    private long _dataPointsExported;
    /// <summary>
    /// Set when cancellation is seen at any level. Export then skips opening the output folder.
    /// </summary>
    private bool _exportCancelled;
    private CancellationToken _cancellationToken;
    /// <summary>
    /// Appended when the target path has no extension or a different one. The comparison ignores
    /// case, so ".mat" is kept as it is.
    /// </summary>
    private const string pathExtension = ".MAT";
    
    //Notifications
    
    private int NotificationStepSize = 2;
    /// <summary>
    /// Next percentage that triggers a status notification. Each notification advances it by one
    /// step of 2. If progress jumps from 0% to 50%, one notification fires and the level becomes 2,
    /// so each later chunk notifies again until the level passes the percentage.
    /// </summary>
    private int Notificationlevel = 0;

    /// <summary>
    /// Labels already written to this file. Export makes a new set, so names from an earlier run
    /// never force suffixes.
    /// </summary>
    private HashSet<string> _uniqueLabels;
    /// <summary>
    /// Final .MAT path. Its directory also receives the side files and nested exports.
    /// </summary>
    private string _filePathWithExt = "";

    #region Constructor
    
    public MatlabExportFilter(DataManager odataMnaager, ExportDocumentData oData)
    {
      _exportDocumentData = oData;
      _dataManager = odataMnaager;
    }
    #endregion

    #region Export
    public override void Export(CancellationToken oCancellationToken)
    {
      // Reset per export so that label de-duplication covers only this file.
      _uniqueLabels = new HashSet<string>();
      var exportOptions = _exportDocumentData.layoutElement as BVDocument;

      try
      {
        _cancellationToken = oCancellationToken;
        _filePathWithExt = exportOptions.ExportFilePath; 

        // Examples: "data.mat" is kept; "data" becomes "data.MAT"; "data.csv" becomes
        // "data.csv.MAT", because the whole original path, old extension included, gets the
        // suffix.
        string extension = Path.GetExtension(_filePathWithExt);
        if (string.IsNullOrEmpty(extension))
        {
          _filePathWithExt = exportOptions.ExportFilePath + pathExtension;
        }
        else if (string.Compare(extension, pathExtension, true) != 0)
        {
          _filePathWithExt = exportOptions.ExportFilePath + pathExtension;
        }


        // An existing file is refused unless overwriting is allowed. When it is allowed, the file
        // is deleted before the writer opens the path.
        if(File.Exists(_filePathWithExt) && exportOptions.OverWriteExisting == false)
        { 
          throw new DataManagerException(DataManagerException.ErrorNumberEnum.ExportOverwriteDenied, "Can not export data as file already exist");          
        }
        else if(File.Exists(_filePathWithExt) && exportOptions.OverWriteExisting == true)
        {
          File.Delete(_filePathWithExt);
        }
        _streamWriter = new MatFileWriter(_filePathWithExt, false);  

        // Progress counters start from zero for this file. The total comes from the export data,
        // so nested exports keep their own counts.
        _dataPointsExported = 0;
        _totalNoOfDataPointstoExport = _exportDocumentData.ExportDataCount;

        // Elements are serialized in document order, so variables appear in the file in layout
        // order.
        foreach (var oLayoutData in _exportDocumentData.LayoutElementData)
        {
          SerializeLayout(oLayoutData, _exportDocumentData.layoutElement.Orientation);
          // Cancellation is checked after each element. An element already in progress checks the
          // token itself and stops early.
          if (_cancellationToken.IsCancellationRequested)
          {
            _exportCancelled = true;
            break;
          }
        }
        // Closed explicitly and set to null so the finally block does not close it again. The
        // folder is opened only after the file is complete.
        _streamWriter.Close();
        _streamWriter = null;
        if (exportOptions.OpenDocAfterExporting && !_exportCancelled)
          Utility.OpenFolderAndSelectFile(_filePathWithExt);

      }
      finally
      {
        // Reached with a live writer only when an exception escaped before the normal close. The
        // file is closed, and the exception still propagates to the caller.
        if (_streamWriter !=  null)
        {
          _streamWriter.Close();
          _streamWriter = null;
        }
      }
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Dispatch compares exact types, so a subclass of these three types, or any other layout type,
    /// writes nothing.
    /// </summary>
    private void SerializeLayout(LayoutData oLayoutData, LayoutOrientationEnum ContainerOrientation)
    {
      Type oLayoutType = oLayoutData.GetType();
      if (oLayoutType == typeof(VariableLayoutData))
      {
        VariableLayoutData oVariableLayoutData = oLayoutData as VariableLayoutData;
        SerializeVariableLayoutData(oVariableLayoutData,ContainerOrientation);
      }
      else if (oLayoutType == typeof(SingleDimensionLayoutData))
      {
        SingleDimensionLayoutData oSingleDimensionLayoutData = oLayoutData as SingleDimensionLayoutData;
        SerializeSingleDimensionLayoutData(oSingleDimensionLayoutData,ContainerOrientation);
      }
      else if (oLayoutType == typeof(MetadataLayoutData))
      {
        MetadataLayoutData oMetadataLayoutData = oLayoutData as MetadataLayoutData;
        SerializeMetadataLayoutData(oMetadataLayoutData);
      }
    }

    /// <summary>
    /// Releases the export data. A second call does nothing because the field is already null.
    /// </summary>
    public override void Close()
    {
      if (_exportDocumentData != null)
      {
        _exportDocumentData.Dispose();
      }
      _exportDocumentData = null;
    }

    private void SerializeGroupLayoutData(GroupLayoutData oLayoutData, LayoutOrientationEnum ContainerOrientation)
    {
    }
    /// <summary>
    /// Uses the layout label, or the export data name when the label is empty. Complex columns go
    /// to the complex writer, and every other element type goes to the general column writer.
    /// </summary>
    private void SerializeSingleDimensionLayoutData(SingleDimensionLayoutData oLayoutData, LayoutOrientationEnum ContainerOrientation)
    {
      SingleDimensionLayout oSingleDimLayout = oLayoutData.layoutElement as SingleDimensionLayout;
      BVDataItem oDataItem = oLayoutData.GetSingleDimensionData();
      string label = oSingleDimLayout.Label;
      if(string.IsNullOrEmpty(label))
      {
        label = oSingleDimLayout.ExportData.Name;
      }
      if (oDataItem.TypeOfOneElement == typeof(Complex))
          SerializeSingleComplexDimensionLayoutData(label, oDataItem);
          else
          SerializeSingleDimensionLayoutData(label, oDataItem);
    }

    /// <summary>
    /// Writes one column as an N×1 MATLAB variable. The label is cleaned, made unique, and then the
    /// data is streamed in chunks. Element types other than double, float, long, int and short get
    /// neither a header nor data, but progress and cancellation are still checked once per chunk.
    /// </summary>
    private void SerializeSingleDimensionLayoutData(string Label, BVDataItem oDataItem, bool UseRelativeTime = false)
    {
      Int32 NumElements = Convert.ToInt32(oDataItem.NumElements);
      int[] dims = new int[2] { NumElements, 1 };

      // Unit symbols are spelled out before cleanup so they become readable words rather than
      // underscores. Example: "Resistance (Ω)" becomes "Resistance (Ohm)" and then
      // "Resistance_Ohm" after the loop below.
      Label = Label.Replace("Ω", "Ohm");
      Label = Label.Replace("°", "Degree");
      Label = Label.Replace("%", "Percent");


      StringBuilder cleanLabel = new StringBuilder();
      // Letters, digits and underscores are kept; spaces and ')' are dropped; anything else
      // becomes '_'. Example: "Voltage (V)" becomes "Voltage_V".
      foreach (var c in Label)
      {
        if (Char.IsLetterOrDigit(c) || c == '_')
          cleanLabel.Append(c);
        else if (c == ' ' || c == ')')
          { }
        else
          cleanLabel.Append('_');
      }
      Label = cleanLabel.ToString();


      // MATLAB variable names must start with a letter, so a leading digit gets a prefix. Example:
      // "3dB" becomes "Trace_3dB".
      if (Char.IsNumber(Label[0]))
      {
        Label = "Trace_" + Label;      
      }
      
      StringBuilder sb = new StringBuilder();
      // FormKD splits accented letters into a base letter plus combining marks, and the filter
      // keeps only ASCII. "é" therefore becomes "e", while letters with no ASCII base, which
      // IsLetterOrDigit kept above, vanish entirely.
      sb.Append(Label.Normalize(NormalizationForm.FormKD).Where(x => x < 128).ToArray());
      Label = sb.ToString();

      //3600-02 Fix to create Unique Labels . If Label is repeated. Ex. "Trace" append a number "Trace_1" //Ensure Label is unique
      int ctr = 1;
      var oriLabel = Label;
      // Each suffix is built from the cleaned label, not from the previous attempt. With "Trace"
      // and "Trace_1" taken, the next try is "Trace_2", not "Trace_1_1".
      while (_uniqueLabels.Contains(Label))
      {
        Label = $"{oriLabel}_{ctr++}";
      }
      _uniqueLabels.Add(Label);


      // The variable header is created once, before any chunk is appended, and only for these
      // numeric types.
      if (oDataItem.TypeOfOneElement == typeof(double) || oDataItem.TypeOfOneElement == typeof(float) || oDataItem.TypeOfOneElement == typeof(Int64) || oDataItem.TypeOfOneElement == typeof(int) || oDataItem.TypeOfOneElement == typeof(short))
      {
        _streamWriter.CreateMetaData(Label, dims);
      }

      // Rows are 1-based and inclusive, and GetDataAt gets zero-based bounds. Example: 2500
      // elements give rows 1–1000, 1001–2000 and 2001–2500, read as 0–999, 1000–1999 and
      // 2000–2499.
      const int KNoOfElementsGet = 1000;
      long firstTime = 0;
      for (long lCurRowToSet = 1; lCurRowToSet <= NumElements; lCurRowToSet += KNoOfElementsGet)
      {
        long lLastRowToSet = lCurRowToSet;
        lLastRowToSet = lLastRowToSet + KNoOfElementsGet - 1;
        if (lLastRowToSet > NumElements)
        {
          lLastRowToSet = NumElements;
        }

        if (oDataItem.TypeOfOneElement == typeof(double))
        {
          // Each value is wrapped as a one-element row so that the MLDouble forms a column
          // matching the N×1 header.
          double[] data = oDataItem.GetDataAsSpoolableDataArray<double>().GetDataAt(lCurRowToSet - 1, lLastRowToSet - 1);
          var arrData = new double[data.Length][];
          for(int index =0; index < data.Length; index++)
          {
            arrData[index] = new double[1] { data[index] };        
          }

          MLDouble mlList = new MLDouble(Label, arrData);
          _streamWriter.AppendData1D(mlList);
          _dataPointsExported += data.Length;

          data = null;
        }
        else if (oDataItem.TypeOfOneElement == typeof(float))
        {
          float[] data = oDataItem.GetDataAsSpoolableDataArray<float>().GetDataAt(lCurRowToSet - 1, lLastRowToSet - 1);
          var arrData = new float[data.Length][];
          for (int index = 0; index < data.Length; index++)
          {
            arrData[index] = new float[1] { data[index] };
          }
          MLSingle mlList = new MLSingle(Label, arrData);
          _streamWriter.AppendData1D(mlList);
        }
        else if (oDataItem.TypeOfOneElement == typeof(long))
        {
          var data = oDataItem.GetDataAsSpoolableDataArray<long>().GetDataAt(lCurRowToSet - 1, lLastRowToSet - 1);
          // firstTime is declared outside the chunk loop, so it is captured from the first chunk
          // and reused for every later chunk. All times stay relative to the column's first
          // element.
          if (UseRelativeTime == true)
          {
            double[][] relativeTimeData = new double[data.Length][];
            if (lCurRowToSet == 1)
            {
              firstTime = data[0];
            }
            for (int index = 0; index < data.Length; index++)
            {
              // Values are offset by the first element of the column and divided by 10,000,000. A
              // difference of 25,000,000 is written as 2.5.
              relativeTimeData[index] = new double[1] { (data[index] - firstTime) / 10000000.0 };
            }
            MLDouble mlList = new MLDouble(Label, relativeTimeData);
            _streamWriter.AppendData1D(mlList);
          }
          else
          {
            long[][] arrData = new long[data.Length][];
            for (int index = 0; index < data.Length; index++)
            {
              arrData[index] = new long[1] { data[index] };
            }
            MLInt64 mlList = new MLInt64(Label, arrData);
            _streamWriter.AppendData1D(mlList);

          }
        }
        else if (oDataItem.TypeOfOneElement == typeof(int))
        {
          // int values are widened to long and stored as an int64 variable.
          int[] data = oDataItem.GetDataAsSpoolableDataArray<int>().GetDataAt(lCurRowToSet - 1, lLastRowToSet - 1);
          long[][] arrData = new long[data.Length][];
          for (int index = 0; index < data.Length; index++)
          {
            arrData[index] = new long[1] { data[index] };
          }
          MLInt64 mlList = new MLInt64(Label, arrData);
          _streamWriter.AppendData1D(mlList);
        }
        else if (oDataItem.TypeOfOneElement == typeof(short))
        {
          short[] data = oDataItem.GetDataAsSpoolableDataArray<short>().GetDataAt(lCurRowToSet - 1, lLastRowToSet - 1);
          var arrData = new short[data.Length][];
          for (int index = 0; index < data.Length; index++)
          {
            arrData[index] = new short[1] { data[index] };
          }
          MLInt16 mlList = new MLInt16(Label, arrData);
          _streamWriter.AppendData1D(mlList);
        }
        // Example: 1500 of 3000 points gives 50. A notification fires only when this reaches the
        // current Notificationlevel.
        int Percentage = Convert.ToInt32(Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport) * 100);
        if (Percentage >= Notificationlevel)
        {
          RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, Percentage, false, "");
          Notificationlevel += NotificationStepSize;
        }
        // Stopping here leaves the variable with only the chunks appended so far.
        if (_cancellationToken.IsCancellationRequested)
        {
          _exportCancelled = true;
          break;
        }
      }
    }
    /// <summary>
    /// Writes one shared independent column, then every dependent column of every entry. String
    /// dependents with a reference content type become side files or nested exports instead of
    /// variables.
    /// </summary>
    private void SerializeVariableLayoutData(VariableLayoutData oLayoutData, LayoutOrientationEnum ContainerOrientation)
    {
      VariableLayout oVarLayout = oLayoutData.layoutElement as VariableLayout;
      VariableLayoutEntity[] multiLayout = oVarLayout.VariableEntries;
      // A layout with no entries writes nothing.
      if (multiLayout.Length == 0)
      {
        return;
      }

      VariableLayoutEntity firstLayout = multiLayout[0];
      // The independent axis comes only from the first entry and is written once. Example label
      // fallback: variable "Power" gives "PowerX". That entry's UseRelativeTime applies only to
      // this axis.
      BVDataItem oIndependentData = oLayoutData.GetIndependentData(firstLayout);
      if (oIndependentData != null)
      {
        var indepAxisLabel = firstLayout.IndepLabel;
        if (string.IsNullOrEmpty(indepAxisLabel))
        {
          indepAxisLabel = firstLayout.ExportVariable.Name + "X";
        }
        SerializeSingleDimensionLayoutData(indepAxisLabel, oIndependentData, firstLayout.UseRelativeTime);
      }
      foreach (var oVariableLayoutEntry in multiLayout)
      {
        BVDataItem[] multiDependentData = oLayoutData.GetDependentData(oVariableLayoutEntry);

        int iDepLabelIndex = 0;
        // A missing or empty label falls back to the variable name, "Y" and the position. Example:
        // the second column of "Power" becomes "PowerY1" when DepenLabels has fewer than two
        // items.
        foreach (var oDependentData in multiDependentData)
        {
          string depLabel = "";
          if (iDepLabelIndex < oVariableLayoutEntry.DepenLabels.Length)
          {
            depLabel = oVariableLayoutEntry.DepenLabels[iDepLabelIndex];
          }
          if (string.IsNullOrEmpty(depLabel))
          {
            depLabel = oVariableLayoutEntry.ExportVariable.Name + "Y" + iDepLabelIndex.ToString();

          }

          // The content type is looked up per entry, not per dependent item. A string column whose
          // type matches none of the four cases reaches the general writer, which writes no data
          // for strings.
          if (oDependentData.TypeOfOneElement == typeof(String) && oLayoutData.GetContentType(oVariableLayoutEntry) == ContentType.ContentTypeEnum.NamespaceReference)
          {
            SerializeNamespaceData(oLayoutData, oVariableLayoutEntry, oDependentData);
          }
          else if (oDependentData.TypeOfOneElement == typeof(String) && oLayoutData.GetContentType(oVariableLayoutEntry) == ContentType.ContentTypeEnum.DatalogReference)
          {
            SerializeAppdatalog(oLayoutData, oVariableLayoutEntry, oDependentData);

          }
          else if (oDependentData.TypeOfOneElement == typeof(String) && oLayoutData.GetContentType(oVariableLayoutEntry) == ContentType.ContentTypeEnum.Image)
          {
            SerializeImageData(oLayoutData, oVariableLayoutEntry, oDependentData);

          }
          else if (oDependentData.TypeOfOneElement == typeof(String) && oLayoutData.GetContentType(oVariableLayoutEntry) == ContentType.ContentTypeEnum.ByteArray)
          {
            SerializeByteArrayData(oLayoutData, oVariableLayoutEntry, oDependentData);

          }
          else
          {
            SerializeSingleDimensionLayoutData(depLabel, oDependentData);
          }
        }
        // Cancellation is checked per entry, after all of that entry's dependent columns.
        if (_cancellationToken.IsCancellationRequested)
        {
          _exportCancelled = true;
          return;
        }
      }
    }

    /// <summary>
    /// Each row names a namespace in the variable's dataset. When that namespace has an
    /// ExportLayout with a MATLAB document layout, a nested filter exports it to a file beside this
    /// one. Empty rows, unknown namespaces and failures still count one point each, so progress
    /// stays aligned with the row count.
    /// </summary>
    private void SerializeNamespaceData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem dataItem)
    {
      for (long lCurRowToSet = 0; lCurRowToSet < dataItem.NumElements; lCurRowToSet += 1)
      {
        var ns = dataItem.GetItemAsString(lCurRowToSet);
        if (string.IsNullOrEmpty(ns))
        {
          this._dataPointsExported += 1;
          continue;
        }

        var exportedPath = ns;
        VarHandle hVar = varEntity.ExportVariable;
        Dataset _parentDataset = _dataManager.GetDatasetFromHandle(hVar.Dataset);
        DatasetNamespace _namespace = _parentDataset.GetNamespace(ns);
        if (_namespace == null)
        {
          this._dataPointsExported += 1;
          continue;
        }


        try
        {
          var bundle = _namespace.GetMetadata();
          if (bundle.ContainsMetadata<ExportLayout>() == true)
          {
            // Namespaces with no ExportLayout, or no MATLAB layout in it, are skipped but still
            // counted below.
            BVDocument docLayout = bundle.Get<ExportLayout>().GetDocumentLayout(FileExportTypeEnum.Matlab);
            if (docLayout != null)
            {
              string oRelativeDir = Path.GetDirectoryName(_filePathWithExt);
              var exportFileName = ns;
              if (bundle.ContainsMetadata<DisplayName>())
              {
                exportFileName = bundle.Get<DisplayName>().Value;
              }

              exportFileName = exportFileName.EnsureValidFilename("Traces");
              exportedPath = Path.Combine(oRelativeDir, exportFileName + pathExtension);
              // On a name clash, digits are appended with no separator. Example: if "Run.MAT"
              // exists, "Run1.MAT" is tried, then "Run2.MAT", and so on.
              if (File.Exists(exportedPath))
              {
                int ctr = 1;
                var newName = exportFileName + ctr.ToString();
                exportedPath = Path.Combine(oRelativeDir, newName + pathExtension);
                while (File.Exists(exportedPath))
                {
                  ctr++;
                  newName = exportFileName + ctr.ToString();
                  exportedPath = Path.Combine(oRelativeDir, newName + pathExtension);
                }
                exportFileName = newName;
              }
              // The path is stored without its extension. In this class's Export, an
              // extension-less path gets ".MAT" appended, which yields the name just checked.
              exportedPath = Path.Combine(oRelativeDir, exportFileName);

              // The stored layout is changed before export: the nested file overwrites, never
              // opens the folder, and reads from this namespace's handle.
              docLayout.ExportFilePath = exportedPath;
              docLayout.PluginName = "";
              docLayout.OverWriteExisting = true;
              docLayout.OpenDocAfterExporting = false;
              docLayout.ReferenceDataset = _namespace.GetHandle();
              var _exportFilter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, docLayout);
              // Nested status events are relayed so that listeners on this filter also see the
              // sub-export's progress.
              _exportFilter.ExportStatusEvent += exportFilter_ExportStatusEventHandle;
              // The nested export shares the same cancellation token, so one cancel stops both.
              _exportFilter.Export(_cancellationToken);
            }
          }
        }
        catch (BenchVueException x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }
        catch (Exception x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }


        this._dataPointsExported += 1;
        int Percentage = Convert.ToInt32(Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport) * 100);
        if (Percentage >= Notificationlevel)
        {
          RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, Percentage, false, "");
          Notificationlevel += NotificationStepSize;
        }

        // Cancellation is checked after each row, including rows that started a nested export.
        if (_cancellationToken.IsCancellationRequested)
        {
          _exportCancelled = true;
          return;
        }
      }
    }

    /// <summary>
    /// Each row holds a datalog path without extension. The matching .Hdf5 dataset is located or
    /// loaded, exported through its own MATLAB layout to a file beside this one, and then released
    /// when it reports IsOwnedByMe. Empty rows are skipped without advancing the point count.
    /// </summary>
    private void SerializeAppdatalog(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem dataItem)
    {
      for (long lCurRowToSet = 0; lCurRowToSet < dataItem.NumElements; lCurRowToSet += 1)
      {
        var value = dataItem.GetItemAsString(lCurRowToSet);

        if (string.IsNullOrEmpty(value))
        {
          continue;
        }

        try
        {
          //path may be relative. Make to Absolute path
          value = System.IO.Path.GetFullPath(value);
          // Combine with a single part returns it unchanged, so this just appends the suffix.
          // Example: "run1" resolves against the current directory and becomes "<that
          // directory>\run1.Hdf5".
          var datalogPath = Path.Combine(new[] { value + ".Hdf5" });

          if (!File.Exists(datalogPath))
          {
            _dataPointsExported += 1;
            continue;
          }
          // The name and directory are split back out to match how datasets are named and added in
          // GetAppDatalogDataHandle.
          string datasetName = Path.GetFileNameWithoutExtension(datalogPath);
          string datasetPath = Path.GetDirectoryName(datalogPath);


          DatasetHandle dsHandle = GetAppDatalogDataHandle(datasetPath, datasetName);
          if (dsHandle == null)
          {
            _dataPointsExported += 1;
            continue;
          }

          Dataset dextDataset = _dataManager.GetDatasetFromHandle(dsHandle);
          if (dextDataset == null)
          {
            _dataPointsExported += 1;
            continue;
          }


          var bundleAD = dextDataset.GetMetadata();
          if (!bundleAD.ContainsMetadata<ExportLayout>())
          {
            _dataPointsExported += 1;
            // Each early exit after lookup releases a handle that reports IsOwnedByMe, the same as
            // the normal path after export.
            if (dsHandle.IsOwnedByMe())
              _dataManager.DeleteDataset(dsHandle); //clean up

            continue;
          }

          BVDocument docLayout = bundleAD.Get<ExportLayout>().GetDocumentLayout(FileExportTypeEnum.Matlab);
          if (docLayout == null)
          {
            _dataPointsExported += 1;
            if (dsHandle.IsOwnedByMe())
              _dataManager.DeleteDataset(dsHandle);//clean up

            continue;
          }

          string name =Path.GetDirectoryName(_filePathWithExt);
          var exportFileName = datasetName;
          if (bundleAD.ContainsMetadata<DisplayName>())
          {
            exportFileName = bundleAD.Get<DisplayName>().Value;
          }
          exportFileName = exportFileName.EnsureValidFilename("Datalog");

          // Clashes are resolved as for namespaces. Example: "Log.MAT" exists, so "Log1.MAT" is
          // tried. The stored path again omits the extension.
          string filePathWithExt = Path.Combine(name, exportFileName + pathExtension);
          if (File.Exists(filePathWithExt))
          {
            int ctr = 1;
            var newName = exportFileName + ctr.ToString();
            filePathWithExt = Path.Combine(name, newName + pathExtension);
            while (File.Exists(filePathWithExt))
            {
              ctr++;
              newName = exportFileName + ctr.ToString();
              filePathWithExt = Path.Combine(name, newName + pathExtension);
            }
            exportFileName = newName;
          }          
          filePathWithExt = Path.Combine(name, exportFileName);

          
          // Only the path, plugin name and open flag are overridden here. Overwrite and reference
          // dataset keep the layout's stored values.
          docLayout.ExportFilePath = filePathWithExt;

          docLayout.PluginName = "";
          docLayout.OpenDocAfterExporting = false;

          ExportFilter exportFilter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, docLayout);


          #region Export Notification
          //subscribing to notification from layout
          //this is to tellup the exportmanager(subscriber) about the notification
          exportFilter.ExportStatusEvent += exportFilter_ExportStatusEventHandle;
          #endregion Export Notification

          exportFilter.Export(_cancellationToken);

          //close the datalog
          if (dsHandle.IsOwnedByMe())
          {
            _dataManager.DeleteDataset(dsHandle);
          }
        }
        catch (BenchVueException x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }
        catch (Exception x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }


        // Reached after success, a logged failure or a skipped row inside the try. Each of these
        // counts one point, except empty rows, which were skipped earlier.
        this._dataPointsExported += 1;
        int Percentage = Convert.ToInt32(Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport) * 100);
        if (Percentage >= Notificationlevel)
        {
          RaiseExportStatusNotification((_exportDocumentData.layoutElement as BVDocument), Percentage, false, "");
          Notificationlevel += NotificationStepSize;
        }

        if (_cancellationToken.IsCancellationRequested)
        {
          _exportCancelled = true;
          return;
        }
      }
    }

    /// <summary>
    /// Matches loaded datasets by handle name against directory plus name, ignoring case. If none
    /// matches and the .Hdf5 file exists, it adds the dataset under the current process id and
    /// restores its data. Returns null when neither works.
    /// </summary>
    private DatasetHandle GetAppDatalogDataHandle(string datasetPath, string datasetName)
    {
      DatasetHandle dsHandle = null;
      DatasetInfoStruct[] dbArr = _dataManager.GetDatasetInfoArray();
      var fullpath = System.IO.Path.Combine(datasetPath, datasetName);
      foreach (var ds in dbArr)
      {
        if (string.Compare(ds.handle.Name, fullpath, true) == 0)
        {
          dsHandle = ds.handle;
          break;
        }
      }

      if (dsHandle == null && File.Exists(Path.Combine(datasetPath, datasetName + ".Hdf5")))
      {
        dsHandle = _dataManager.AddDataset(datasetName, datasetPath, System.Diagnostics.Process.GetCurrentProcess().Id);
        if (dsHandle != null)
        {
          _dataManager.RestoreData(dsHandle);
        }
      }

      return dsHandle;
    }

    /// <summary>
    /// Forwards a nested filter's status to this filter's listeners with the nested file name and
    /// the flag set to true. The nested percentage is passed through unchanged rather than merged
    /// into this filter's progress. Statuses outside these five are ignored.
    /// </summary>
    private void exportFilter_ExportStatusEventHandle(object sender, ExportNotificationArg e)
    {
      switch (e.Status)
      {
        case ExportActionEnum.exportStart:
          RaiseExportStatusNotification((_exportDocumentData.layoutElement as BVDocument), ExportActionEnum.exportStart, true, e.FileName);
          break;
        case ExportActionEnum.exporting:
          RaiseExportStatusNotification((_exportDocumentData.layoutElement as BVDocument), e.PercentageComplete, true, e.FileName);
          break;
        case ExportActionEnum.exportCompleted:
          RaiseExportStatusNotification((_exportDocumentData.layoutElement as BVDocument), ExportActionEnum.exportCompleted, true, e.FileName);
          break;
        case ExportActionEnum.exportCancelled:
          RaiseExportStatusNotification((_exportDocumentData.layoutElement as BVDocument), ExportActionEnum.exportCancelled, true, e.FileName);
          break;
        case ExportActionEnum.errorOccurred:
          RaiseExportStatusNotification((_exportDocumentData.layoutElement as BVDocument), e.ExceptionInfo, true, e.FileName);
          break;
      }
    }

    /// <summary>
    /// Each row names a Data item in the variable's dataset. Items carrying ScreenDump metadata are
    /// saved as image files beside the .MAT, with the extension taken from the dump type. These
    /// rows do not advance the point count or check cancellation.
    /// </summary>
    private void SerializeImageData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem dataItem)
    {
      for (long lCurRowToSet = 0; lCurRowToSet < dataItem.NumElements; lCurRowToSet += 1)
      {
        var value = dataItem.GetItemAsString(lCurRowToSet);
        if (string.IsNullOrEmpty(value))
        {
          continue;
        }

        var exportedPath = value;
        VarHandle hVar = varEntity.ExportVariable;
        Dataset parentDataset = _dataManager.GetDatasetFromHandle(hVar.Dataset);
        Data _data = parentDataset.GetDataFromName(value);
        if (_data == null)
        {
          continue;
        }

        try
        {
          var metaData = _data.GetMetadata();
          // A continue inside the try still moves to the next row, because there is no code after
          // the catch blocks in this loop.
          if (metaData.ContainsMetadata<ScreenDump>() == false)
          {
            continue;
          }

          ScreenDump screenImage = metaData.Get<ScreenDump>();

          string oRelativeDir = Path.GetDirectoryName(_filePathWithExt);
          var exportFileName = value;
          if (metaData.ContainsMetadata<DisplayName>())
          {
            exportFileName = metaData.Get<DisplayName>().Value;
          }
          exportFileName = exportFileName.EnsureValidFilename("Image");

          var extension = screenImage.ScreenDumpType.GetFileExtension();
          exportedPath = Path.Combine(oRelativeDir, exportFileName + extension);
          // Clashes get digits before the extension. Example: if "Capture" plus the extension
          // exists, "Capture1" plus the extension is tried next.
          if (File.Exists(exportedPath))
          {
            int ctr = 1;
            var newName = exportFileName + ctr.ToString();
            exportedPath = Path.Combine(oRelativeDir, newName + extension);
            while (File.Exists(exportedPath))
            {
              ctr++;
              newName = exportFileName + ctr.ToString();
              exportedPath = Path.Combine(oRelativeDir, newName + extension);
            }
            exportFileName = newName;
          }
          exportedPath = Path.Combine(oRelativeDir, exportFileName + extension);
          screenImage.SaveImageToFile(exportedPath);
        }
        catch (BenchVueException x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }
        catch (Exception x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }
      }
      return;
    }

    /// <summary>
    /// Same flow as the image export, for items carrying BinaryBlog metadata. The bytes are written
    /// to a file with no extension. Example clash: "Blob" exists, so "Blob1" is used.
    /// </summary>
    private void SerializeByteArrayData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem dataItem)
    {
      for (long lCurRowToSet = 0; lCurRowToSet < dataItem.NumElements; lCurRowToSet += 1)
      {
        var value = dataItem.GetItemAsString(lCurRowToSet);
        if (string.IsNullOrEmpty(value))
        {
          continue;
        }

        var exportedPath = value;
        VarHandle hVar = varEntity.ExportVariable;
        Dataset parentDataset = _dataManager.GetDatasetFromHandle(hVar.Dataset);
        Data _data = parentDataset.GetDataFromName(value);
        if (_data == null)
        {
          continue;
        }

        try
        {
          var metaData = _data.GetMetadata();
          if (metaData.ContainsMetadata<BinaryBlog>() == false)
          {
            continue;
          }

          BinaryBlog oByteArray = metaData.Get<BinaryBlog>();

          string oRelativeDir = Path.GetDirectoryName(_filePathWithExt);
          var exportFileName = value;
          if (metaData.ContainsMetadata<DisplayName>())
          {
            exportFileName = metaData.Get<DisplayName>().Value;
          }
          exportFileName = exportFileName.EnsureValidFilename("ByteData");

          exportedPath = Path.Combine(oRelativeDir, exportFileName);
          if (File.Exists(exportedPath))
          {
            int ctr = 1;
            var newName = exportFileName + ctr.ToString();
            exportedPath = Path.Combine(oRelativeDir, newName);
            while (File.Exists(exportedPath))
            {
              ctr++;
              newName = exportFileName + ctr.ToString();
              exportedPath = Path.Combine(oRelativeDir, newName);
            }
            exportFileName = newName;
          }
          exportedPath = Path.Combine(oRelativeDir, exportFileName);
          oByteArray.SaveBytesToFile(exportedPath);
        }
        catch (BenchVueException x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }
        catch (Exception x)
        {
          BenchVueLogger.Instance.Log(x.Message);
        }
      }
      return;
    }

    /// <summary>
    /// Each metadata entry becomes its own MATLAB variable. Double values are written as numbers;
    /// every other value is written as text, empty when the type is not handled. These names skip
    /// the character cleanup and the uniqueness set used for columns.
    /// </summary>
    private void SerializeMetadataLayoutData(MetadataLayoutData oLayoutData)
    {
      //Create structure to hold metadata

      foreach (MetadataLayoutEntity oMetadataEntry in (oLayoutData.layoutElement as MetadataLayout).MetadataEntries)
      {
        Metadata oMetadata = oLayoutData.GetMetaData(oMetadataEntry) as Metadata;


        string matlabPropertyName = oMetadataEntry.ExportLabel;
        // Example: "Sample Rate: Hz" loses its spaces to give "SampleRate:Hz", and is then cut at
        // the colon to "SampleRate".
        matlabPropertyName = matlabPropertyName.Replace(" ", "");

        if (matlabPropertyName.Contains(':'))
        {
          matlabPropertyName = matlabPropertyName.Remove(matlabPropertyName.IndexOf(':'));
        }

        if (Char.IsNumber(matlabPropertyName[0]))
        {
          matlabPropertyName = "Variable_" + matlabPropertyName;
        }

        string matlabPropertyValue = "";
        if (oMetadata is StringMetaDataBase)
        {
          matlabPropertyValue = (oMetadata as StringMetaDataBase).Value;
        }
        else if (oMetadata is CustomMetaDataBase<Int64>)
        {
          // Numbers and timestamps use ToString, so the text follows the current culture's
          // formatting.
          matlabPropertyValue = (oMetadata as CustomMetaDataBase<Int64>).Value.ToString();
        }
        else if (oMetadata is CustomMetaDataBase<double>)
        {
          matlabPropertyValue = (oMetadata as CustomMetaDataBase<double>).Value.ToString();

          MLDouble mlPropertyValue = new MLDouble(matlabPropertyName, new double[] { (oMetadata as CustomMetaDataBase<double>).Value }, 1);
          // Doubles are written as a complete numeric variable in one call and skip the char path
          // below.
          _streamWriter.WriteData(mlPropertyValue);
          continue;
        }
        else if (oMetadata is CustomMetaDataBase<int>)
        {
          matlabPropertyValue = (oMetadata as CustomMetaDataBase<int>).Value.ToString();
        }
        else if (oMetadata is Keysight.BenchVue.DataManagerShared.Timestamp.TimestampSingle)
        {
          matlabPropertyValue = (oMetadata as Keysight.BenchVue.DataManagerShared.Timestamp.TimestampSingle).GetDateTimeValue().ToString();
        }
        else if (oMetadata is Keysight.BenchVue.DataManagerShared.Units.UnitsSingle)
        {
          var unit = (oMetadata as Keysight.BenchVue.DataManagerShared.Units.UnitsSingle).Unit;
          matlabPropertyValue = unit.unit.ToString();
        }
        else if (oMetadata is TraceType)
        {
          matlabPropertyValue = (oMetadata as TraceType).Value.ToString();
        }

        MLChar MLPropertyValue = new MLChar(matlabPropertyName, matlabPropertyValue);

        int[] dims = new int[2] { 1, 1 };
        // Text values get a 1×1 header before the char data is appended.
        _streamWriter.CreateMetaData(matlabPropertyName, dims);
        _streamWriter.AppendData1D(MLPropertyValue);
        if (_cancellationToken.IsCancellationRequested)
        {
          _exportCancelled = true;
          return;
        }
      }
    }

    /// <summary>
    /// Writes a complex column as one complex double variable. The label is cleaned differently
    /// from real columns and is not recorded in _uniqueLabels. Example: "S21 (dB): x" becomes
    /// "S21_dB:x" and is then cut at the colon to "S21_dB".
    /// </summary>
    private void SerializeSingleComplexDimensionLayoutData(string Label, BVDataItem oDataItem)
    {
      Int32 NumElements = Convert.ToInt32(oDataItem.NumElements);
      int[] dims = new int[2] { NumElements, 1 };
      Label = Label.Replace(" ", "");
      Label = Label.Replace("(", "_");
      Label = Label.Replace(")", "");
      if (Label.Contains(':'))
      {
        Label = Label.Remove(Label.IndexOf(':'));
      }
      if (Char.IsNumber(Label[0]))
      {
        Label = "Trace_" + Label;
      }

      // The complex header is created once, before either pass appends data.
      _streamWriter.CreateMetaDataComplexDouble(Label, dims, 2054);

      // Each complex point is counted twice, once per pass. Example: with a total of 1000, the
      // real pass reaches 50% and the imaginary pass reaches 100%.
      long lTotalNoOfPointsToSet = _totalNoOfDataPointstoExport * 2;//since it is complex
      long KNoOfElementsGet = 1000;
      for (long lCurRowToSet = 1; lCurRowToSet <= oDataItem.NumElements; lCurRowToSet += KNoOfElementsGet)
      {
        long lLastRowToSet = lCurRowToSet;
        lLastRowToSet = lLastRowToSet + KNoOfElementsGet - 1;
        if (lLastRowToSet >= oDataItem.NumElements)
        {
          lLastRowToSet = oDataItem.NumElements;
        }
        if (oDataItem.TypeOfOneElement == typeof(Complex))
        {
          Complex[] dataC = oDataItem.GetDataAsSpoolableDataArray<Complex>().GetDataAt(lCurRowToSet - 1, lLastRowToSet - 1);
          var realData = new double[dataC.Length];
          var imagData = new double[dataC.Length];
          var valueIndex = 0;
          foreach (var val in dataC)
          {
            realData[valueIndex] = val.Real;
            imagData[valueIndex] = val.Imaginary;
            valueIndex++;
          }
          // Both parts are packed on each pass. The writer takes the real part here and the
          // imaginary part in the second loop, matching the MAT layout where all real values come
          // before all imaginary ones.
          MLDouble mlDoublePlusReal = new MLDouble(Label, realData, imagData, dataC.Length);
          _streamWriter.AppendDataComplexDoubleReal(mlDoublePlusReal, dims);
          _dataPointsExported += dataC.Length;
          dataC = null;


        }
        int Percentage = Convert.ToInt32(Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(lTotalNoOfPointsToSet) * 100);
        if (Percentage >= Notificationlevel)
        {
          RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, Percentage, false, "");
          Notificationlevel += NotificationStepSize;
        }
        // Breaking here still lets the imaginary loop start, but it returns after its first chunk
        // because the token stays cancelled.
        if (_cancellationToken.IsCancellationRequested)
        {
          _exportCancelled = true;
          break;
        }
      }

      // The second pass rereads the same chunks to append the imaginary parts after all the real
      // parts.
      for (long lCurRowToSet = 1; lCurRowToSet <= oDataItem.NumElements; lCurRowToSet += KNoOfElementsGet)
      {
        long lLastRowToSet = lCurRowToSet;
        lLastRowToSet = lLastRowToSet + KNoOfElementsGet - 1;
        if (lLastRowToSet >= oDataItem.NumElements)
        {
          lLastRowToSet = oDataItem.NumElements;
        }
        if (oDataItem.TypeOfOneElement == typeof(Complex))
        {
          Complex[] dataC = oDataItem.GetDataAsSpoolableDataArray<Complex>().GetDataAt(lCurRowToSet - 1, lLastRowToSet - 1);
          var realData = new double[dataC.Length];
          var imagData = new double[dataC.Length];
          var valueIndex = 0;
          foreach (var val in dataC)
          {
            realData[valueIndex] = val.Real;
            imagData[valueIndex] = val.Imaginary;
            valueIndex++;
          }
          MLDouble mlDoublePlusReal = new MLDouble(Label, realData, imagData, dataC.Length);
          _streamWriter.AppendDataComplexDoubleImaginary(mlDoublePlusReal, dims);
          _dataPointsExported += dataC.Length;
          dataC = null;
        }
        int Percentage = Convert.ToInt32(Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(lTotalNoOfPointsToSet) * 100);
        if (Percentage >= Notificationlevel)
        {
          RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, Percentage, false, "");
          Notificationlevel += NotificationStepSize;
        }
        if (_cancellationToken.IsCancellationRequested)
        {
          _exportCancelled = true;
          return;
        }
      }
    }
    #endregion

  }
}
