namespace Keysight.BenchVue.DataManagerShared
{
	public static class ImageTypeEnumExtensions
	{
		/// <summary>
		/// Same extensions as ScreenDumpTypeEnumExtensions: upper case with a leading dot.
		/// </summary>
		public static string GetFileExtension(this ImageTypeEnum imageType)
		{
			return ((ScreenDumpType)imageType).GetFileExtension();
		}
	}
}
