/*
 * Holds one trace as an id plus arrays of points and annotations, and converts it to and from the
 * ArgMap/ArgList form used by the protocol layer. The ArgMap constructor rebuilds each point and
 * annotation from its own nested map. ToArgArray does the reverse by calling each element's
 * ToArgArray, so both element types must read the same keys they write for a round trip to work.
 */
using System;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;

namespace Keysight.BenchVue.Common.TypeSystem
{
	/// <summary>
	/// Data Trace 
	/// </summary>
	public class DataTrace<X, Y>
	{
		public DataTrace (string traceId, TracePoint<X, Y>[] data,
						  TraceAnnotation<X>[] annotation)
		{
			_TraceId = traceId;
			_Data = data;
			_Annotation = annotation;
		}

		/// <summary>
		/// TraceId is required, while Data and Annotation are optional. A missing key and an empty
		/// list both leave the array null, so an empty array written by ToArgArray is read back as
		/// null.
		/// </summary>
		public DataTrace (ArgMap args)
		{
			_TraceId = (string)args ["TraceId"];

			if (args.ContainsKey ("Data")) {
				ArgList dataArray = (ArgList)args ["Data"];
				if (dataArray.Count > 0) {
					_Data = new TracePoint<X, Y> [dataArray.Count];
					for (int i = 0; i < dataArray.Count; i++) {
						// Each list entry must already be an ArgMap; the cast throws for any other
						// entry.
						TracePoint<X, Y> p2D = new TracePoint<X, Y> (
							(ArgMap)dataArray [i]);
						_Data [i] = p2D;
					}
				}
			}

			if (args.ContainsKey ("Annotation")) {
				ArgList anotateArray = (ArgList)args ["Annotation"];
				if (anotateArray.Count > 0) {
					_Annotation = new TraceAnnotation<X> [anotateArray.Count];
					for (int i = 0; i < anotateArray.Count; i++) {
						TraceAnnotation<X> anoat = new TraceAnnotation<X> (
							(ArgMap)anotateArray [i]);
						_Annotation [i] = anoat;
					}
				}
			}
		}

		/// <summary>
		/// Identify specific Trace
		/// </summary>
		public string TraceId {
			get { return _TraceId; }
		}

		/// <summary>
		/// Array of TracePoint
		/// </summary>
		public TracePoint<X, Y>[] Data {
			get { return _Data; }
		}

		/// <summary>
		/// Array of annotated Trace Point
		/// </summary>
		public TraceAnnotation<X>[] Annotation {
			get { return _Annotation; }
		}

		public ArgMap ToArgArray ()
		{
			ArgMap DataTraceArgMap = new ArgMap ();

			DataTraceArgMap.Add ("TraceId", TraceId);

			// A null array is left out of the map instead of being written, which matches the
			// optional keys that the ArgMap constructor reads.
			if (Data != null) {
				ArgList dataArray = new ArgList ();

				for (int i = 0; i < Data.Length; i++) {
					TracePoint<X, Y> data = Data [i];
					dataArray.Add (data.ToArgArray ());
				}

				DataTraceArgMap.Add ("Data", dataArray);
			}

			if (Annotation != null) {
				ArgList annotationList = new ArgList ();

				for (int i = 0; i < Annotation.Length; i++) {
					TraceAnnotation<X> annotation = Annotation [i];
					annotationList.Add (annotation.ToArgArray ());
				}

				DataTraceArgMap.Add ("Annotation", annotationList);
			}

			return DataTraceArgMap;
		}

		private string _TraceId;
		private TracePoint<X, Y> [] _Data;
		private TraceAnnotation<X> [] _Annotation;
	}
}
