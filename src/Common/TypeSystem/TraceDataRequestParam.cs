using System;
using System.Numerics;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;

namespace Keysight.BenchVue.Common.TypeSystem
{
	/// <summary>
	/// Trace Data Request Parameter
	/// </summary>
	public class TraceDataRequestParam<X, Y>
	{
		/// <summary>
		/// StartCount, NoOfPoints and MaxPoint start at zero, and XStart and XSpan start at
		/// default(X) until they are set.
		/// </summary>
		public TraceDataRequestParam (string traceId)
		{
			_TraceId = traceId;
			_MaxPoint = 0;
		}

		public TraceDataRequestParam (ArgMap args)
		{
			_TraceId = (string)args ["TraceId"];
			_MaxPoint = (int)args ["MaxPoint"];
			_nStartCount = (long)args ["StartCount"];
			_nNoOfPoints = (long)args ["NoOfPoints"];
			// The sender's type name decides how XStart and XSpan are rebuilt. A Complex value
			// arrives as a nested map. Any other type is cast directly, so X must match the stored
			// type or the cast throws InvalidCastException.
			string traceType = (string)args ["XTracePointType"];

			if (typeof(Complex).FullName.CompareTo (traceType) == 0) {
				object tempValue;

				tempValue = ((ArgMap)args ["XStart"]).ToComplex ();
				_XStart = (X)tempValue;

				tempValue = ((ArgMap)args ["XSpan"]).ToComplex ();
				_XSpan = (X)tempValue;

			} else {
				_XStart = (X)args ["XStart"];
				_XSpan = (X)args ["XSpan"];
			}

		}

		public string TraceId {
			get { return _TraceId; }
		}

		public X XStart {
			get { return _XStart; }
			set { _XStart = value; }
		}

		public X XSpan {
			get { return _XSpan; }
			set { _XSpan = value; }
		}

		/// <summary>
		/// This property is used for only Complex type Trace.
		/// StartCount and NoOfPoints in combination controls reqeusted datapoints.
		/// The StartCount is starting point, NoOfPoints is required count from starting point.
		/// </summary>
		public Int64 StartCount {
			get { return _nStartCount; }
			set { _nStartCount = value; }
		}

		/// <summary>
		/// This property is used for only Complex type Trace.
		/// StartCount and NoOfPoints in combination controls reqeusted datapoints. 
		/// The StartCount is starting point, NoOfPoints is required count from starting point.
		/// </summary>
		public Int64 NoOfPoints {
			get { return _nNoOfPoints; }
			set { _nNoOfPoints = value; }
		}

		public int MaxPoint {
			get { return _MaxPoint; }
			set { _MaxPoint = value; }
		}

		public ArgMap ToArgArray ()
		{
			ArgMap reqParamMap = new ArgMap ();

			reqParamMap.Add ("TraceId", TraceId);
			reqParamMap.Add ("MaxPoint", MaxPoint);
			reqParamMap.Add ("StartCount", StartCount);
			reqParamMap.Add ("NoOfPoints", NoOfPoints);

			// The full name of X is written so that the ArgMap constructor can choose the Complex
			// path. Complex values go out as nested maps and all others as plain values.
			Type tXType = typeof(X);
			Type complexType = typeof(Complex);
			reqParamMap.Add ("XTracePointType", tXType.FullName);

			if (tXType != complexType) {
				reqParamMap.Add ("XStart", XStart);
			} else {
				Complex cValue = (Complex)((Object)XStart);
				reqParamMap.Add ("XStart", cValue.ToArgArray ());
			}

			if (tXType != complexType) {
				reqParamMap.Add ("XSpan", XSpan);
			} else {
				Complex cValue = (Complex)((Object)XSpan);
				reqParamMap.Add ("XSpan", cValue.ToArgArray ());
			}

			return reqParamMap;
		}

		private string _TraceId;
		private X _XStart;
		private X _XSpan;
		private int _MaxPoint;
		private Int64 _nStartCount;
		private Int64 _nNoOfPoints;
	}
}
