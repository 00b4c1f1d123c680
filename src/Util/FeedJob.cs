/*
 * Represents one podcast channel add or update as a progress task. The constructor sets a title by
 * job type and shows indeterminate progress with no abort button. The caller records the outcome
 * in JobResult and then calls End. End swaps the title for a result message, completes or aborts
 * the task, and then hands the job to the callback.
 */
using Evvinor.Interface.MainUI;
using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.Podcaster.Util
{
	public class FeedJob : TaskProvider
	{
		public string URLPath { get; private set; }

		public FeedJobType JobType { get; private set; }

		public string InitFolderPath { get; private set; }

		/// <summary>
		/// Set to None by the constructor. End reads it to choose between Complete and Abort, so it
		/// must hold the final outcome before End is called.
		/// </summary>
		public FeedFailReason JobResult;

		public JobFrom JobFrom;

		/// <summary>
		/// May be null. When it is set, End invokes it last, after the task has been completed or
		/// aborted, passing this job.
		/// </summary>
		private FeedingComplete _onFeedingComplete;

		public object ResultParam;

		/// <summary>
		/// Only the AddChannel and UpdateChannel types get a result title; any other type keeps the
		/// title it already had. For example, NetworkFail on an UpdateChannel job sets the
		/// unstable-connection message and then aborts.
		/// </summary>
		public void End()
		{
			if (JobResult == FeedFailReason.None)
			{
				switch (JobType)
				{
				case FeedJobType.AddChannel:
					base.Title = Res.MSG_PodcastImportChannelListComplete;
					break;
				case FeedJobType.UpdateChannel:
					base.Title = Res.MSG_FWU_CompleteAgent;
					break;
				}
				((ITaskProvider)this).Complete();
			}
			else if (JobResult == FeedFailReason.InValid)
			{
				switch (JobType)
				{
				case FeedJobType.AddChannel:
				case FeedJobType.UpdateChannel:
					base.Title = Res.MSG_InvalidRssError;
					break;
				}
				((ITaskProvider)this).Abort();
			}
			else if (JobResult == FeedFailReason.NetworkFail)
			{
				switch (JobType)
				{
				case FeedJobType.AddChannel:
				case FeedJobType.UpdateChannel:
					base.Title = Res.MSG_UnstableConnection;
					break;
				}
				((ITaskProvider)this).Abort();
			}
			else if (JobResult == FeedFailReason.AuthFail)
			{
				switch (JobType)
				{
				case FeedJobType.AddChannel:
				case FeedJobType.UpdateChannel:
					base.Title = Res.MSG_ToWebPasswordError1;
					break;
				}
				((ITaskProvider)this).Abort();
			}
			else if (JobResult == FeedFailReason.TimeOut)
			{
				switch (JobType)
				{
				case FeedJobType.AddChannel:
				case FeedJobType.UpdateChannel:
					base.Title = Res.PCS_RES0081;
					break;
				}
				((ITaskProvider)this).Abort();
			}
			else
			{
				// Any reason not matched above ends here and also aborts the task.
				switch (JobType)
				{
				case FeedJobType.AddChannel:
				case FeedJobType.UpdateChannel:
					base.Title = Res.MSG_Unknown;
					break;
				}
				((ITaskProvider)this).Abort();
			}
			if (_onFeedingComplete != null)
			{
				_onFeedingComplete(this);
			}
		}

		public FeedJob(string url, string initPath, FeedJobType type, FeedingComplete callBackFunc, JobFrom from)
		{
			JobFrom = from;
			JobResult = FeedFailReason.None;
			URLPath = url;
			JobType = type;
			_onFeedingComplete = callBackFunc;
			InitFolderPath = initPath;
			switch (JobType)
			{
			case FeedJobType.AddChannel:
				base.Title = Res.MNU_AddPodcast;
				break;
			case FeedJobType.UpdateChannel:
				base.Title = Res.MNU_PodcastUpdate;
				break;
			}
			// A channel fetch reports no percentage, so the bar only shows activity.
			base.IsIndeterminate = true;
			base.IsShowAbortButton = false;
		}
	}
}
