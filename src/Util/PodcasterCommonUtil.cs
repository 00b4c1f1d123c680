/*
 * Uses the largest unit whose value is strictly above 1, with at most two decimals: 1536 gives 1.5
 * KB, and 1024 gives 1024 B.
 */
namespace Evvinor.Plugin.Podcaster.Util
{
	public class PodcasterCommonUtil
	{
		public static string GetFileSize(long fileSize)
		{
			float size = fileSize;
			if (size / 1024f / 1024f / 1024f > 1f)
			{
				return $"{size / 1024f / 1024f / 1024f:0.##} GB";
			}
			if (size / 1024f / 1024f > 1f)
			{
				return $"{size / 1024f / 1024f:0.##} MB";
			}
			if (size / 1024f > 1f)
			{
				return $"{size / 1024f:0.##} KB";
			}
			return $"{size:0.##} B";
		}
	}
}
