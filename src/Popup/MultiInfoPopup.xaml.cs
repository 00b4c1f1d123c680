/*
 * Shows a summary of several selected podcast posts and lets the user turn their resume-playback
 * flag on or off for all of them at once. The constructor stores the rows and the database, then
 * SetDisplayString fills the detail strings and the checkbox, and the control binds to itself.
 * Confirm writes the checkbox state into each post row, passes every row to UpdateTable and raises
 * Closed. Every list item is cast to DataRow, so an element of any other type throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections;

using Evvinor.UI.Dialogs;
using Evvinor.Interface.Database;

namespace Evvinor.Plugin.Podcaster.Popup
{
    public partial class MultiInfoPopup : UserControl, IPopupFrame
    {
        private IList<object> _multiItems = null;
        private IPodcastDB _podcastDB = null;

        public string EpisodeCount { get; set; }
        public string DetailText1 { get; set; }
        public string DetailText2 { get; set; }
        public string DetailText3 { get; set; }
        public string DetailText4 { get; set; }

        /// <summary>
        /// If either argument is null, the constructor returns before InitializeComponent, so the
        /// control has no loaded content, display text or DataContext.
        /// </summary>
        public MultiInfoPopup(IList<object> multiItems, IPodcastDB podcastDB)
        {
            _multiItems = multiItems;
            if (_multiItems == null) return;
            _podcastDB = podcastDB;
            if (_podcastDB == null) return;

            InitializeComponent();

            SetDisplayString(_multiItems, _podcastDB);
            // DataContext is set after the strings are filled because these are plain properties
            // with no change notification, and bindings read them only when the context is set.
            DataContext = this;
        }

        void ui_btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            if (_multiItems != null)
            {
                foreach (DataRow item in _multiItems)
                {
                    // Only live rows of the posts table get the flag. Deleted, detached or foreign
                    // rows still reach UpdateTable below, unchanged.
                    if (item.RowState != DataRowState.Deleted && item.RowState != DataRowState.Detached &&
                        item.Table == _podcastDB.PostsTable)
                    {
                        item["IsLastPlayedContinue"] = ui_chkLastPlayedContinue.IsChecked;

                        // Turning resume off also resets the stored resume position to zero.
                        // Leaving it on keeps the saved time.
                        if (ui_chkLastPlayedContinue.IsChecked == false)
                            item["LastPlayedContinueTime"] = TimeSpan.Zero;
                    }

                    _podcastDB.UpdateTable(item);
                }
            }

            Close();
        }

        private void SetDisplayString(IList<object> multiItems, IPodcastDB podcastDB)
        {
            int audioCount = 0
                , videoCount = 0
                , unknownCount = 0
                , playContinue = 0;
            double fileSize = 0.0;
            TimeSpan itemLength = TimeSpan.Zero
                , totalLength = new TimeSpan(0, 0, 0);
            DataRow[] childRows;

            foreach (DataRow item in multiItems)
            {
                // Only the first media child of each post is read. A post with no media is skipped
                // and adds to no count, size or duration.
                childRows = item.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                if (childRows == null || childRows.Length == 0)
                    continue;

                double tempFileSize = 0;
                // A missing or unparsable Length adds 0, because TryParse sets its out value to
                // zero when it fails.
                double.TryParse(childRows[0].Field<string>("Length"), out tempFileSize);
                fileSize += tempFileSize;

                // The type check is a substring test, so a value such as "audio/mpeg" counts as
                // audio; a missing type counts as unknown.
                if ((childRows[0].Field<string>("Type") ?? string.Empty).Contains("audio"))
                    audioCount++;
                else if ((childRows[0].Field<string>("Type") ?? string.Empty).Contains("video"))
                    videoCount++;
                else
                    unknownCount++;

                itemLength = TimeSpan.FromSeconds(childRows[0].Field<long>("Duration"));
                 
                totalLength += itemLength;

                // playContinue counts rows whose resume flag is false or unset (DBNull), not rows
                // that resume.
                if (item["IsLastPlayedContinue"] is DBNull ||
                    Convert.ToBoolean(item["IsLastPlayedContinue"]) == false)
                    playContinue++;
            }

            // The box is cleared only when every row was counted as not resuming. Rows skipped for
            // lacking media are not counted. With three rows, one without media and two not
            // resuming, playContinue is 2, not 3, so the box is checked.
            if (playContinue == multiItems.Count)
                ui_chkLastPlayedContinue.IsChecked = false;
            else
                ui_chkLastPlayedContinue.IsChecked = true;

            DetailText1 = string.Format(Evvinor.Locale.Resources.Res.MNU_PodcastNumEpisod1_Multi, (videoCount + audioCount + unknownCount));
            DetailText2 = string.Format(Evvinor.Locale.Resources.Res.MNU_PodcastMultiEpisodInfo, audioCount, videoCount);
            // The size is bytes divided by 1048576, shown with up to two decimals: 5767168 bytes
            // gives 5.5 MB.
            DetailText3 = string.Format("{0:0.##} MB",
                                (fileSize) / (1024 * 1024));
            // TimeSpan.ToString uses the constant format, so a total of 3725 seconds shows as
            // 01:02:05, and totals of a day or more gain a leading day count.
            DetailText4 = totalLength.ToString();
        }

        public event Close Closed;
        public void Close()
        {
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
    }
}
