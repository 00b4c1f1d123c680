namespace Evvinor.Plugin.Podcaster.Util
{
	public class PodcasterCommonUtil
	{
		/// <summary>
		/// Uses the largest unit whose value is strictly above 1. For example, 1536 gives "1.5 KB",
		/// but exactly 1024 gives "1024 B".
		/// </summary>
		public static string GetFileSize(long fileSize)
		{
			float num = float.Parse(fileSize.ToString());
			if (num / 1024f / 1024f / 1024f > 1f)
			{
				return $"{num / 1024f / 1024f / 1024f:0.##} GB";
			}
			if (num / 1024f / 1024f > 1f)
			{
				return $"{num / 1024f / 1024f:0.##} MB";
			}
			if (num / 1024f > 1f)
			{
				return $"{num / 1024f:0.##} KB";
			}
			return $"{num:0.##} B";
		}
	}
}
