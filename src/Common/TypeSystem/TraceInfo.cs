/*
 * Describes a trace by its id, measurement kind, axes, dimension, trace type and hardware channel,
 * and converts it to and from an ArgMap. The constructors work out the dimension from which axes
 * are present. Trace type and channel default to an analog trace on channel 1 and can be changed
 * later through their setters.
 */
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;

namespace Keysight.BenchVue.Common.TypeSystem
{
	public class TraceInfo
	{
		/// <summary>
		/// Chains to the four-argument constructor to set the axes, dimension and defaults, and
		/// then replaces the trace type.
		/// </summary>
		public TraceInfo (string traceId, MeasDataType measDataType, TraceAxisInfo xAxis,
						  TraceAxisInfo yAxis, TraceType oType) :
			this (traceId, measDataType, xAxis, yAxis)
		{
			_TraceType = oType;
		}

		public TraceInfo (string traceId, MeasDataType measDataType, TraceAxisInfo xAxis,
						  TraceAxisInfo yAxis)
		{
			_TraceId = traceId;
			_XAxis = xAxis;
			_YAxis = yAxis;
			_MeasurementType = measDataType;

			// The trace is two-dimensional only when both axes are given; a null on either side,
			// the y axis included, makes it one-dimensional.
			if (xAxis != null && yAxis != null) {
				_Dimension = TraceDimension.TwoDimension;
			} else {
				_Dimension = TraceDimension.OneDimension;
			}

			_TraceType = TraceType.AnalogTrace;
			_HWChannel = 1;
		}

		public TraceInfo (string traceId, MeasDataType measDataType, TraceAxisInfo yAxis)
		{
			_TraceId = traceId;
			_XAxis = null;
			_YAxis = yAxis;
			_MeasurementType = measDataType;
			_Dimension = TraceDimension.OneDimension;
			_TraceType = TraceType.AnalogTrace;
			_HWChannel = 1;
		}

		/// <summary>
		/// Enums are sent as ints and cast back. XAxis is optional, but every other key, YAxis
		/// included, must be present. Dimension is taken as stored, not worked out again from the
		/// axes.
		/// </summary>
		public TraceInfo (ArgMap args)
		{
			_TraceId = (string)args ["TraceId"];
			_MeasurementType = (MeasDataType)(int)args ["MeasDataType"];
			_Dimension = (TraceDimension)(int)args ["Dimension"];
			_TraceType = (TraceType)(int)args ["TraceType"];

			_HWChannel = (int)args ["HWChannel"];

			if (args.ContainsKey ("XAxis")) {
				_XAxis = new TraceAxisInfo ((ArgMap)args ["XAxis"]);
			} else {
				_XAxis = null;
			}

			_YAxis = new TraceAxisInfo ((ArgMap)args ["YAxis"]);
		}

		public string TraceId {
			get { return _TraceId; }
		}

		public TraceAxisInfo XAxis {
			get { return _XAxis; }
		}

		public TraceAxisInfo YAxis {
			get { return _YAxis; }
		}

		public MeasDataType MeasDataType {
			get { return _MeasurementType; }
		}

		public TraceDimension Dimension {
			get { return _Dimension; }
		}

		public TraceType TraceType {
			get { return _TraceType; }
			set { _TraceType = value; }
		}

		public int HWChannel {
			get { return _HWChannel; }
			set { _HWChannel = value; }
		}

		public ArgMap ToArgArray ()
		{
			ArgMap mTraceInfo = new ArgMap ();

			mTraceInfo.Add ("TraceId", TraceId);
			mTraceInfo.Add ("MeasDataType", (int)_MeasurementType);
			mTraceInfo.Add ("Dimension", (int)Dimension);
			mTraceInfo.Add ("TraceType", (int)this.TraceType);
			mTraceInfo.Add ("HWChannel", HWChannel);

			if (XAxis != null) {
				mTraceInfo.Add ("XAxis", XAxis.ToArgArray ());
			}

			// YAxis is written without a null check, so it must be non-null when this runs.
			mTraceInfo.Add ("YAxis", YAxis.ToArgArray ());

			return mTraceInfo;
		}

		private string _TraceId;
		private TraceAxisInfo _XAxis;
		private TraceAxisInfo _YAxis;
		private MeasDataType _MeasurementType;
		private TraceDimension _Dimension;
		private TraceType _TraceType;
		private int _HWChannel;
	}
}
