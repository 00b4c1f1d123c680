/*
 * Holds running totals for channels, episodes, file length and play time. The parameterless
 * constructor calls Init, which sets all four back to zero, so one instance can be reused for a
 * fresh count.
 */
using System;

namespace Evvinor.Plugin.Podcaster
{
	public class DisplayInfo
	{
		public int ChannelSumValue;
		public int EpisodeSumValue;
		public long FileLengthSumValue;
		public TimeSpan PlayTimeSumValue;

		public DisplayInfo()
		{
			Init();
		}

		public DisplayInfo(int iChannelCount, int iEpisodeCount, int iFileLength, TimeSpan playTime)
		{
			this.ChannelSumValue = iChannelCount;
			this.EpisodeSumValue = iEpisodeCount;
			this.FileLengthSumValue = iFileLength;
			this.PlayTimeSumValue = playTime;
		}

		public void Init()
		{
			ChannelSumValue = 0;
			EpisodeSumValue = 0;
			FileLengthSumValue = 0;
			PlayTimeSumValue = new TimeSpan(0);
		}
	}
}
