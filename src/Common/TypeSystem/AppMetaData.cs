using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
	/// <summary>
	/// Meta data for an application
	/// </summary>
	public class AppMetaData
	{
		/// <summary>
		/// full path to file.
		/// </summary>
		public string Filename { get; set; }

		/// <summary>
		/// Id of the application
		/// </summary>
		public string Id { get; set; }
		/// <summary>
		/// Name of the application
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Version of the application
		/// </summary>
		public string Version { get; set; }
		/// <summary>
		/// Installer size of the application
		/// </summary>
		public string AppInstallerSize { get; set; }
		/// <summary>
		/// Datalog DatalogAbbreviation - this is to identify the app class of the datalogger e.g. MULTI, VCM, RSV
		/// </summary>
		public string DatalogAbbreviation { get; set; }
		/// <summary>
		/// Installer update date of the application
		/// </summary>
		public string AppInstallerUpdateDate { get; set; }
		/// <summary>
		/// Version of the application
		/// </summary>
		public string AppVersion { get; set; }
		/// <summary>
		/// Product website of the application
		/// </summary>
		public string ProductWebsite { get; set; }
		/// <summary>
		/// Install string of the application
		/// </summary>
		public string Installstring { get; set; }
		/// <summary>
		/// Installer type of the application
		/// </summary>
		public AppInstallerType InstallerType { get; set; }
		/// <summary>
		/// Install arguments of the application
		/// </summary>
		public string InstallArgs { get; set; }
		/// <summary>
		/// Uninstall arguments of the application
		/// </summary>
		public string UninstallArgs { get; set; }
		/// <summary>
		/// Product ID of the application
		/// </summary>
		public string ProductID { get; set; }
		/// <summary>
		/// True if the application is installed
		/// </summary>
		public bool IsInstalled { get; set; }

		/// <summary>
		/// Document directory of this app
		/// </summary>
		public string DocumentsDirectory { get; set; }

		/// <summary>
		/// Default command line arguments to use when launching this app
		/// </summary>
		public string DefaultCommandLineArguments { get; set; }

		/// <summary>
		/// Command line type of the app
		/// </summary>
		public ApplicationCommandLineType CommandLineType { get; set; }

		/// <summary>
		/// True if the app supports instruments from the command line
		/// </summary>
		public bool SupportsInstrumentArgument { get; set; }

		/// <summary>
		/// True if the application supports multiple instances
		/// </summary>
		public bool SupportsMultipleInstances { get; set; }

		/// <summary>
		/// True if the application is hidden
		/// </summary>
		public bool IsHidden { get; set; }

		/// <summary>
		/// Max number of instances of the app
		/// </summary>
		public int MaximumInstances { get; set; }

		/// <summary>
		/// List of SERIAL NUMBERs of instruments only supported by the app. empty list is supports all instruments
		/// </summary>
		public List<string> SupportedInstruments { get; set; }
		/// <summary>
		/// List of tags of the app
		/// </summary>
		public List<string> Tags { get; set; }

		/// <summary>
		/// List of SERIAL NUMBERs of instruments not supported by the app
		/// </summary>
		public List<string> ExcludedInstruments { get; set; }
		/// <summary>
		/// Discovery path for the app
		/// </summary>
		public string Path { get; set; }
		/// <summary>
		/// Array maintained to support legacy app code that uses a custom search path
		/// </summary>
		public List<string> SearchPaths { get; set; }

		/// <summary>
		/// Path to application that is used to view the application datalog
		/// </summary>
		public string DatalogViewerPath { get; set; }
		/// <summary>
		/// Path to sample screenshots
		/// </summary>
		public List<string> ScreenShotsPaths { get; set; }
		/// <summary>
		/// Name of the icon to be used in the applist [Used by Logger]
		/// </summary>
		public string IconName { get; set; }
		/// <summary>
		/// CRC of the icon to be used in the applist [Used by Logger]
		/// </summary>
		public int IconCRC { get; set; }
		/// <summary>
		/// Name of the mobile icon to be used in the applist [Used by Logger]
		/// </summary>
		public string IconNameMobile { get; set; }
		/// <summary>
		/// CRC of the mobile icon to be used in the applist [Used by Logger]
		/// </summary>
		public int IconMobileCRC { get; set; }
		/// <summary>
		/// CRC of all the screenshots to see if they have changed [Used by Logger]
		/// </summary>
		public int ScreenshotsCRC { get; set; }
		/// <summary>
		/// List of licenses or feature of the application
		/// </summary>
		public List<AppLicenseInfo> Licenses { get; set; }

		/// <summary>
		/// True if the application has native bench support via a .json file.
		/// </summary>
		public bool SupportsBench { get; set; }

		/// <summary>
		/// True if the application is loaded from the offline path.
		/// </summary>
		public bool IsFromOffline { get; set; }

		/// <summary>
		/// True if the application supports the Free version
		/// </summary>
		public bool SupportFreeVersion { get; set; }

		/// <summary>
		/// Support email address of the application
		/// </summary>
		public string SupportEmail { get; set; }

		/// <summary>
		/// True if the application supports running in demo mode
		/// </summary>
		public bool SupportInstrumentInDemo { get; set; }

		/// <summary>
		/// Trial URL of the application
		/// </summary>
		public string TrialURL { get; set; }

		/// <summary>
		/// Converts this App metadata into an Arg map (wslx object)
		/// </summary>
		/// <returns>The Arg map</returns>
		public ArgMap ToArgArray()
		{
			// The fields go into a nested "ApplicationMetaData" map, which FromArgMap requires.
			// SupportEmail is written beside it at the top level.
			ArgMap map = new ArgMap();
			ArgMap metaData = new ArgMap();
			// Several wire keys differ from the property names: AppVersion is "Version", Id is
			// "ID", IconName is "Icon" and IconNameMobile is "IconMobile". FromArgMap reads the
			// same names.
			metaData["Version"] = AppVersion;
			metaData["ProductWebsite"] = ProductWebsite;
			metaData["ProductID"] = ProductID;
			metaData["AppInstallerSize"] = AppInstallerSize;
			metaData["DatalogAbbreviation"] = DatalogAbbreviation;
			metaData["AppInstallerUpdateDate"] = AppInstallerUpdateDate;
			metaData["Installstring"] = Installstring;
			// Stored by enum name so FromArgMap can parse it back. Renaming an enum member breaks
			// maps written earlier.
			metaData["InstallerType"] = InstallerType.ToString();
			metaData["InstallArgs"] = InstallArgs;
			metaData["UninstallArgs"] = UninstallArgs;
			metaData["ScreenShotsPaths"] = DataUtilities.Instance.ConvertToArgList(ScreenShotsPaths);

			metaData["ID"] = Id;

			metaData["Name"] = Name;

			metaData["SupportsBench"] = SupportsBench;
			metaData["SupportFreeVersion"] = SupportFreeVersion;
			metaData["Icon"] = IconName;
			metaData["IconMobile"] = IconNameMobile;
			metaData["DocumentsDirectory"] = DocumentsDirectory;
			metaData["DatalogViewerPath"] = DatalogViewerPath;
			metaData["DefaultCommandLineArguments"] = DefaultCommandLineArguments;
			// Stored as the integer value, so the enum's numbers, not its names, must stay stable.
			metaData["CommandLineType"] = (int)CommandLineType;
			metaData["SearchPaths"] = DataUtilities.Instance.ConvertToArgList(SearchPaths);
			metaData["SupportedInstruments"] = DataUtilities.Instance.ConvertToArgList(SupportedInstruments);
			metaData["SupportsInstrumentArgument"] = SupportsInstrumentArgument;
			metaData["Tags"] = DataUtilities.Instance.ConvertToArgList(Tags);
			metaData["ExcludedInstruments"] = DataUtilities.Instance.ConvertToArgList(ExcludedInstruments);
			// A null Licenses list is written as an empty list.
			metaData["Licenses"] = CreateLicenseArgList(Licenses);
			metaData["IsHidden"] = IsHidden;
			metaData["IsInstalled"] = IsInstalled;
			metaData["SupportInstrumentInDemo"] = SupportInstrumentInDemo;
			metaData["Path"] = Path;
			metaData["IsFromOffline"] = IsFromOffline;
			metaData["TrialURL"] = TrialURL;

			map["ApplicationMetaData"] = metaData;
			map["SupportEmail"] = SupportEmail;

			return map;
		}

		/// <summary>
		/// Creates a blank meta data object
		/// </summary>
		/// <returns>A blank AppMetaData object</returns>
		public static AppMetaData MakeBlank()
		{
			// SupportInstrumentInDemo starts true, matching the default FromArgMap uses when the
			// key is absent. InstallArgs and UninstallArgs stay null rather than empty.
			return new AppMetaData()
			{
				AppVersion = "",
				ProductWebsite = "",
				ProductID = "",
				Installstring = "",
				InstallerType = AppInstallerType.BasicMSI,
				InstallArgs = null,
				UninstallArgs = null,
				AppInstallerSize = "",
				AppInstallerUpdateDate = "",
				DatalogAbbreviation = "",
				Id = "",
				Name = "",
				IconName = "",
				IconNameMobile = "",
				DocumentsDirectory = "",
				DatalogViewerPath = "",
				DefaultCommandLineArguments = "",
				CommandLineType = ApplicationCommandLineType.Unknown,
				ScreenShotsPaths = new List<string>(),
				SearchPaths = new List<string>(),
				SupportedInstruments = new List<string>(),
				Tags = new List<string>(),
				ExcludedInstruments = new List<string>(),
				Licenses = new List<AppLicenseInfo>(),
				SupportsBench = false,
				SupportFreeVersion = false,
				IsHidden = false,
				SupportEmail = "",
				SupportInstrumentInDemo = true,
				IsFromOffline = false,
				TrialURL = string.Empty
			};
		}

		/// <summary>
		/// Converts this object to a json object
		/// </summary>
		public Dictionary<string, object> ToJSONObject()
		{
			Dictionary<string, object> map = new Dictionary<string, object>()
			{
			};
			return map;
		}

		/// <summary>
		/// Converts an Wsl ArgMap into an AppMetaData object
		/// </summary>
		/// <param name="oArgMap">App details as an ArgMap</param>
		/// <returns>A populated AppMetaData object based on the ArgMap provided, or null if details are missing keys</returns>
		public static AppMetaData FromArgMap(ArgMap oArgMap)
		{
			AppMetaData retObj = null;
			// Without the nested map the result is null, not a blank object. Keys missing from the
			// nested map leave properties at their C# defaults, so strings and lists can be null,
			// unlike MakeBlank.
			if (oArgMap.ContainsKey("ApplicationMetaData"))
			{
				ArgMap metaData = oArgMap["ApplicationMetaData"] as ArgMap;
				retObj = new AppMetaData();
				// Values are cast directly, so a key holding the wrong type throws
				// InvalidCastException instead of being skipped.
				if (metaData.ContainsKey("Version"))
					retObj.AppVersion = (string)metaData["Version"];
				
				if (metaData.ContainsKey("ProductWebsite"))
					retObj.ProductWebsite = (string)metaData["ProductWebsite"];
				if (metaData.ContainsKey("ProductID"))
					retObj.ProductID = (string)metaData["ProductID"];
				if (metaData.ContainsKey("Installstring"))
					retObj.Installstring = (string)metaData["Installstring"];
				if (metaData.ContainsKey("InstallerType"))
					retObj.InstallerType = (AppInstallerType)System.Enum.Parse(typeof(AppInstallerType), (string)metaData["InstallerType"]);
				if (metaData.ContainsKey("InstallArgs"))
					retObj.InstallArgs = (string)metaData["InstallArgs"];
				if (metaData.ContainsKey("UninstallArgs"))
					retObj.UninstallArgs = (string)metaData["UninstallArgs"];			
				if (metaData.ContainsKey("AppInstallerSize"))
					retObj.AppInstallerSize = (string)metaData["AppInstallerSize"];
				if (metaData.ContainsKey("DatalogAbbreviation"))
					retObj.DatalogAbbreviation = (string)metaData["DatalogAbbreviation"];
				if (metaData.ContainsKey("AppInstallerUpdateDate"))
					retObj.AppInstallerUpdateDate = (string)metaData["AppInstallerUpdateDate"];
				if (metaData.ContainsKey("ID"))
					retObj.Id = (string)metaData["ID"];
				if (metaData.ContainsKey("Name"))
					retObj.Name = (string)metaData["Name"];
				if (metaData.ContainsKey("Icon"))
					retObj.IconName = (string)metaData["Icon"];
				if (metaData.ContainsKey("IconMobile"))
					retObj.IconNameMobile = (string)metaData["IconMobile"];
				if (metaData.ContainsKey("DocumentsDirectory"))
					retObj.DocumentsDirectory = (string)metaData["DocumentsDirectory"];
				if (metaData.ContainsKey("DatalogViewerPath"))
					retObj.DatalogViewerPath = (string)metaData["DatalogViewerPath"];
				if (metaData.ContainsKey("Path"))
					retObj.Path = (string)metaData["Path"];
				if (metaData.ContainsKey("IsFromOffline"))
					retObj.IsFromOffline = (bool)metaData["IsFromOffline"];
				if (metaData.ContainsKey("TrialURL"))
					retObj.TrialURL = (string)metaData["TrialURL"];
				if (metaData.ContainsKey("DefaultCommandLineArguments"))
				{
					// The arguments may arrive as a structured map, which the helper turns into a
					// command-line string, or as a plain string that is used as it is.
					if (metaData["DefaultCommandLineArguments"] is ArgMap)
					{
						try
						{
							CommandLineArgumentsHelper helper = new CommandLineArgumentsHelper(metaData["DefaultCommandLineArguments"] as ArgMap);
							retObj.DefaultCommandLineArguments = helper.CreateArgs();
						}
						catch (Exception) //Backwards compatibility and to prevent issues with CLI arguments with image tools
						{
							retObj.DefaultCommandLineArguments = metaData["DefaultCommandLineArguments"] as string;
						}
					}
					else
					{
						retObj.DefaultCommandLineArguments = (string)metaData["DefaultCommandLineArguments"];
					}
				}
				// Cast without a range check, so an unknown number is kept as an undefined enum
				// value.
				if (metaData.ContainsKey("CommandLineType"))
					retObj.CommandLineType = (ApplicationCommandLineType)metaData.GetInt("CommandLineType");
				// A value that is not an ArgList is passed on as null.
				if (metaData.ContainsKey("SearchPaths"))
					retObj.SearchPaths = DataUtilities.Instance.ConvertArgListToGenericList<string>(metaData["SearchPaths"] as ArgList);
				if (metaData.ContainsKey("ScreenShotsPaths"))
					retObj.ScreenShotsPaths = DataUtilities.Instance.ConvertArgListToGenericList<string>(metaData["ScreenShotsPaths"] as ArgList);
				if (metaData.ContainsKey("SupportedInstruments"))
					retObj.SupportedInstruments = DataUtilities.Instance.ConvertArgListToGenericList<string>(metaData["SupportedInstruments"] as ArgList);
				if (metaData.ContainsKey("Tags"))
					retObj.Tags = DataUtilities.Instance.ConvertArgListToGenericList<string>(metaData["Tags"] as ArgList);
				// When absent, SupportsInstrumentArgument, IsInstalled and IsHidden are set to
				// false and SupportInstrumentInDemo to true. The other flags keep their
				// constructor defaults.
				if (metaData.ContainsKey("SupportsInstrumentArgument"))
					retObj.SupportsInstrumentArgument = metaData.GetBool("SupportsInstrumentArgument");
				else
					retObj.SupportsInstrumentArgument = false;
				if (metaData.ContainsKey("ExcludedInstruments"))
					retObj.ExcludedInstruments = DataUtilities.Instance.ConvertArgListToGenericList<string>(metaData["ExcludedInstruments"] as ArgList);
				// GetLicensesFromArgList iterates its argument, so a "Licenses" value that is not
				// an ArgList throws.
				if (metaData.ContainsKey("Licenses"))
					retObj.Licenses = GetLicensesFromArgList(metaData["Licenses"] as ArgList);
				if (metaData.ContainsKey("SupportsBench"))
					retObj.SupportsBench = metaData.GetBool("SupportsBench");
				if (metaData.ContainsKey("SupportFreeVersion"))
					retObj.SupportFreeVersion = metaData.GetBool("SupportFreeVersion");
				if (metaData.ContainsKey("SupportEmail"))
					retObj.SupportEmail = metaData.GetString("SupportEmail");
				else if (oArgMap.ContainsKey("SupportEmail"))
					retObj.SupportEmail = oArgMap.GetString("SupportEmail");
				if (metaData.ContainsKey("SupportInstrumentInDemo"))
					retObj.SupportInstrumentInDemo = metaData.GetBool("SupportInstrumentInDemo");
				else
					retObj.SupportInstrumentInDemo = true;
				if (metaData.ContainsKey("IsInstalled"))
					retObj.IsInstalled = metaData.GetBool("IsInstalled");
				else
					retObj.IsInstalled = false;
				if (metaData.ContainsKey("IsHidden"))
					retObj.IsHidden = metaData.GetBool("IsHidden");
				else
					retObj.IsHidden = false;
			}
			return retObj;
		}

		/// <summary>
		/// Converts a collection of AppLicenseInfo objects into an ArgList
		/// </summary>
		/// <param name="licences">AppLicenseObject collection</param>
		/// <returns>A license ArgList</returns>
		public static ArgList CreateLicenseArgList(List<AppLicenseInfo> licences)
		{
			ArgList lst = new ArgList();
			// A null input yields an empty list instead of null.
			if (licences != null)
			{
				foreach (var license in licences)
				{
					// Each license contributes its backing map.
					lst.Add(license.KingfisherObject);
				}
			}
			return lst;
		}

		/// <summary>
		/// Converts an ArgMap into an AppLicenseInfo object, where the ArgMap is taken from an ArgList object
		/// </summary>
		/// <param name="list">License details as an ArgList</param>
		/// <returns>A list of AppLicenseInfo objects generated from the Arg List given; empty list if nothing was found</returns>
		public static List<AppLicenseInfo> GetLicensesFromArgList(ArgList list)
		{
			List<AppLicenseInfo> licenseList = new List<AppLicenseInfo>();
			// The list must not be null. Entries that are not maps are skipped, so an empty result
			// can also mean there were no usable entries.
			foreach (var item in list)
			{
				if (item is ArgMap)
				{
					licenseList.Add(new AppLicenseInfo(item as ArgMap));
				}
			}

			return licenseList;
		}

		/// <summary>
		/// Override to present this object as a string
		/// </summary>
		/// <returns>Converts the object to a string</returns>
		public override string ToString()
		{
			// Shows only the first search path, or "(empty)" for a null or empty list.
			return string.Format(
				"Id: {0} IsInstalled: {1} Search Path: {2}",
				Id, IsInstalled, (SearchPaths != null && SearchPaths.Count > 0 ? SearchPaths[0] : "(empty)"));
		}
	}
}
