/*
 * Holds one test record and turns it into SQL text for a Tests table, into an ArgMap for
 * client/server transfer, and back again from a DataRow or an ArgMap. The same object also acts as
 * a search filter. Its name, file, description, instrument list, application-model list and
 * date-range fields feed WhereClause and CustomWhereClause, which each return a complete SELECT
 * statement. Dates are stored and sent as OLE Automation doubles (ToOADate/FromOADate).
 * GetMetaDataSQLcommands produces three summary queries, and UpdateMetaDataFrom folds each result
 * table into a DataManagerTestsMetaData object. Most property setters raise PropertyChanged only
 * when the value differs.
 */
namespace Keysight.BenchVue.Common.TypeSystem
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Globalization;
    using Keysight.CommunicationsFabric.Protocol;
    using System.ComponentModel;

    /// <summary>
    /// A dataManagerTest is a BenchVue application user interface component that allows users to add,
    /// access, change, and delete test data. It is a BenchVue Common data type.
    /// </summary>
    /// <example>where TestName is myTest</example>
    /// <example>where PrimaryFile can be within a workspace or out of workspace and localized.</example>
    /// <example>where FileContentDesc can be a csv data file.</example>
    /// <example>where AppModel can be "Consolide PLTS"</example>
    /// <example>where instrument can be a Flex DCA</example>
    /// <example>DateAcquisition can be Apr 28, 2020 12:35:4 PM</example>
    public class DataManagerTest
    {
        /// <summary>
        /// The search text 
        /// </summary>
        private string _SearchText;

        /// <summary>
        /// The test name
        /// </summary>
        private string _TestName;

        /// <summary>
        /// The test content file description
        /// </summary>
        private string _FileContentDesc;

        /// <summary>
        /// The test primary file
        /// </summary>
        private string _PrimaryFile;

        /// <summary>
        /// The application model name
        /// </summary>
        private string _AppModel;

        /// <summary>
        /// The date this test was acquired
        /// </summary>
        private DateTime _DateCreated;

        /// <summary>
        /// The date this test was stopped
        /// </summary>
        private DateTime _DateEnd;

        /// <summary>
        /// The instrument name(s)
        /// </summary>
        private string _Instrument;

        /// <summary>
        /// The instruments list
        /// </summary>
        private List<String> _Instruments;
        /// <summary>
        /// The application model list to search for when used to select tests from the data manager
        /// </summary>
        private List<string> _AppModelListSearchCriteria;
        /// <summary>
        /// The start date for date selection criteria
        /// </summary>
        private DateTime _StartDateSearchCriteria;
        /// <summary>
        /// The end date for last the date selection criteria
        /// </summary>
        private DateTime _EndDateSearchCriteria;

        /// <summary>
        /// Init does not set this field, so it keeps the default false; the Pinned setter raises
        /// PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        private bool _Pinned;
        /// <summary>
        /// Occurs when property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataManagerTest"/> class.
        /// </summary>
        public DataManagerTest()
        {
            // Init must run first because the string setters call CompareTo on the current field
            // value, so each string field needs a non-null starting value.
            this.Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataManagerTest"/> class.
        /// </summary>
        /// <param name="row">The row.</param>
        public DataManagerTest(DataRow row)
        {
            // Init runs before the property assignments below so that each setter compares against
            // "" and its PropertyChanged call finds a valid field to replace.
            this.Init();
            // For a DBNull column, "as string" yields null; "".CompareTo(null) returns 1, so the
            // setter stores that null in the field.
            this.TestName = row["TestName"] as string;
            this.PrimaryFile = row["PrimaryFile"] as string;
            // The FileContentDesc column feeds the TestDescription property, which is backed by
            // _FileContentDesc.
            this.TestDescription = row["FileContentDesc"] as string;
            this.AppModel = row["AppModel"] as string;
            // Assigned to the field directly, so no Instruments notification is raised; the column
            // holds names joined with commas as SerializeInstruments writes them.
            this._Instruments = DeserializeInstruments(row["Instruments"] as string);
            // The NUMERIC column arrives boxed as decimal, so it is unboxed as decimal and then
            // converted; a direct (double) cast on a boxed decimal throws InvalidCastException.
            // The fraction is the time of day, e.g. x.5 is noon.
            this.DateAndTimeOfCreation = DeserializeDateTime((double)(decimal)row["DateCreated"]);
            this.DateAndTimeWhenStopped = DeserializeDateTime((double)(decimal)row["DateEnd"]);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init()
        {
            // Every string field starts as "" so that the CompareTo calls in the setters have a
            // non-null left side.
            this._SearchText = "";
            this._TestName = "";
            this._FileContentDesc = "";
            this._PrimaryFile = "";
            this._AppModel = "";
            // The search-criteria dates are not touched here and stay at DateTime.MinValue, which
            // WhereClause, CustomWhereClause and ToArgArray all treat as "no date filter".
            this._DateCreated = DateTime.Now;
            this._DateEnd = DateTime.Now;
            this._Instrument = "";
            this._AppModelListSearchCriteria = new List<string>();
            this._Instruments = new List<String>();
        }

        /// <summary>
        /// Called when the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local before the null check, so a handler that
            // unsubscribes between the check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                var eventArgs = new PropertyChangedEventArgs(propertyName);
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DataManagerTest"/> is pinned.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pinned; otherwise, <c>false</c>.
        /// </value>
        public bool Pinned
        {
            get
            {
                return this._Pinned;
            }

            set
            {
                this._Pinned = value;
                OnPropertyChanged("Pinned");
            }
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>
        /// The search text.
        /// </value>
        public string SearchText
        {
            get
            {
                return this._SearchText;
            }

            set
            {
                // The event is raised only when CompareTo reports a difference. A null new value
                // compares unequal to any string and is stored.
                if (this._SearchText.CompareTo(value) != 0)
                {
                    this._SearchText = value;
                    OnPropertyChanged("SearchText");
                }
            }
        }
        /// <summary>
        /// Gets or sets the test name: a name that the user can click to select a test from the data manager.
        /// </summary>
        /// <value>
        /// The name of the test name.
        /// </value>
        public string TestName
        {
            get
            {
                return this._TestName;
            }

            set
            {
                if (this._TestName.CompareTo(value) != 0)
                {
                    this._TestName = value;
                    OnPropertyChanged("TestName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the test description which is displayed in the test summary.
        /// </summary>
        /// <value>
        /// The test description.
        /// </value>
        public string TestDescription
        {
            get
            {
                return this._FileContentDesc;
            }

            set
            {
                if (this._FileContentDesc.CompareTo(value) != 0)
                {
                    this._FileContentDesc = value;
                    // The notification carries the column name FileContentDesc rather than the
                    // property name TestDescription.
                    OnPropertyChanged("FileContentDesc");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the test primary file.
        /// </summary>
        /// <value>
        /// The name of the test primary file.
        /// </value>
        public string PrimaryFile
        {
            get
            {
                return this._PrimaryFile;
            }

            set
            {
                if (this._PrimaryFile.CompareTo(value) != 0)
                {
                    this._PrimaryFile = value;
                    OnPropertyChanged("PrimaryFile");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the current application model.
        /// </summary>
        /// <value>
        /// The name of the currently selected application.
        /// </value>
        public string AppModel
        {
            get
            {
                return this._AppModel;
            }

            set
            {
                if (this._AppModel.CompareTo(value) != 0)
                {
                    this._AppModel = value;
                    OnPropertyChanged("AppModel");
                }
            }
        }
        /// <summary>
        /// Gets or sets the name(s) of the current instrument.
        /// </summary>
        /// <value>
        /// The name(s) of the currently selected instrument.
        /// </value>
        public string Instrument
        {
            get
            {
                // With no entries the getter returns ""; with one entry it returns that entry
                // unchanged. With more, entries are joined with " , ", e.g. ["A","B"] gives "A ,
                // B". This differs from the plain comma used by SerializeInstruments.
                if (this._Instruments.Count == 0)
                    return "";
                else if (this._Instruments.Count == 1)
                    return this._Instruments[0];

                string retVal = "";
                foreach (string instrumentEntry in this._Instruments)
                {
                    // An empty entry seen while retVal is still empty is absorbed, so ["","B","C"]
                    // yields "B , C".
                    if (string.IsNullOrEmpty(retVal))
                    {
                        retVal = instrumentEntry;
                    }
                    else
                    {
                        retVal = retVal + " , " + instrumentEntry;
                    }
                }
                return retVal;
            }

            set
            {
                if (this._Instrument.CompareTo(value) != 0)
                {
                    // Setting Instrument replaces the whole list with a single-entry list,
                    // discarding any earlier entries.
                    this._Instruments = new List<string>();
                    this._Instruments.Add(value);
                    OnPropertyChanged("Instrument");
                }
            }
        }
        /// <summary>
        /// Gets or sets the instruments.
        /// </summary>
        /// <value>
        /// The instruments.
        /// </value>
        public List<String> Instruments
        {
            get { return _Instruments; }
            set
            {
                // The caller's list object is stored as is, so later changes to it show up here;
                // no PropertyChanged is raised.
                _Instruments = value;
            }
        }

        /// <summary>
        /// Gets or sets the date when the test was started.
        /// </summary>
        /// <value>
        /// The date and time of test start.
        /// </value>
        public DateTime DateAndTimeOfCreation
        {
            get
            {
                return this._DateCreated;
            }

            set
            {
                // ToBinary encodes both ticks and Kind, so the same ticks with a different
                // DateTimeKind still count as a change and raise the event.
                if (this._DateCreated.ToBinary() != value.ToBinary())
                {
                    this._DateCreated = value;
                    OnPropertyChanged("DateAndTimeOfCreation");
                }
            }
        }

        /// <summary>
        /// Gets or sets the date and time when the test was stopped.
        /// </summary>
        /// <value>
        /// The date and time when test was stopped.
        /// </value>
        public DateTime DateAndTimeWhenStopped
        {
            get
            {
                return this._DateEnd;
            }

            set
            {
                if (this._DateEnd.ToBinary() != value.ToBinary())
                {
                    this._DateEnd = value;
                    OnPropertyChanged("DateAndTimeWhenStopped");
                }
            }
        }
        /// <summary>
        /// Adds the instruments entry.
        /// </summary>
        /// <param name="oValue">The value.</param>
        public void AddInstrumentsEntry(string oValue)
        {
            // Duplicates are allowed; the same name can be added twice and will appear twice in
            // serialized and SQL output.
            this._Instruments.Add(oValue);
            this.OnPropertyChanged("Instruments");
        }

        /// <summary>
        /// Removes the instruments entry.
        /// </summary>
        /// <param name="oValue">The value.</param>
        public void RemoveInstrumentsEntry(string oValue)
        {
            // List.Remove drops only the first matching entry and does nothing if the entry is
            // absent, but the notification is raised either way.
            this._Instruments.Remove(oValue);
            this.OnPropertyChanged("Instruments");
        }

        /// <summary>
        /// Add a new model entry
        /// </summary>
        /// <param name="oValue">The value.</param>
        public void AddAppModelListSearchCriteriaEntry(string oValue)
        {
            // The list is used by WhereClause as an exact IN set, and by CustomWhereClause and
            // GetMetaDataSQLcommands as filters on AppModel.
            this._AppModelListSearchCriteria.Add(oValue);
            this.OnPropertyChanged("AppModelListSearchCriteria");
        }

        /// <summary>
        /// Remove a model entry
        /// </summary>
        /// <param name="oValue">The value.</param>
        public void RemoveAppModelListSearchCriteriaEntry(string oValue)
        {
            this._AppModelListSearchCriteria.Remove(oValue);
            this.OnPropertyChanged("AppModelListSearchCriteria");
        }

        /// <summary>
        /// Is the application in search criteria.
        /// </summary>
        /// <param name="oValue">The value.</param>
        /// <returns></returns>
        public bool IsApplicationInSearchCriteria(string oValue)
        {
            bool retVal = false;
            // List.Contains uses default string equality, which is case-sensitive and ordinal, so
            // "plts" does not match "PLTS".
            if (this._AppModelListSearchCriteria.Contains(oValue))
                retVal = true;

            return retVal;
        }

        /// <summary>
        /// Gets or sets the start date when the test was started.
        /// </summary>
        /// <value>
        /// The start date and time of test start.
        /// </value>
        public DateTime StartDateSearchCriteria
        {
            get
            {
                return this._StartDateSearchCriteria;
            }

            set
            {
                // This compares by OA date value, so DateTimeKind is ignored here, unlike the
                // creation and stop date setters, which compare with ToBinary.
                if (this._StartDateSearchCriteria.ToOADate() != value.ToOADate())
                {
                    this._StartDateSearchCriteria = value;
                    OnPropertyChanged("StartDateSearchCriteria");
                }
            }
        }

        /// <summary>
        /// Gets or sets the end date when the test was started.
        /// </summary>
        /// <value>
        /// The end date and time of test start.
        /// </value>
        public DateTime EndDateSearchCriteria
        {
            get
            {
                return this._EndDateSearchCriteria;
            }

            set
            {
                if (this._EndDateSearchCriteria.ToOADate() != value.ToOADate())
                {
                    this._EndDateSearchCriteria = value;
                    OnPropertyChanged("EndDateSearchCriteria");
                }
            }
        }

        /// <summary>
        /// Creates a table in a database for the recordset of Test manager objects
        /// </summary>
        /// <returns>A string that contains the SQL statement string.</returns>
        public static string CreateSchemaString()
        {
            // The format string has no placeholders, so string.Format returns the text unchanged.
            // TestID is left out of InsertString so the database supplies it, and both date
            // columns hold OA doubles.
            string retVal = string.Format(
                CultureInfo.InvariantCulture,
                "CREATE TABLE Tests (TestID INTEGER PRIMARY KEY, TestName TEXT, PrimaryFile TEXT, FileContentDesc TEXT, AppModel TEXT, Instruments TEXT, DateCreated NUMERIC ,DateEnd NUMERIC );");
            return retVal;
        }
        /// <summary>
        /// Generates the string appropriate for invoking an insert SQL database command
        /// </summary>
        /// <returns>any string</returns>
        public string InsertString()
        {
            string testName = this.TestName;
            string primaryFile = this.PrimaryFile;
            // Each single quote is doubled so it stays inside the SQL string literal, e.g.
            // ref'2_gfe becomes 'ref''2_gfe'.
            if (testName.Contains("'"))
            {
                testName = testName.Replace("'", "''"); //handle characters such as "ref'2_gfe"
            }

            if (primaryFile.Contains("'"))
            {
                primaryFile = primaryFile.Replace("'", "''");
            }
            // Invariant culture makes the OA date doubles use '.' as the decimal separator
            // whatever the machine locale, e.g. 43949.5 rather than 43949,5.
            string retVal = string.Format(
                CultureInfo.InvariantCulture,
                "INSERT INTO Tests (TestName, PrimaryFile, FileContentDesc, AppModel, Instruments, DateCreated , DateEnd ) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', {6} );",
                testName,
                primaryFile,
                EscapeSql(this.TestDescription),
                EscapeSql(this.AppModel),
                EscapeSql(this.SerializeInstruments()),
                SerializeDateTime(this._DateCreated),
                SerializeDateTime(this._DateEnd));

            return retVal;
        }

        /// <summary>
        /// Generates the string appropriate for invoking an update SQL database command
        /// </summary>
        /// <returns>any string</returns>
        public string UpdateString()
        {
            string testName = this.TestName;
            string primaryFile = this.PrimaryFile;
            if (testName.Contains("'"))
            {
                testName = testName.Replace("'", "''");
            }

            if (primaryFile.Contains("'"))
            {
                primaryFile = primaryFile.Replace("'", "''");
            }
            // The WHERE clause matches on TestName alone, so every row with that name receives the
            // new values and TestName itself is never changed by this statement.
            string retVal = string.Format(
                CultureInfo.InvariantCulture,
                "UPDATE  Tests SET  PrimaryFile='{0}', FileContentDesc='{1}', AppModel='{2}', Instruments='{3}', DateCreated={4} , DateEnd={5} WHERE TestName='{6}';",
                primaryFile,
                EscapeSql(this.TestDescription),
                EscapeSql(this.AppModel),
                EscapeSql(this.SerializeInstruments()),
                SerializeDateTime(this._DateCreated),
                SerializeDateTime(this._DateEnd),
                testName);

            return retVal;
        }

        /// <summary>
        /// Generates the string appropriate for invoking a delete SQL database command
        /// </summary>
        /// <returns>any string</returns>
        public string DeleteString()
        {
            string testName = this.TestName;
            string primaryFile = this.PrimaryFile;
            if (testName.Contains("'"))
            {
                testName = testName.Replace("'", "''");
            }

            if (primaryFile.Contains("'"))
            {
                primaryFile = primaryFile.Replace("'", "''");
            }
            // LIKE is used without added wildcards, so plain values match as equality while any %
            // or _ in the name or file still act as LIKE patterns.
            string retVal = string.Format(CultureInfo.InvariantCulture, "DELETE FROM Tests WHERE TestName like '{0}' AND PrimaryFile like '{1}';", testName, primaryFile);

            return retVal;
        }

        /// <summary>
        /// Generates the string appropriate for invoking a select SQL database command
        /// </summary>
        /// <param name="whereClause">where clause</param>
        /// <returns>any string</returns>
        public static string SelectString(string whereClause)
        {
            // The clause is inserted verbatim after WHERE, so the caller must pass a complete SQL
            // condition without the WHERE keyword.
            string retVal = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Tests WHERE {0};", whereClause);
            return retVal;
        }

        /// <summary>
        /// Generates the string appropriate for invoking a where clause SQL database command
        /// </summary>
        /// <returns>any string</returns>
        public string WhereClause()
        {
            // Despite its name, this returns a full SELECT statement. Each active filter is
            // appended followed by " AND ", and the final AND is cut off before wrapping. Example:
            // TestName "t1" plus app models ["A","B"] gives SELECT * FROM Tests WHERE TestName
            // like 't1' AND  AppModel IN ('A' , 'B' )  ;
            string retVal = "";
            // A TestName without % or _ matches the stored name exactly, because no wildcards are
            // added here.
            if ((this.TestName != null) && (this.TestName.Count() > 0))
            {
                retVal += string.Format(CultureInfo.InvariantCulture, "TestName like '{0}'", EscapeSql(this.TestName));
                retVal = DataManagerTest.AndHelper(retVal);
            }

            if ((this.PrimaryFile != null) && (this.PrimaryFile.Count() > 0))
            {
                retVal += string.Format(CultureInfo.InvariantCulture, " PrimaryFile Like '{0}'", EscapeSql(this.PrimaryFile));
                retVal = DataManagerTest.AndHelper(retVal);
            }

            if ((this.TestDescription != null) && (this.TestDescription.Count() > 0))
            {
                retVal += string.Format(CultureInfo.InvariantCulture, " FileContentDesc like '{0}'", EscapeSql(this.TestDescription));
                retVal = DataManagerTest.AndHelper(retVal);
            }

            // The IN list matches AppModel values exactly; each entry is quoted and separated by "
            // , ".
            if ((this._AppModelListSearchCriteria != null) && ((this._AppModelListSearchCriteria.Count) > 0))
            {
                retVal += " AppModel IN (";
                for (int k = 0; k < this._AppModelListSearchCriteria.Count(); k++)
                {
                    string appEntry = this._AppModelListSearchCriteria[k];
                    retVal += string.Format(CultureInfo.InvariantCulture, "'{0}'", EscapeSql(appEntry));
                    if (k < this._AppModelListSearchCriteria.Count() - 1)
                        retVal += " , ";

                }
                retVal += " ) ";
                retVal = DataManagerTest.AndHelper(retVal);
            }

            // The IN test compares against the whole serialized Instruments column, so a record
            // stored as "A,B" matches only an entry "A,B", not "A".
            if ((this._Instruments != null) && ((this._Instruments.Count) > 0))
            {
                retVal += " Instruments IN (";
                for (int k = 0; k < this._Instruments.Count(); k++)
                {
                    string instrumentEntry = this._Instruments[k];
                    retVal += string.Format(CultureInfo.InvariantCulture, "'{0}'", EscapeSql(instrumentEntry));
                    if (k < this._Instruments.Count() - 1)
                        retVal += " , ";
                }
                retVal += " ) ";
                retVal = DataManagerTest.AndHelper(retVal);
            }

            // MinValue means "unset". The second check keeps only dates with a positive OA value,
            // i.e. later than the OA epoch; MinValue itself converts to 0.
            if (this.StartDateSearchCriteria > DateTime.MinValue)
            {
                if (this.StartDateSearchCriteria.ToOADate() > 0)
                {
                    // Floor moves the start to midnight so the whole first day is included, e.g.
                    // 43949.6 becomes >=43949.
                    double startDateFix = Math.Floor(this.StartDateSearchCriteria.ToOADate());
                    retVal += string.Format(CultureInfo.InvariantCulture, " DateCreated >={0}", startDateFix);
                    retVal = DataManagerTest.AndHelper(retVal);
                }
            }

            if (this.EndDateSearchCriteria > DateTime.MinValue)
            {
                if (this.EndDateSearchCriteria.ToOADate() > 0)
                {
                    // Ceiling moves the end to the next midnight so the whole last day is
                    // included, e.g. 43950.2 becomes <=43951.
                    double endDateFix = Math.Ceiling(this.EndDateSearchCriteria.ToOADate());
                    retVal += string.Format(CultureInfo.InvariantCulture, " DateCreated <={0}", endDateFix);
                    retVal = DataManagerTest.AndHelper(retVal);
                }
            }

            // Every filter above ends with AndHelper, so a non-empty result ends with " AND ".
            // LastIndexOf finds that final AND and Substring drops it before wrapping.
            if (retVal.Length > 0)
            {
                if (retVal.EndsWith(" AND "))
                {
                    retVal = retVal.Substring(0, retVal.LastIndexOf("AND"));
                    retVal = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Tests WHERE {0};", retVal);
                }

                if (retVal.EndsWith(" OR "))
                {
                    retVal = retVal.Substring(0, retVal.LastIndexOf("OR"));
                    retVal = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Tests WHERE {0};", retVal);
                }
            }
            else
            {
                // With no filters at all, the statement selects every row.
                retVal = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Tests;");
            }
            return retVal;
        }

        /// <summary>
        /// Generates the string appropriate for invoking a custom where clause SQL database command
        /// </summary>
        /// <returns>any string</returns>
        public string CustomWhereClause()
        {
            // Also returns a full SELECT. SearchText is matched as a substring ('%text%') against
            // TestName, AppModel and Instruments, with the three tests OR'd inside one pair of
            // parentheses. The group is then AND'd with the remaining filters.
            string retVal = "";
            if (!string.IsNullOrEmpty(this.SearchText) && (this.SearchText.Count() > 0))
            {
                string searchText = this.SearchText;
                if (searchText.Contains("'"))
                {
                    searchText = searchText.Replace("'", "''");
                }
                // The underscore is a single-character LIKE wildcard, so it is prefixed with '!'
                // and an ESCAPE '!' clause is added. Example: ab_c becomes (TestName like
                // '%ab!_c%' escape '!' OR AppModel like '%ab!_c%' escape '!' OR  Instruments Like
                // '%ab!_c%' escape '!')
                if (searchText.Contains("_"))
                {
                    searchText = searchText.Replace("_", "!_");
                    retVal += string.Format(CultureInfo.InvariantCulture, "(TestName like '%{0}%' escape '!'", searchText);
                    // ORHelper only appends " OR " to non-empty text, and the text is non-empty
                    // here, so the next LIKE test follows the separator.
                    retVal = DataManagerTest.ORHelper(retVal);
                    retVal += string.Format(CultureInfo.InvariantCulture, "AppModel like '%{0}%' escape '!'", searchText);
                    retVal = DataManagerTest.ORHelper(retVal);
                    retVal += string.Format(CultureInfo.InvariantCulture, " Instruments Like '%{0}%' escape '!')", searchText);
                }
                else
                {
                    retVal += string.Format(CultureInfo.InvariantCulture, "(TestName like '%{0}%'", searchText);
                    retVal = DataManagerTest.ORHelper(retVal);
                    retVal += string.Format(CultureInfo.InvariantCulture, "AppModel like '%{0}%'", searchText);
                    retVal = DataManagerTest.ORHelper(retVal);
                    retVal += string.Format(CultureInfo.InvariantCulture, " Instruments Like '%{0}%')", searchText);
                }
                retVal = DataManagerTest.AndHelper(retVal);
            }

            // This substring match on the single AppModel property is separate from
            // AppModelListSearchCriteria below; when both are set, a row must satisfy both.
            if (!string.IsNullOrEmpty(this.AppModel) && (this.AppModel.Count() > 0))
            {
                string appModel = this.AppModel;
                if (appModel.Contains("'"))
                {
                    appModel = appModel.Replace("'", "''");
                }
                if (appModel.Contains("_"))
                {
                    appModel = appModel.Replace("_", "!_");
                    retVal += string.Format(CultureInfo.InvariantCulture, "AppModel like '%{0}%' escape '!'", appModel);
                }
                else
                {
                    retVal += string.Format(CultureInfo.InvariantCulture, "AppModel like '%{0}%'", appModel);
                }
                retVal = DataManagerTest.AndHelper(retVal);
            }

            // Each instrument becomes its own parenthesized substring LIKE, OR'd together inside
            // an outer pair. Because the match is a substring, a stored "A,B" matches an entry
            // "A", unlike the exact IN test in WhereClause.
            if ((this._Instruments != null) && ((this._Instruments.Count) > 0))
            {
                retVal += " (";
                for (int k = 0; k < this._Instruments.Count(); k++)
                {
                    retVal += " ( Instruments Like ";
                    string instrumentEntry = this._Instruments[k];
                    if (instrumentEntry.Contains("'"))
                    {
                        instrumentEntry = instrumentEntry.Replace("'", "''");
                    }
                    if (instrumentEntry.Contains("_"))
                    {
                        instrumentEntry = instrumentEntry.Replace("_", "!_");
                        retVal += string.Format(CultureInfo.InvariantCulture, "'%{0}%' escape '!'", instrumentEntry);
                    }
                    else
                    {
                        retVal += string.Format(CultureInfo.InvariantCulture, "'%{0}%'", instrumentEntry);
                    }
                    retVal += ")";
                    // ORHelper is called only between entries, so the group never ends with a
                    // dangling OR before its closing parenthesis.
                    if (k < this._Instruments.Count() - 1)
                        retVal = DataManagerTest.ORHelper(retVal);
                }
                retVal += ")";
                retVal = DataManagerTest.AndHelper(retVal);
            }

            // App models follow the same pattern as instruments: one substring LIKE per entry,
            // OR'd, and the group AND'd with the rest.
            if ((this._AppModelListSearchCriteria != null) && ((this._AppModelListSearchCriteria.Count) > 0))
            {
                retVal += " (";
                for (int k = 0; k < this._AppModelListSearchCriteria.Count(); k++)
                {
                    retVal += " ( AppModel Like ";
                    string appEntry = this._AppModelListSearchCriteria[k];
                    if (appEntry.Contains("'"))
                    {
                        appEntry = appEntry.Replace("'", "''");
                    }
                    if (appEntry.Contains("_"))
                    {
                        appEntry = appEntry.Replace("_", "!_");
                        retVal += string.Format(CultureInfo.InvariantCulture, "'%{0}%' escape '!'", appEntry);
                    }
                    else
                    {
                        retVal += string.Format(CultureInfo.InvariantCulture, "'%{0}%'", appEntry);
                    }
                    retVal += " ) ";
                    if (k < this._AppModelListSearchCriteria.Count() - 1)
                        retVal = DataManagerTest.ORHelper(retVal);

                }
                retVal += ")";
                retVal = DataManagerTest.AndHelper(retVal);
            }

            if (this.StartDateSearchCriteria > DateTime.MinValue)
            {
                if (this.StartDateSearchCriteria.ToOADate() > 0)
                {
                    // The same Floor/Ceiling day widening as in WhereClause applies to the start
                    // and end dates here.
                    double startDateFix = Math.Floor(this.StartDateSearchCriteria.ToOADate());
                    retVal += string.Format(CultureInfo.InvariantCulture, " DateCreated >={0}", startDateFix);
                    retVal = DataManagerTest.AndHelper(retVal);
                }
            }

            if (this.EndDateSearchCriteria > DateTime.MinValue)
            {
                if (this.EndDateSearchCriteria.ToOADate() > 0)
                {
                    double endDateFix = Math.Ceiling(this.EndDateSearchCriteria.ToOADate());
                    retVal += string.Format(CultureInfo.InvariantCulture, " DateCreated <={0}", endDateFix);
                    retVal = DataManagerTest.AndHelper(retVal);
                }
            }

            // The final AND is trimmed the same way as in WhereClause; an empty filter set selects
            // all rows.
            if (retVal.Length > 0)
            {
                if (retVal.EndsWith(" AND "))
                {
                    retVal = retVal.Substring(0, retVal.LastIndexOf("AND"));
                    retVal = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Tests WHERE {0};", retVal);
                }
                else if (retVal.EndsWith(" OR "))
                {
                    retVal = retVal.Substring(0, retVal.LastIndexOf("OR"));
                    retVal = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Tests WHERE {0};", retVal);
                }
            }
            else
            {
                retVal = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Tests;");
            }
            return retVal;
        }

        /// <summary>
        /// Appends the separator only after existing text; callers add a condition first and then
        /// call this, leaving one trailing " AND " for the final trim to remove.
        /// </summary>
        private static string AndHelper(string s)
        {
            if (s.Length > 0)
            {
                return s + " AND ";
            }
            return s;
        }

        /// <summary>
        /// Same as AndHelper but with " OR ", used between alternatives inside a parenthesized
        /// group.
        /// </summary>
        private static string ORHelper(string s)
        {
            if (s.Length > 0)
            {
                return s + " OR ";
            }
            return s;
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes for use inside a SQL string literal. Null passes through as
            // null, which string.Format renders as an empty string.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits on commas with no trimming; null gives an empty list, but "" gives a list holding
        /// one empty string.
        /// </summary>
        private static List<string> DeserializeFileLocations(string serialized)
        {
            if (serialized == null)
                return new List<string>();
            return new List<string>(serialized.Split(','));
        }

        /// <summary>
        /// Both null and "" return an empty list, whereas a plain Split of "" would yield one empty
        /// entry. Entries are not trimmed, so "A, B" gives "A" and " B".
        /// </summary>
        private static List<string> DeserializeInstruments(string serialized)
        {
            List<string> retVal = new List<string>();

            if (serialized == null)
            {
                return retVal;
            }

            if (serialized.Length <= 0)
            {
                return retVal;
            }

            string[] arr = serialized.Split(',');
            foreach (string i in arr)
            {
                retVal.Add(i);
            }

            return retVal;
        }

        /// <summary>
        /// serializes instruments to a comma separated list
        /// </summary>
        /// <returns>foo,faa</returns>
        public string SerializeInstruments()
        {
            // Entries are joined with a bare comma, e.g. ["foo","faa"] gives "foo,faa", and an
            // empty list gives "". A name containing a comma comes back from
            // DeserializeInstruments as two entries.
            string retVal = "";
            string sval = "";
            for (int k = 0; k < this._Instruments.Count; k++)
            {
                sval = string.Format(CultureInfo.InvariantCulture, "{0}", this._Instruments.ElementAt(k));
                retVal += sval;
                if (k < this._Instruments.Count - 1) retVal += ",";
            }
            return retVal;
        }

        /// <summary>
        /// FromOADate throws ArgumentException when the value is outside the range it can
        /// represent.
        /// </summary>
        private static DateTime DeserializeDateTime(double value)
        {
            return DateTime.FromOADate(value);
        }

        /// <summary>
        /// Uses no instance state; it exists so that every date written to SQL or ArgMap uses the
        /// same OA double form that DeserializeDateTime reads back.
        /// </summary>
        private double SerializeDateTime(DateTime oDate)
        {
            return oDate.ToOADate();
        }

        /// <summary>
        /// A client /server helper
        /// </summary>
        /// <returns></returns>
        public ArgMap ToArgArray()
        {
            // Keys mirror the database column names. Instruments and app-model criteria are sent
            // as ArgLists, and dates as OA doubles. Pinned is not included.
            var retVal = new ArgMap();

            retVal.Add("SearchText", this._SearchText);
            retVal.Add("TestName", this._TestName);
            retVal.Add("PrimaryFile", this._PrimaryFile);
            retVal.Add("FileContentDesc", this._FileContentDesc);
            retVal.Add("AppModel", this._AppModel);
            int i = 0;
            if (this._Instruments != null)
            {
                var instruments = new ArgList();
                for (i = 0; i < this._Instruments.Count; i++)
                {
                    instruments.Add(this._Instruments.ElementAt(i));
                }
                retVal.Add("Instruments", instruments);
            }

            if (this._AppModelListSearchCriteria != null)
            {
                var appModelCriteria = new ArgList();
                for (i = 0; i < this._AppModelListSearchCriteria.Count; i++)
                {
                    appModelCriteria.Add(this._AppModelListSearchCriteria.ElementAt(i));
                }
                retVal.Add("AppModelListSearchCriteria", appModelCriteria);
            }

            retVal.Add("DateCreated", this.SerializeDateTime(this._DateCreated));
            retVal.Add("DateEnd", this.SerializeDateTime(this._DateEnd));

            // The search dates are added only when set, so the ArgMap constructor must check
            // ContainsKey before reading them.
            if (this._StartDateSearchCriteria > DateTime.MinValue)
            {
                retVal.Add("StartDateSearchCriteria", this.SerializeDateTime(this._StartDateSearchCriteria));
            }
            if (this._EndDateSearchCriteria > DateTime.MinValue)
            {
                retVal.Add("EndDateSearchCriteria", this.SerializeDateTime(this._EndDateSearchCriteria));
            }

            return retVal;
        }

        /// <summary>
        /// Initializes an argarray based dataManagerTestafor client / server.  
        /// </summary>
        /// <param name="args">The arguments.</param>
        public DataManagerTest(ArgMap args)
        {
            // Fields are assigned directly rather than through the setters, so no PropertyChanged
            // events fire while the object is being built.
            this.Init();
            this._SearchText = args["SearchText"] as string;
            this._TestName = args["TestName"] as string;
            this._PrimaryFile = args["PrimaryFile"] as string;
            this._FileContentDesc = args["FileContentDesc"] as string;
            this._AppModel = args["AppModel"] as string;
            // If the Instruments value is not a string, "as string" yields null and this produces
            // an empty list; the ContainsKey block below then refills it from an ArgList.
            this._Instruments = DeserializeInstruments(args["Instruments"] as string);
            // DateCreated and DateEnd must be present as boxed doubles; a value boxed as any other
            // numeric type throws InvalidCastException on this unboxing.
            this._DateCreated = DeserializeDateTime((double)args["DateCreated"]);
            this._DateEnd = DeserializeDateTime((double)args["DateEnd"]);
            if (args.ContainsKey("StartDateSearchCriteria"))
            {
                this._StartDateSearchCriteria = DeserializeDateTime((double)args["StartDateSearchCriteria"]);
            }
            if (args.ContainsKey("EndDateSearchCriteria"))
            {
                this._EndDateSearchCriteria = DeserializeDateTime((double)args["EndDateSearchCriteria"]);
            }

            int i = 0;

            if (args.ContainsKey("Instruments"))
            {
                // The list is cleared so that entries from the string form above are not kept
                // alongside the ArgList entries.
                this._Instruments.Clear();
                var instruments = (ArgList)args["Instruments"];
                for (i = 0; i < instruments.Count; i++)
                {
                    // "as string" turns a non-string item into a null entry, whereas the app-model
                    // loop below uses a hard cast that throws InvalidCastException instead.
                    this._Instruments.Add(instruments[i] as string);
                }
            }

            if (args.ContainsKey("AppModelListSearchCriteria"))
            {
                this._AppModelListSearchCriteria.Clear();
                var appModelCriteria = (ArgList)args["AppModelListSearchCriteria"];
                for (i = 0; i < appModelCriteria.Count; i++)
                {
                    this._AppModelListSearchCriteria.Add((string)appModelCriteria[i]);
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Builds a multi-line text for display. Example: TestName t1 and PrimaryFile f.csv
            // start with "Test Name: t1:\n Primary Filef.csv\n".
            String retVal = "";
            retVal = string.Format(
                    CultureInfo.InvariantCulture,
                    "Test Name: {0}:\n Primary File{1}\n",
                    this.TestName,
                    this.PrimaryFile);

            retVal = retVal + "\n";
            retVal = retVal + "SearchText: " + this.SearchText + "\n";
            retVal = retVal + "Application: " + this.AppModel + "\n";
            retVal = retVal + "Instrument: ";
            // Each instrument name is followed by two spaces, so the line ends with trailing
            // whitespace.
            foreach (string name in this._Instruments)
                retVal = retVal + string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}  ", name);
            // Only the time of day is shown, formatted with the current culture's long time
            // pattern; the date part is omitted.
            retVal = retVal + "\n Date & Time: " + this.DateAndTimeOfCreation.ToLongTimeString();

            return retVal;
        }

        /// <summary>
        /// Returns three summary queries in a fixed order: record count per AppModel, record count
        /// per distinct Instruments string, and the min/max DateCreated. The optional AppModel IN
        /// filter is applied to all three. The leading quoted literal in each query is the marker
        /// by which UpdateMetaDataFrom recognizes the result.
        /// </summary>
        public string[] GetMetaDataSQLcommands
        {
            get
            {
                string whereClause = "";
                if (this._AppModelListSearchCriteria.Count > 0)
                {
                    whereClause += " AppModel IN (";
                    for (int k = 0; k < this._AppModelListSearchCriteria.Count(); k++)
                    {
                        string appEntry = this._AppModelListSearchCriteria[k];
                        whereClause += string.Format(
                            CultureInfo.InvariantCulture,
                            "'{0}'", EscapeSql(appEntry));
                        if (k < this._AppModelListSearchCriteria.Count() - 1)
                            whereClause += " , ";

                    }
                    whereClause += " ) ";
                }
                // The array always has three slots in the same order, whether or not a filter is
                // applied.
                string[] retVal = new string[3];

                if (whereClause.Length > 0)
                {
                    retVal[0] = string.Format(
                        CultureInfo.InvariantCulture,
                        "SELECT 'APPLICATION' ,  APPMODEL AS APPMODEL, COUNT(APPMODEL) AS COUNT FROM TESTS WHERE {0} GROUP BY APPMODEL;",
                        whereClause);

                    retVal[1] = string.Format(
                        CultureInfo.InvariantCulture,
                        "SELECT 'INSTRUMENTS' ,  INSTRUMENTS AS INSTRUMENTS,  COUNT(INSTRUMENTS) AS COUNT FROM TESTS WHERE {0} GROUP BY INSTRUMENTS;",
                        whereClause);


                    //Get MAX and MIN date
                    retVal[2] = string.Format(
                        CultureInfo.InvariantCulture,
                        "SELECT 'DATERANGE',  MAX(DATECREATED) AS ENDDATE , MIN(DATECREATED) AS STARTDATE  FROM TESTS WHERE {0};",
                        whereClause);
                }
                else
                {
                    retVal[0] = "SELECT 'APPLICATION' ,  APPMODEL AS APPMODEL, COUNT(APPMODEL) AS COUNT FROM TESTS GROUP BY APPMODEL;";
                    retVal[1] = "SELECT 'INSTRUMENTS' ,  INSTRUMENTS AS INSTRUMENTS,  COUNT(INSTRUMENTS) AS COUNT FROM TESTS GROUP BY INSTRUMENTS;";
                    //Get MAX and MIN date
                    retVal[2] = "SELECT 'DATERANGE',  MAX(DATECREATED) AS ENDDATE , MIN(DATECREATED) AS STARTDATE  FROM TESTS;";
                }

                return retVal;
            }
        }

        /// <summary>
        /// Takes the result table of one query from GetMetaDataSQLcommands and decides which
        /// summary it holds by looking for a column named with the quoted marker literal. It then
        /// writes only the matching property of the metadata object.
        /// </summary>
        public void UpdateMetaDataFrom(DataManagerTestsMetaData oMetaData, DataTable oSource)
        {
            //Get applications and how many records are listed for each 
            if (oSource.Columns.Contains("'APPLICATION'"))
            {
                SortedList<string, int> recordList = new SortedList<string, int>();
                foreach (DataRow row in oSource.Rows)
                {
                    // COUNT arrives as a boxed long, so it is unboxed as long and then narrowed to
                    // int. A repeated APPMODEL key overwrites the earlier count.
                    recordList[row["APPMODEL"] as string] = (int)((long)row["COUNT"]);
                }
                oMetaData.Application2RecCount = recordList;
            }

            if (oSource.Columns.Contains("'INSTRUMENTS'"))
            {
                SortedList<string, int> instrList = new SortedList<string, int>();
                foreach (DataRow row in oSource.Rows)
                {
                    // Each group is a comma-joined instrument list, so its count is added to every
                    // instrument named in it. Example: rows "A,B"→2 and "A"→3 give A=5 and B=2.
                    var split = ((string)row["INSTRUMENTS"]).Split(',');
                    foreach (var i in split)
                    {
                        if (instrList.ContainsKey(i))
                        {
                            instrList[i] += (int)((long)row["COUNT"]);
                        }
                        else
                        {
                            instrList[i] = (int)((long)row["COUNT"]);
                        }
                    }

                }
                oMetaData.Inst2RecCount = instrList;

            }

            //Get date ranges
            if (oSource.Columns.Contains("'DATERANGE'"))
            {
                // Zero serves as the "no data" marker, since MIN and MAX return NULL when no rows
                // match and the IsNull checks then leave these at zero.
                double minDate = 0.0;
                double maxDate = 0.0;
                foreach (DataRow row in oSource.Rows)
                {
                    if (!row.IsNull("STARTDATE"))
                        minDate = Math.Floor((double)row["STARTDATE"]);
                    if (!row.IsNull("ENDDATE"))
                        maxDate = Math.Ceiling((double)row["ENDDATE"]);
                }
                DateTime now = DateTime.Now;
                // With no dated records, both defaults fall back to today at midnight, built from
                // Year, Month and Day only.
                if (minDate == 0.0)
                    oMetaData.DefaultStartDate = new DateTime(now.Year, now.Month, now.Day);
                else
                    oMetaData.DefaultStartDate = DateTime.FromOADate(minDate);
                if (maxDate == 0.0)
                    oMetaData.DefaultEndDate = new DateTime(now.Year, now.Month, now.Day);
                else
                    oMetaData.DefaultEndDate = DateTime.FromOADate(maxDate);
            }
        }



        /// <summary>
        /// This is an overload taking a DataManagerTest and does not override Object.Equals. It
        /// compares name, primary file, description, app model, serialized instruments and creation
        /// time, returning at the first difference. Stop time, search fields and Pinned are
        /// ignored.
        /// </summary>
        public bool Equals(DataManagerTest oRec)
        {
            var retVal = true;
            if (oRec.TestName.CompareTo(this._TestName) != 0)
            {
                retVal = false;
                return retVal;
            }
            if (oRec.PrimaryFile.CompareTo(this._PrimaryFile) != 0)
            {
                retVal = false;
                return retVal;
            }
            if (oRec.TestDescription.CompareTo(this._FileContentDesc) != 0)
            {
                retVal = false;
                return retVal;
            }
            if (oRec.AppModel.CompareTo(this._AppModel) != 0)
            {
                retVal = false;
                return retVal;
            }
            // Comparing the serialized form makes order matter, so ["A","B"] and ["B","A"] are not
            // equal.
            if (oRec.SerializeInstruments().CompareTo(this.SerializeInstruments()) != 0)
            {
                retVal = false;
                return retVal;
            }
            // DateTime inequality compares ticks only and ignores Kind, unlike the setters, which
            // compare with ToBinary.
            if (oRec.DateAndTimeOfCreation != this.DateAndTimeOfCreation)
            {
                retVal = false;
                return retVal;
            }
            return retVal;
        }
    }
}
