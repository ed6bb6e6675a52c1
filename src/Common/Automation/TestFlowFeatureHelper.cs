namespace Keysight.BenchVue.Common.Automation
{
	/// <summary>
	/// Helps to define and use TF features in BenchVue. 
	/// </summary>
	public static class TestFlowFeatureHelper
	{
		/// <summary>
		/// BenchVue TF feature for data logging
		/// </summary>
		public const string AppDataloggingFeature = "AppDataloggingFeature";
		/// <summary>
		/// BenchVue TF feature for 'Get Dlog Trace'
		/// </summary>
		public const string GetAppTraceFeature = "GetAppTraceFeature";
		/// <summary>
		/// BenchVue TF feature for 'Get Screen Image'
		/// </summary>
		public const string GetAppScreenImageFeature = "GetAppScreenImageTFFeature";
		/// <summary>
		/// BenchVue TF feature for 'Wait for event'
		/// </summary>
		public const string AppEventTFFeature = "AppEventTFFeature";
		/// <summary>
		/// BenchVue TF feature for 'Wait for App SCPI'
		/// </summary>
		public const string AppSCPITFFeature = "AppSCPITFFeature";

		/// <summary>
		/// Get the .NET feature type given a feature string
		/// </summary>
		public static System.Type GetFeatureType(string feature)
		{
			// Cases match the constant values, not the field names; GetAppScreenImageFeature
			// matches "GetAppScreenImageTFFeature". An unknown or null feature falls to default
			// and yields null, so callers must check the result before using the type.
			switch (feature)
			{
				case AppDataloggingFeature:
					return typeof(IAppDataloggingTFFeature);
				case GetAppTraceFeature:
					return typeof(IGetAppTraceTFFeature);
				case GetAppScreenImageFeature:
					return typeof(IGetAppScreenImageTFFeature);
				case AppEventTFFeature:
					return typeof(IAppEventTFFeature);
				case AppSCPITFFeature:
					return typeof(IAppSCPITFFeature);
				default:
					return null;
			}
		}
	}
}
