namespace Keysight.BenchVue.DataManagerShared
{
	public static class ImageTypeEnumExtensions
	{
		/// <summary>
		/// ImageTypeEnum has ScreenDumpType's members in the same order, so it takes the same
		/// upper-case extension with a leading dot.
		/// </summary>
		public static string GetFileExtension(this ImageTypeEnum imageType)
		{
			return ((ScreenDumpType)imageType).GetFileExtension();
		}
	}
}
