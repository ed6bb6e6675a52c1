using System;
using System.Collections;
using System.Collections.Generic;
using Keysight.BenchVue.Common.TypeSystem.Interop;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
#region DataManagerTestMetaData Class
	
	/// <summary>
	/// This contains all meta data of a trace acquisition
	/// </summary> 
	public class DataManagerTestsMetaData
	{		
		/// <summary>
		/// Application to record count mapping
		/// </summary>
		private SortedList<string, int> _mapApplication2RecCount;

		/// <summary>
		/// Instrument To record count mapping
		/// </summary>
		private SortedList<string, int> _mapInst2RecCount;

		/// <summary>
		/// Test start date
		/// </summary>
		private DateTime _StartDate;

		/// <summary>
		/// test end date
		/// </summary>
		private DateTime _endDate;

		/// <summary>
		/// Total count of records
		/// </summary>
		private int _nTotalrecordCount;

		/// <summary>
		/// Application to Record count mapping
		/// </summary>
		public SortedList<string, int> Application2RecCount
		{
			get { return _mapApplication2RecCount; }
			set { _mapApplication2RecCount = value; }
		}

		/// <summary>
		/// Instrument to record count mapping
		/// </summary>
		public SortedList<string, int> Inst2RecCount
		{
			get { return _mapInst2RecCount; }
			set { _mapInst2RecCount = value; }
		}

		/// <summary>
		/// Default start date of test
		/// </summary>
		public DateTime DefaultStartDate
		{
			get { return _StartDate; }
			set { _StartDate = value; }
		}
		/// <summary>
		/// Default end date of test
		/// </summary>
		public DateTime DefaultEndDate
		{
			get { return _endDate; }
			set { _endDate = value; }
		}

		/// <summary>
		/// Total number of records
		/// </summary>
		public int TotalRecordCount
		{
			get { return _nTotalrecordCount; }
			set { _nTotalrecordCount = value; }
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DataManagerTestsMetaData()
		{
			// Both maps exist after either constructor. Only the public setters can make them
			// null, and ToArgArray checks for that.
			Init();
		}

        /// <summary>
        /// Constructor to create all meta data of a trace acquisition
        /// </summary>
        /// <param name="args"></param>
        public DataManagerTestsMetaData(ArgMap args)
        {
            //Create Containers
            Init();

            //Retrieve start and end date
            if (args.ContainsKey("StartDate"))
            {
                // The value must be a boxed double, as ToArgArray writes it; a boxed int or float
                // throws on the unboxing cast. OLE date 1.5 is noon on 31 December 1899.
                _StartDate = DateTime.FromOADate((double)args["StartDate"]);
            }
            if (args.ContainsKey("EndDate"))
            {
                _endDate = DateTime.FromOADate((double)args["EndDate"]);
            }

            //Retrieve Total number of records
            if (args.ContainsKey("RecordCount"))
            {
                // The total is stored as read. Nothing here checks it against the per-instrument
                // or per-application counts.
                _nTotalrecordCount = args.GetInt("RecordCount");
            }

            //Retrieve Instruments
            if (args.ContainsKey("Instruments"))
            {
                // Expects a nested ArgMap of name to count. Null names are skipped, and a repeated
                // name overwrites the earlier count instead of throwing.
                ArgMap instruments = (ArgMap)args["Instruments"];
                foreach (string inst in instruments.Keys)
                {
                    if (inst != null)
                    {
                        _mapInst2RecCount[inst] = instruments.GetInt(inst);
                    }
                }
            }

            // The key is the singular "Application", matching what ToArgArray writes.
            if (args.ContainsKey("Application"))
            {
                ArgMap applications = (ArgMap)args["Application"];
                foreach (string app in applications.Keys)
                {
                    if (app != null)
                    {
                        _mapApplication2RecCount[app] = applications.GetInt(app);
                    }
                }
            }
        }

        /// <summary>
        /// Used to initialize variables
        /// </summary>
        void Init()
		{
			//Create a map of Application to record count
			_mapApplication2RecCount = new SortedList<string, int>();
			//Create a map of Instrument to record count
			_mapInst2RecCount = new SortedList<string, int>();
		}

        /// <summary>
        /// Converts the class object to ArgMap 
        /// </summary>
        /// <returns></returns>
        public ArgMap ToArgArray()
        {
            ArgMap oTMetaData = new ArgMap();

            int i = 0;

            if (this._mapInst2RecCount != null)
            {
                ArgMap oInsRecCountmap = new ArgMap();
                // Keys[i] and Values[i] belong to the same entry, so entries are copied in the
                // map's sorted key order.
                for (i = 0; i < this._mapInst2RecCount.Count; i++)
                    oInsRecCountmap.Add(this._mapInst2RecCount.Keys[i], this._mapInst2RecCount.Values[i]);

                oTMetaData.Add("Instruments", oInsRecCountmap);
            }
            if (this._mapApplication2RecCount != null)
            {
                ArgMap omapappRecCount = new ArgMap();
                for (i = 0; i < this._mapApplication2RecCount.Count; i++)
                    omapappRecCount.Add(this._mapApplication2RecCount.Keys[i], this._mapApplication2RecCount.Values[i]);

                oTMetaData.Add("Application", omapappRecCount);
            }
            // Dates are always written. An unset DateTime.MinValue becomes 0.0, which reads back
            // as 30 December 1899, not as MinValue.
            oTMetaData.Add("StartDate", this._StartDate.ToOADate());
            oTMetaData.Add("EndDate", this._endDate.ToOADate());
            oTMetaData.Add("RecordCount", this._nTotalrecordCount);

            return oTMetaData;
        }

    }
	#endregion
   
}
