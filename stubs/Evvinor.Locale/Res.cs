// Stands in for the host program: Evvinor.Locale's string resources, plain English text.
namespace Evvinor.Locale.Resources
{
    public static class Res
    {
        public static string MNU_AddPodcast { get { return "Add podcast"; } }
        public static string MNU_Audio { get { return "Audio"; } }
        public static string MNU_AutoRow { get { return "Auto size columns"; } }
        public static string MNU_CancleGetAll { get { return "Cancel download"; } }
        public static string MNU_Channel { get { return "Podcast"; } }
        public static string MNU_ChannelAddress { get { return "Channel address"; } }
        public static string MNU_CnacelSubscriber { get { return "Unsubscribe"; } }
        public static string MNU_CopyPodcast { get { return "Copy"; } }
        public static string MNU_Delete { get { return "Delete"; } }
        public static string MNU_Description { get { return "Show description"; } }
        public static string MNU_Deselect { get { return "Deselect"; } }
        public static string MNU_DeselectAll { get { return "Deselect all"; } }
        public static string MNU_DeviceCreateMusicPlayList { get { return "Create music playlist on device"; } }
        public static string MNU_DownloadPodcast { get { return "Download"; } }
        public static string MNU_Edit { get { return "Edit"; } }
        public static string MNU_Error { get { return "Error"; } }
        public static string MNU_File { get { return "File"; } }
        public static string MNU_FileInfo { get { return "File info"; } }
        public static string MNU_Information { get { return "Information"; } }
        public static string MNU_InitializeColumn { get { return "Reset columns"; } }
        public static string MNU_Kbps { get { return " kbps"; } }
        public static string MNU_ListView { get { return "List"; } }
        public static string MNU_MoveToPlayingPodcast { get { return "Go to the playing podcast"; } }
        public static string MNU_NewEpisodNum { get { return "{0} new episode"; } }
        public static string MNU_NewEpisodNum_Multi { get { return "{0} new episodes"; } }
        public static string MNU_NewMusicPlaylist { get { return "New music playlist"; } }
        public static string MNU_NewPhotoAlbum { get { return "New photo album"; } }
        public static string MNU_NewSmartMusicPlaylist { get { return "New smart music playlist"; } }
        public static string MNU_NewVideoPlaylist { get { return "New video playlist"; } }
        public static string MNU_NotUse { get { return "Not used"; } }
        public static string MNU_Notify { get { return "Notice"; } }
        public static string MNU_Paste { get { return "Paste"; } }
        public static string MNU_Pause { get { return "Pause"; } }
        public static string MNU_PlayBack { get { return "Play"; } }
        public static string MNU_PlayingTime { get { return "Playing time"; } }
        public static string MNU_PodcastAddChannel { get { return "Add channel"; } }
        public static string MNU_PodcastCategory { get { return "Category"; } }
        public static string MNU_PodcastCont { get { return "{0} episodes in {1} podcasts, {2}, {3}"; } }
        public static string MNU_PodcastCopyURL { get { return "Copy URL"; } }
        public static string MNU_PodcastDesc { get { return "Description"; } }
        public static string MNU_PodcastFileSize { get { return "File size"; } }
        public static string MNU_PodcastKind { get { return "Kind"; } }
        public static string MNU_PodcastMainTitle { get { return "Podcasts"; } }
        public static string MNU_PodcastMultiEpisodInfo { get { return "{0} audio, {1} video"; } }
        public static string MNU_PodcastNum { get { return "{0} podcast"; } }
        public static string MNU_PodcastNumEpisod1 { get { return "{0} episode"; } }
        public static string MNU_PodcastNumEpisod1_Multi { get { return "{0} episodes"; } }
        public static string MNU_PodcastNum_Multi { get { return "{0} podcasts"; } }
        public static string MNU_PodcastSettingUpdate { get { return "Update settings"; } }
        public static string MNU_PodcastSubscription { get { return "Subscribe"; } }
        public static string MNU_PodcastUpdate { get { return "Update"; } }
        public static string MNU_ReleaseDate { get { return "Release date"; } }
        public static string MNU_RippingInfo { get { return "File properties"; } }
        public static string MNU_SelectAll { get { return "Select all"; } }
        public static string MNU_ThumbnailSort { get { return "Sort thumbnails"; } }
        public static string MNU_ThumbnailView { get { return "Thumbnails"; } }
        public static string MNU_Title { get { return "Title"; } }
        public static string MNU_TransferDevice { get { return "Transfer"; } }
        public static string MNU_UseDefaultSetting { get { return "Use default setting"; } }
        public static string MNU_Video { get { return "Video"; } }
        public static string MNU_View { get { return "View"; } }
        public static string MNU_WaitingEpisodNum { get { return "{0} episode waiting"; } }
        public static string MNU_WaitingEpisodNum_Multi { get { return "{0} episodes waiting"; } }
        public static string MNU_WindowsExplorer { get { return "Show in Explorer"; } }
        public static string MSG_CancelDownload { get { return "Download cancelled"; } }
        public static string MSG_CannotPluginLoad { get { return "The plug-in cannot be loaded."; } }
        public static string MSG_ContentsInfoPodcast { get { return "{0} episodes"; } }
        public static string MSG_DeleteEpisodatPC { get { return "Delete the selected episodes from this PC?"; } }
        public static string MSG_DownloaderCompletion { get { return "Download complete"; } }
        public static string MSG_EpisodContentsInfo { get { return "{0} episodes, {1}, {2}"; } }
        public static string MSG_FWU_CompleteAgent { get { return "Channel updated"; } }
        public static string MSG_FailGetAdditionalFileInfo { get { return "Could not read the file's details."; } }
        public static string MSG_InputRightURL { get { return "Enter a valid feed address."; } }
        public static string MSG_InvalidRssError { get { return "The feed is not valid RSS."; } }
        public static string MSG_MDGFileSizeInteralNoty1 { get { return "There is not enough free space on the device."; } }
        public static string MSG_NewesEpisode { get { return "Newest episode"; } }
        public static string MSG_NewesEpisode_Multi { get { return "Newest {0} episodes"; } }
        public static string MSG_NoticeSomeDataWorng { get { return "Some data may be wrong."; } }
        public static string MSG_PodcastCancelDownload { get { return "Cancel the running downloads?"; } }
        public static string MSG_PodcastDeleteEpisod { get { return "Delete the selected podcasts?"; } }
        public static string MSG_PodcastExistChannel { get { return "This channel is already added."; } }
        public static string MSG_PodcastImportChannelListComplete { get { return "Channel added"; } }
        public static string MSG_PodcastNotAvailableRSSUrl { get { return "The address is not available."; } }
        public static string MSG_PodcastStandby { get { return "Waiting"; } }
        public static string MSG_ProcessDownload { get { return "Downloading {0}"; } }
        public static string MSG_ServerResponseError { get { return "The server did not answer."; } }
        public static string MSG_ToWebPasswordError1 { get { return "The login was refused."; } }
        public static string MSG_TransferFail2 { get { return "The device does not support"; } }
        public static string MSG_TryAgain { get { return "Try again later."; } }
        public static string MSG_Unknown { get { return "An unknown error occurred."; } }
        public static string MSG_UnstableConnection { get { return "The connection is unstable."; } }
        public static string PCS_RES0081 { get { return "Channel update failed"; } }
    }
}
