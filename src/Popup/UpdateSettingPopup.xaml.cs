/*
 * Edits how many of the newest episodes are fetched on update, both as a saved default and per
 * channel. The constructor wraps each live channel row whose Status is "Normal" in a
 * ChannelUpdateDataVM. The Loaded handler fills the default-count combo box and selects the entry
 * for the saved setting. Confirm maps the selection back to a count, saves the settings, then has
 * each view model write its choice into its row. Cancel closes without touching the settings or
 * the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Evvinor.UI.Dialogs;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.MVVM;
using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.Podcaster.Popup
{
    public partial class UpdateSettingPopup : UserControl, IPopupFrame
    {
        public List<ChannelUpdateDataVM> ChannelList { get; set; }
        public UpdateSettingPopup(DataRowCollection channelRows)
        {
            InitializeComponent();
            this.Loaded += UpdateSettingPopup_Loaded;

            ChannelList = new List<ChannelUpdateDataVM>();
            foreach (DataRow item in channelRows)
            {
                // RowState is checked first because reading a field of a deleted row throws, and
                // the && stops before Status is read.
                if (item.RowState != DataRowState.Deleted &&
                    item.RowState != DataRowState.Detached &&
                    item["Status"].ToString().Equals("Normal"))
                    ChannelList.Add(new ChannelUpdateDataVM(item));
            }

            DataContext = this;
        }
        void UpdateSettingPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // Item order must match the index mapping in both switches below: 0→1, 1→3, 2→5, 3→10
            // episodes. A second load lists them afresh.
            ui_cbDefaultUpdate.Items.Clear();
            ui_cbDefaultUpdate.Items.Add(string.Format(Res.MSG_NewesEpisode));
            ui_cbDefaultUpdate.Items.Add(string.Format(Res.MSG_NewesEpisode_Multi, 3));
            ui_cbDefaultUpdate.Items.Add(string.Format(Res.MSG_NewesEpisode_Multi, 5));
            ui_cbDefaultUpdate.Items.Add(string.Format(Res.MSG_NewesEpisode_Multi, 10));

            // A saved count other than 1, 3, 5 or 10 selects the first entry, so a stored 7 shows
            // as one episode and is saved as 1 on confirm.
            switch (Plugin.Podcaster.Properties.Settings.Default.DefaultUpdateSettingCount)
            {
                case 1:
                    ui_cbDefaultUpdate.SelectedIndex = 0;
                    break;
                case 3:
                    ui_cbDefaultUpdate.SelectedIndex = 1;
                    break;
                case 5:
                    ui_cbDefaultUpdate.SelectedIndex = 2;
                    break;
                case 10:
                    ui_cbDefaultUpdate.SelectedIndex = 3;
                    break;
                default:
                    ui_cbDefaultUpdate.SelectedIndex = 0;
                    break;
            }
        }

        #region Event

        private void ui_btnConrifm_Click(object sender, RoutedEventArgs e)
        {
            switch (ui_cbDefaultUpdate.SelectedIndex)
            {
                case 0:
                    Plugin.Podcaster.Properties.Settings.Default.DefaultUpdateSettingCount = 1;
                    break;
                case 1:
                    Plugin.Podcaster.Properties.Settings.Default.DefaultUpdateSettingCount = 3;
                    break;
                case 2:
                    Plugin.Podcaster.Properties.Settings.Default.DefaultUpdateSettingCount = 5;
                    break;
                case 3:
                    Plugin.Podcaster.Properties.Settings.Default.DefaultUpdateSettingCount = 10;
                    break;
                default:
                    // A SelectedIndex of -1, when nothing is selected, ends up here and stores 1.
                    Plugin.Podcaster.Properties.Settings.Default.DefaultUpdateSettingCount = 1;
                    break;
            }

            // The settings are saved before any channel row changes, so the new default persists
            // even if a row update throws.
            Plugin.Podcaster.Properties.Settings.Default.Save();

            // ApplyChange only sets fields on the DataRows; nothing here writes them to the
            // database.
            ChannelList.ForEach(item =>
                {
                    item.ApplyChange();
                });

            DialogResult = true;
            Close();
        }

        private void ui_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Choices made in the channel list stay in the view models until ApplyChange, so
            // cancelling leaves every row as it was.
            DialogResult = false;
            Close();
        }

        #endregion

        #region IPopupFrame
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
        #endregion
    }
}
