/*
 * Holds trace metadata that travels as ArgMaps. Each class can be built from an ArgMap and turned
 * back into one by ToArgArray, and both directions must use the same keys and value types.
 * TraceAxisInfo carries the axis type, unit, label and time settings; TraceMeasurements maps
 * labels to values for one trace; and TraceAnnotation<X> ties a note to a data position of type X.
 * TraceAnnotation<X> also records X's type name so the reading side can rebuild Complex,
 * IndexedDouble and IndexedLong positions from nested maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    ///<summary> TraceAxisInfo class </summary>
	public class TraceAxisInfo
    {
        private TracePointType _AxisType;
        private string _Unit;
        private string _Label;
        private TraceTimeFormat _TimeFormat;
        private bool _IsTimeAxis;

        /// <summary>
        /// Defaults to a non-time axis with eOleDateTime format; only TimeFormat and IsTimeAxis can
        /// change after construction.
        /// </summary>
        public TraceAxisInfo(TracePointType axisType, string unit, string lable)
        {
            _AxisType = axisType;
            _Unit = unit;
            _Label = lable;
            _TimeFormat = TraceTimeFormat.eOleDateTime;
            _IsTimeAxis = false;
        }

        public TraceAxisInfo(TracePointType axisType, string unit, string lable, bool bIsTime, TraceTimeFormat timeformat)
        {
            _AxisType = axisType;
            _Unit = unit;
            _Label = lable;
            _TimeFormat = timeformat;
            _IsTimeAxis = bIsTime;
        }

        /// <summary>
        /// Reads the keys that ToArgArray writes, casting the stored int values back to the enums;
        /// a missing key or a value of another type fails here.
        /// </summary>
        public TraceAxisInfo(ArgMap args)
        {
            _AxisType = (TracePointType)args["AxisType"];
            _Unit = (string)args["Unit"];
            _Label = (string)args["Label"];
            _TimeFormat = (TraceTimeFormat)args["TimeFormat"];
            _IsTimeAxis = args.GetBool("IsTimeAxis");
        }
        public TracePointType AxisType
        {
            get { return _AxisType; }
        }

        public string Unit
        {
            get { return _Unit; }
        }

        public string Label
        {
            get { return _Label; }
        }

        public TraceTimeFormat TimeFormat
        {
            get { return _TimeFormat; }
            set { _TimeFormat = value; }
        }

        public bool IsTimeAxis
        {
            get { return _IsTimeAxis; }
            set { _IsTimeAxis = value; }
        }

        /// <summary>
        /// Enums are written as their int values so the ArgMap constructor can cast them back.
        /// </summary>
        public ArgMap ToArgArray()
        {
            return new ArgMap() {
                { "AxisType", (int)AxisType },
                { "Unit", Unit },
                { "Label", Label },
                { "TimeFormat", (int)TimeFormat },
                { "IsTimeAxis", IsTimeAxis },
            };
        }
    }

    ///<summary> TraceMeasurements class </summary>
	public class TraceMeasurements
    {
        private string _TraceId;
        /// <summary>
        /// Keyed by label, so each label holds exactly one value.
        /// </summary>
        private Dictionary<string, double> _Measurements;

        public TraceMeasurements(string traceId)
        {
            _TraceId = traceId;
            _Measurements = new Dictionary<string, double>();
        }

        /// <summary>
        /// Expects Measurements to be a nested ArgMap with string keys and boxed double values; a
        /// value boxed as any other numeric type makes the unboxing cast throw.
        /// </summary>
        public TraceMeasurements(ArgMap args)
        {
            _TraceId = (string)args["TraceId"];
            ArgMap measurementArgMap = (ArgMap)args["Measurements"];
            _Measurements = new Dictionary<string, double>();
            IEnumerator keysEnum = measurementArgMap.Keys.GetEnumerator();
            while (keysEnum.MoveNext())
            {
                string label = (string)keysEnum.Current;
                double value = (double)(measurementArgMap[label]);
                AddMeasurement(label, value);
            }
        }

        public string TraceId
        {
            get { return _TraceId; }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the label is already present.
        /// </summary>
        public void AddMeasurement(string label, double value)
        {
            _Measurements.Add(label, value);
        }

        /// <summary>
        /// Returns the internal dictionary itself, so changes made through it alter this object.
        /// </summary>
        public Dictionary<string, double> GetAllMeasurements
        {
            get { return _Measurements; }
        }

        public ArgMap ToArgArray()
        {
            // Measurements go in as a nested ArgMap, the shape the ArgMap constructor reads back.
            var argMap = new ArgMap() { { "TraceId", TraceId } };
            ArgMap argMeasurements = new ArgMap(_Measurements);
            argMap.Add("Measurements", argMeasurements);
            return argMap;
        }
    }

    ///<summary> TraceAnnotation class </summary>
	public class TraceAnnotation<X>
    {
        private string _TraceId;
        private string _Note;
        private X _DataIndex;

        public TraceAnnotation(string traceId, X dataIndex, string note)
        {
            _TraceId = traceId;
            _Note = note;
            _DataIndex = dataIndex;
        }

        /// <summary>
        /// Picks how to rebuild DataIndex from the recorded XType: Complex, IndexedDouble and
        /// IndexedLong are decoded from nested maps, and anything else is cast directly. The cast
        /// through object must match X; for example, XType System.Numerics.Complex with X = double
        /// throws InvalidCastException.
        /// </summary>
        public TraceAnnotation(ArgMap args)
        {
            _TraceId = (string)args["TraceId"];
            _Note = (string)args["Note"];
            var typeName = (string)args["XType"];
            // Rewrites one namespace prefix to the other, so stored names that use the first
            // prefix can match the local type names.
            if (!String.IsNullOrEmpty(typeName) && typeName.Contains("Agilent"))
            {
                typeName = typeName.Replace("Agilent", "Keysight");
            }
            Type comp = typeof(Complex);
            Type ind = typeof(IndexedDouble);
            Type indL = typeof(IndexedLong);
            // string.CompareTo(null) returns a positive value, so a missing or null XType falls
            // through to the direct cast.
            if (comp.FullName.CompareTo(typeName) == 0)
            {
                var dataIndex = ((ArgMap)args["DataIndex"]).ToComplex();
                _DataIndex = (X)((System.Object)dataIndex);
            }
            else if (ind.FullName.CompareTo(typeName) == 0)
            {
                var dataIndex = new IndexedDouble((ArgMap)args["DataIndex"]);
                _DataIndex = (X)((System.Object)dataIndex);
            }
            else if (indL.FullName.CompareTo(typeName) == 0)
            {
                var dataIndex = new IndexedLong((ArgMap)args["DataIndex"]);
                _DataIndex = (X)((System.Object)dataIndex);
            }
            else
                _DataIndex = (X)((System.Object)args["DataIndex"]);
        }

        public string TraceId
        {
            get { return _TraceId; }
        }

        public string Note
        {
            get { return _Note; }
        }

        public X DataIndex
        {
            get { return _DataIndex; }
        }

        /// <summary>
        /// Throws NullReferenceException when X is a reference type and DataIndex is null.
        /// </summary>
        public override string ToString()
        {
            return "Index : " + _DataIndex.ToString() + " Desc : " + _Note;
        }

        /// <summary>
        /// XType records typeof(X).FullName, for example System.Numerics.Complex, which the ArgMap
        /// constructor compares against to choose how to decode DataIndex. The three special types
        /// are stored as nested maps, and any other value is stored as is.
        /// </summary>
        public ArgMap ToArgArray()
        {
            var argMap = new ArgMap();
            argMap.Add("TraceId", TraceId);
            argMap.Add("Note", _Note);
            argMap.Add("XType", typeof(X).FullName);
            if (typeof(X) == typeof(Complex))
            {
                Complex freq = (Complex)((System.Object)_DataIndex);
                argMap.Add("DataIndex", freq.ToArgArray());
            }
            else if (typeof(X) == typeof(Keysight.BenchVue.Common.TypeSystem.IndexedDouble))
            {
                var freq = (IndexedDouble)((System.Object)_DataIndex);
                argMap.Add("DataIndex", freq.ToArgArray());
            }
            else if (typeof(X) == typeof(Keysight.BenchVue.Common.TypeSystem.IndexedLong))
            {
                var freq = (IndexedLong)((System.Object)_DataIndex);
                argMap.Add("DataIndex", freq.ToArgArray());
            }
            else
                argMap.Add("DataIndex", _DataIndex);
            return argMap;
        }
    }
}
