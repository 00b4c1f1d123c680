/*
 * Code-behind for the podcaster main view. It keeps the list and thumbnail layout radio buttons in
 * step with the view model's page type through a dependency property bound to CurrentPageType,
 * snaps the scale slider to its midpoint, and debounces search typing. On Loaded it sets the
 * binding, reads the view model from DataContext, picks the starting page and then syncs the
 * buttons. Each keystroke stores the trimmed text and starts or extends a background delay, and
 * when the delay ends the view model's search command runs with the latest text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.UI.Controls;
using System.ComponentModel;
using Evvinor.Common.Util;

namespace Evvinor.Plugin.Podcaster.View
{
    /// <summary>
    /// PodcasterMainView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PodcasterMainView : UserControl
    {
        #region private method & variable 
        /// <summary>
        /// Assigned only in the Loaded handler, so it stays null before the first load or when
        /// DataContext is not a PodcasterMainVM, and SettingRadioButtonChecked then does nothing.
        /// </summary>
        private PodcasterMainVM vm = null;
        //Background Worker
        /// <summary>
        /// Search를 위한  background worker 
        /// </summary>
        private BackgroundWorker bgwSearch;
        /// <summary>
        /// Set when text changes while the worker is busy, which makes the running worker loop
        /// sleep again instead of a second run starting.
        /// </summary>
        private bool _filterPendingFlag = false;
        #endregion


        #region public method & variable 
        #region DependencyProperty

        /// <summary>
        /// Bound to the view model's CurrentPageType on load, so a page change made by the view
        /// model reaches OnCurrentViewTypeChanged and checks the matching button.
        /// </summary>
        public static readonly DependencyProperty CurrentViewTypeProperty =
            DependencyProperty.Register("CurrentViewType", typeof(PageType), typeof(PodcasterMainView), new PropertyMetadata(OnCurrentViewTypeChanged));
        #endregion
        #endregion
        #region search Text
        /// <summary>
        /// Holds the latest trimmed search text, which the completion handler reads so the search
        /// always uses the text as of the end of the delay.
        /// </summary>
        private string _searchText = string.Empty;
        #endregion
        public PodcasterMainView()
        {
            InitializeComponent();

            #region reigister event hanlder
            // The binding and the view model lookup wait for Loaded, because they read DataContext
            // rather than anything passed to the constructor.
            Loaded += PodcasterMainView_Loaded;
            #endregion

        }

        #region Dep Property
        private static void OnCurrentViewTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PodcasterMainView view = sender as PodcasterMainView;
            if (view != null)
            {
                // Only List maps to the list button, while Thumbnail and Detail both map to the
                // thumbnail button; Empty and any other value leave the buttons unchanged.
                if (e.NewValue.Equals(PageType.List))
                {
                    if (view.ui_rbtnList.IsChecked != true)
                        view.ui_rbtnList.IsChecked = true;
                }
                else if (e.NewValue.Equals(PageType.Thumbnail) || e.NewValue.Equals(PageType.Detail))
                {
                    if (view.ui_rbtnThumbnail.IsChecked != true)
                        view.ui_rbtnThumbnail.IsChecked = true;
                }
            }
        }
        #endregion

        #region event handler  
        void PodcasterMainView_Loaded(object sender, RoutedEventArgs e)
        {
           // The binding has no explicit source, so it resolves against this control's
           // DataContext, and it is set again on every Loaded.
           Binding binding = new Binding("CurrentPageType");
           SetBinding(CurrentViewTypeProperty, binding);
           vm = this.DataContext as PodcasterMainVM;
           if(vm != null)
            {
               // On the first load the page type is Empty, so the plugin name is set and, when
               // there are channels, the list view is forced; without channels the default page
               // stays. On a later load, a Detail page falls back to Thumbnail.
               if (vm.CurrentPageType == PageType.Empty)
               {
                   if (vm.ChannelTable != null && vm.ChannelTable.Rows.Count > 0)
                       vm.ViewChangeCommand.Execute(PageType.List);
                   vm.PluginName = Podcaster.Plugin.PluginName;
               }
               else if (vm.CurrentPageType == PageType.Detail)
                   vm.ViewChangeCommand.Execute(PageType.Thumbnail);
            }
           // Runs after the page type has been decided, so the buttons reflect the page just
           // chosen.
           SettingRadioButtonChecked();
        }

        private void ui_btnAddChannel_Click(object sender, RoutedEventArgs e)
        {
            SettingRadioButtonChecked();
        }

        #endregion


        #region private method 
        /// <summary>
        /// LayOut 관련 RadioButton 상태 Setting
        /// </summary>
        public void SettingRadioButtonChecked()
        {
            // The buttons are synced only when neither is checked and the default panel is hidden,
            // and only with the view model in place.
            if (vm != null && ui_rbtnList.IsChecked == false && ui_rbtnThumbnail.IsChecked == false && ui_grdDefault.Visibility != Visibility.Visible)
            {
                //Player 처음 실행 시 
                if(vm.CurrentPageType == PageType.List)
                {
                    ui_rbtnList.IsChecked = true;
                    ui_rbtnThumbnail.IsChecked = false;
                }
                else if(vm.CurrentPageType == PageType.Thumbnail)
                {
                    ui_rbtnList.IsChecked = false;
                    ui_rbtnThumbnail.IsChecked = true;
                }
                else if(vm.CurrentPageType == PageType.Detail)
                {
                    // Detail is shown with the thumbnail button, matching
                    // OnCurrentViewTypeChanged.
                    ui_rbtnList.IsChecked = false;
                    ui_rbtnThumbnail.IsChecked = true;
                }
            }
            else if(vm != null && vm.ChannelTable != null && vm.ChannelTable.Rows.Count == 0)
            {
                // Reached when the first condition fails and the channel table is empty, so no
                // layout is selected.
                ui_rbtnList.IsChecked = false;
                ui_rbtnThumbnail.IsChecked = false;
            }
        }
        #endregion


        #region scale event
        private void ui_scale_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double mid, offset;
            mid = offset = 0;
            Slider slider = e.Source as Slider;

            if (slider != null)
            {
                // Example: with Minimum 0 and Maximum 2, mid is 1 and offset is 0.08, so a value
                // of 1.05 inside (0.92, 1.08) snaps to 1, while 1.1 stays.
                mid = (slider.Minimum + slider.Maximum) / 2;
                offset = mid * 0.08;// this is for if the mid point bounces a little
                if (e.NewValue < (mid + offset) && e.NewValue > (mid - offset))
                    slider.Value = mid;
            }
        }
        #endregion

        #region search operation         
        
        /// <summary>
        /// Creates the worker on first use, and while a delay is running it only flags it, so one
        /// run covers a burst of keystrokes.
        /// </summary>
        protected virtual void RunBgwSearch()
        {
            if(bgwSearch == null)
            {
                InitializeBackgroundWorker();
            }
            
            if(bgwSearch.IsBusy)
            {
                _filterPendingFlag = true;
            }
            else
            {
                // The IsBusy check matters here, because calling RunWorkerAsync on a busy
                // BackgroundWorker throws InvalidOperationException.
                bgwSearch.RunWorkerAsync();
            }
        }
        private void InitializeBackgroundWorker()
        {
            bgwSearch = new BackgroundWorker();
            bgwSearch.DoWork += OnBgwSearchDoWork;
            bgwSearch.RunWorkerCompleted += OnBgwSearchRunWorkerCompleted;
        }

        private void OnBgwSearchDoWork(object sender, DoWorkEventArgs e)
        {
            // Each pass clears the flag and sleeps 150 ms, and a keystroke during the sleep sets
            // it again, forcing another pass. Example: keys at 0, 100 and 200 ms end the loop at
            // about 450 ms with the 200 ms text.
            do
            {
                _filterPendingFlag = false;
                System.Threading.Thread.Sleep(150);
            } while (_filterPendingFlag == true);
        }

        private void OnBgwSearchRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reads the view model from DataContext directly rather than from the field, so it
            // does not depend on Loaded having run.
            PodcasterMainVM vm = this.DataContext as PodcasterMainVM;
            if (vm != null)
            {
                // BackgroundWorker raises this event on the context that started it, here the UI
                // thread, so the command runs there.
                vm.SearchCommand.Execute(_searchText);

            }
            _filterPendingFlag = false;
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchTextBox searchTextBox = sender as SearchTextBox;
            if (searchTextBox != null)
            {
                // A null text becomes empty, and surrounding spaces are trimmed, so " news "
                // searches for "news".
                _searchText = (searchTextBox.Text != null) ? searchTextBox.Text.Trim() : string.Empty;
                RunBgwSearch();
            }
        }

        #endregion
    }
}
