/*
 * Maps each ScreenDumpType to an upper-case file extension with a leading dot; any other value
 * throws NotImplementedException.
 */
namespace Keysight.BenchVue.DataManagerShared
{
	public static class ScreenDumpTypeEnumExtensions
	{
		public static string GetFileExtension(this ScreenDumpType screenDumpType)
		{
			switch (screenDumpType)
			{
				case ScreenDumpType.BITMAP:
					return ".BMP";
				case ScreenDumpType.JPEG:
					return ".JPEG";
				case ScreenDumpType.PNG:
					return ".PNG";
				case ScreenDumpType.GIF:
					return ".GIF";
				case ScreenDumpType.TIFF:
					return ".TIFF";
				default:
					throw new System.NotImplementedException();
			}
		}

	}
}
