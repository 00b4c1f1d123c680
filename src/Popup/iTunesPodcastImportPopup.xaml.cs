/*
 * Lists podcast items through its DataContext view model and keeps one header checkbox,
 * ui_cbxSelectStatus, in step with the items' IsChecked flags. On Loaded, the popup hands the
 * list's dispatcher to the view model and then asks it to list the items. The item and header
 * handlers count checked items after each change to decide the header's label and state.
 * DialogResult is set before Close raises Closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Evvinor.UI.Controls;
using Evvinor.UI.Dialogs;
using Evvinor.Interface.Device;

namespace Evvinor.Plugin.Podcaster.Popup
{
    /// <summary>
    /// Interaction logic for iTunesPodcastImportPopup.xaml
    /// </summary>
    public partial class iTunesPodcastImportPopup : UserControl, IPopupFrame
    {
        #region IPopupFrame
        public event Close Closed;
        public void Close()
        {
            if (Closed != null)
            {
                Closed();
            }
        }

        public event SetTitle TitleChange;
        public void SetTitle(string title)
        {
            if (TitleChange != null)
            {
                TitleChange(title);
            }
        }
        #endregion

        /// <summary>
        /// Only the header-uncheck handler reads this, and that handler recomputes it on every
        /// call.
        /// </summary>
        bool isAllcheck = false;

        public iTunesPodcastImportPopup()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(iTunesPodcastImportPopup_Loaded);
        }

        

        #region DataContext ¼³Á¤ ÃÊ±âÈ­
        void iTunesPodcastImportPopup_Loaded(object sender, RoutedEventArgs e)
        {
            this.ui_btnConfirm.Focus();

            // If the DataContext is not an iTunesPodcastImportPopupVM, nothing is listed. The
            // dispatcher is set before listing starts.
            iTunesPodcastImportPopupVM viewModel = this.DataContext as iTunesPodcastImportPopupVM;
            if (viewModel != null)
            {
                viewModel.SetDispatcher(this.itunesPodCastList.Dispatcher);
                viewModel.ListingiTunesPodcast();
            }
        }
        #endregion

        #region Event
        private void ui_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        #region CheckBox SelectAll
        /// <summary>
        /// Checks every listed item and switches the header label to MNU_Deselect.
        /// </summary>
        private void CheckBox_SelectAllChecked(object sender, RoutedEventArgs e)
        {
            foreach (EpisodeDummy item in this.itunesPodCastList.Items)
            {
                item.IsChecked      = true;
            }
            this.ui_cbxSelectStatus.Content = Locale.Resources.Res.MNU_Deselect;
        }

        /// <summary>
        /// Clears the items only when all of them are checked. For example, with 3 items of which 2
        /// are checked, nothing changes and the two stay checked.
        /// </summary>
        private void CheckBox_DeselectChecked(object sender, RoutedEventArgs e)
        {
            int noChk = 0;
            foreach (EpisodeDummy item in this.itunesPodCastList.Items)
            {
                if (item.IsChecked)
                {
                    noChk++;
                }
            }

            if (noChk == this.itunesPodCastList.Items.Count)
            {
                isAllcheck = false;
            }
            else
            {
                isAllcheck = true;
            }

            if (isAllcheck == false)
            {
                foreach (EpisodeDummy item in this.itunesPodCastList.Items)
                {
                    item.IsChecked = false;
                }
                this.ui_cbxSelectStatus.Content = Locale.Resources.Res.MNU_SelectAll;
                isAllcheck = false;
            }
         
        }

        #endregion

        #region Row ¼±ÅÃ
        /// <summary>
        /// Selecting a row only checks its item and never unchecks it. Unchecking goes through the
        /// item checkbox.
        /// </summary>
        private void itunesPodCastList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EpisodeDummy selectedItem = ((ListBox)sender).SelectedItem as EpisodeDummy;
            if (selectedItem != null)
            {
                selectedItem.IsChecked = true;
            }
        }
        #endregion

        #region CheckBox ÀÌº¥Æ®: Row ¼±ÅÃ
        /// <summary>
        /// When this check completes the set, the header is checked and relabelled MNU_Deselect.
        /// Otherwise the header shows MNU_SelectAll.
        /// </summary>
        private void CheckBox_ItemIsCheckedChecked(object sender, RoutedEventArgs e)
        {
            ((sender as CheckBox).DataContext as EpisodeDummy).IsChecked = true;

            int numChecked = 0;
            foreach (EpisodeDummy item in this.itunesPodCastList.Items)
            {
                if (item.IsChecked)
                {
                    numChecked++;
                }
            }

            if (this.itunesPodCastList.Items.Count == numChecked)
            {
                this.ui_cbxSelectStatus.Content         = Locale.Resources.Res.MNU_Deselect;
                this.ui_cbxSelectStatus.IsChecked       = true;
            }
            else
            {
                this.ui_cbxSelectStatus.Content = Locale.Resources.Res.MNU_SelectAll;
            }

        }

        /// <summary>
        /// Unchecks the header first. The label then stays MNU_Deselect only if the count of
        /// unchecked items is still zero.
        /// </summary>
        private void CheckBox_ItemIsCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            ((sender as CheckBox).DataContext as EpisodeDummy).IsChecked = false;

            isAllcheck = true;

            this.ui_cbxSelectStatus.IsChecked = false;

            int numChecked = 0;
            foreach (EpisodeDummy item in this.itunesPodCastList.Items)
            {
                if (item.IsChecked == false)
                {
                    numChecked++;
                }
            }

            if (numChecked == 0)
            {
                this.ui_cbxSelectStatus.Content = Locale.Resources.Res.MNU_Deselect;
                return;
            }
            this.ui_cbxSelectStatus.Content = Locale.Resources.Res.MNU_SelectAll;
        }
        #endregion
        #endregion


        #region IPopupFrame ¸â¹ö
        public bool DialogResult { get; set; }
        #endregion
    }
}
