/*
 * Shows read-only details for either a podcast channel or a single episode, chosen by InfoType.
 * For a channel it reads title, address, description and image from the row and counts the
 * channel's episodes by status. For an episode it reads the episode row and its parent channel's
 * title. The values go into plain properties that the XAML binds to once DataContext is set, and
 * the confirm button sets DialogResult and raises Closed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using System.Data;
using Evvinor.UI.Dialogs;

using Evvinor.Interface.Database;
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Plugin.Podcaster.Popup
{
    public partial class SimpleInfoPopup : UserControl, IPopupFrame
    {
        public string TotalEpisodeCount { get; set; }
        public string NewEpisodeCount { get; set; }
        public string WaitingEpisodeCount { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string episodeTitle { get; set; }
        

        /// <summary>
        /// The parameterless constructor only loads the XAML. The other constructor chains to it so
        /// the named controls exist before it sets their visibility.
        /// </summary>
        public SimpleInfoPopup()
        {
            InitializeComponent();
        }
        public enum InfoType { Channel, Episode }

        public SimpleInfoPopup(InfoType type ,DataRow infoRow, bool IsInfoView)
            : this()
        {
            // A null row leaves the loaded controls with no DataContext, so nothing is bound.
            if (infoRow == null) return;

            BitmapImage channelImage;
            if (type == InfoType.Channel)
            {
                Title = infoRow.Field<string>("Title");
                Url = infoRow.Field<string>("ChannelURL");
                Description = infoRow.Field<string>("Description");

                // A missing, empty or undecodable image gives null, and the image control then
                // keeps its current source.
                channelImage = ByteToBitmapImage(infoRow.Field<byte[]>("ChannelImage"));

                if (channelImage != null)
                    this.channelImage.Source = channelImage;

                DataRow[] childRows = infoRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                // The total counts every episode related to the channel, whatever its status.
                int podcastEpisodeCount = childRows == null ? 0 : childRows.Length;
                int newEpisodeCount = 0;
                int waitingEpisodeCount = 0;

                if (childRows != null)
                    foreach (var post in childRows)
                    {
                        // Status is compared as enum text. New counts as new and WaitForDownloading
                        // as waiting; any other status adds only to the total.
                        if (post["Status"].ToString()
                            == PodcastPostItemStatus.New.ToString())
                            newEpisodeCount++;
                        else if (post["Status"].ToString()
                            == PodcastPostItemStatus.WaitForDownloading.ToString())
                            waitingEpisodeCount++;
                    }

                TotalEpisodeCount = String.Format(Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1_Multi, podcastEpisodeCount);
                NewEpisodeCount = String.Format(Evvinor.Locale.Resources.Res.MNU_NewEpisodNum_Multi, newEpisodeCount);
                WaitingEpisodeCount = String.Format(Evvinor.Locale.Resources.Res.MNU_WaitingEpisodNum_Multi, waitingEpisodeCount);
                ui_channelInfo.Visibility = Visibility.Visible;
                ui_bdImage.Visibility = Visibility.Visible;
                ui_EpisodeInfo.Visibility = Visibility.Collapsed;
            }
            else if (type == InfoType.Episode)
            {
                IsInfoView = true;
                // Title holds the parent channel's title and episodeTitle the episode's own, so
                // the episode view can show both.
                DataRow channelRow = infoRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                Title = channelRow.Field<string>("Title");
                episodeTitle = infoRow.Field<string>("Title");
                Description = infoRow.Field<string>("Description");

                ui_channelInfo.Visibility = Visibility.Collapsed;
                ui_bdImage.Visibility = Visibility.Collapsed;
                ui_EpisodeInfo.Visibility = Visibility.Visible;
            }

            // DataContext is set last because these properties raise no change notification, and
            // bindings read them only at this point.
            DataContext = this;

            if (IsInfoView)
            {
                ui_bdImage.Visibility = Visibility.Visible;
                return;
            }
            ui_bdImage.Visibility = Visibility.Visible;
        }

        private BitmapImage ByteToBitmapImage(byte[] bytes)
        {
            BitmapImage image = null;

            try
            {
                // Passing null to the MemoryStream constructor throws, and the catch turns that
                // into a null result. An empty array skips decoding and also returns null.
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    if (bytes != null && bytes.Length > 0)
                    {
                        image = new BitmapImage();
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Position = 0;
                        image.BeginInit();
                        // IgnoreColorProfile skips any embedded colour profile while decoding.
                        image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        // OnLoad makes EndInit decode the whole image at once, so the bitmap stays
                        // usable after the using block disposes the stream.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();
                    }
                }
            }
            catch
            {
                // Any decoding failure is swallowed and returned as null, which the caller treats
                // as having no image.
                image = null;
                return null;
            }

            return image;
        }

        #region IPopupFrame

        public event Close Closed;
        public void Close()
        {
            // Closed is raised only when a handler is attached.
            if (Closed != null)
                Closed();
        }

        public event SetTitle TitleChange;
        public void SetTitle(string title)
        {
            if (TitleChange != null)
                TitleChange(title);
        }

        public bool DialogResult { get; set; }

        #endregion

        #region Event
        private void ui_btnConrifm_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set before Close so a Closed handler sees it as true.
            DialogResult = true;
            Close();
        }
        #endregion
    }
}
