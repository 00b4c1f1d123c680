/*
 * Shows a message with one checkbox inside a popup frame, which a host drives through the Closed
 * and TitleChange events. The three-argument constructor sets the message text, the checkbox label
 * and its nullable checked state. On load, the OK button takes focus, and if Content has been set
 * it replaces the checkbox label. Either button closes the popup, but only OK sets DialogResult to
 * true, so the host reads DialogResult and IsChecked after Closed fires.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

using Evvinor.UI.Dialogs;

using Evvinor.Plugin.Podcaster.Popup;
using Evvinor.Plugin;
using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.Podcaster.Popup
{
    /// <summary>
    /// PopupFrame behavior of CheckPopup
    /// </summary>
    public partial class CheckPopup : UserControl, IPopupFrame
    {

        #region IPopupFrame Members
        public event Close Closed;
        public void Close()
        {
            Closed();
        }

        public event SetTitle TitleChange;
        public void SetTitle(string title)
        {
            TitleChange(title);
        }

        public bool DialogResult { get { return _DialogResult; } set { _DialogResult = value; } }
        
        #endregion

        #region Constructor
        /// <summary>
        /// Init position and size of popup
        /// </summary>
        public CheckPopup()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(CheckPopup_Loaded);
        }

        public CheckPopup(string message, string checkContent, bool? isChecked)
            : this()
        {
            this.tblkMessage.Text = message;
            this.checkbox.Content = checkContent;
            this.checkbox.IsChecked = isChecked;
        }
        #endregion

        #region Property
        private bool _DialogResult;

        /// <summary>
        /// An indeterminate (null) checkbox reads as false.
        /// </summary>
        public bool IsChecked
        {
            get { return checkbox.IsChecked.GetValueOrDefault() && checkbox.IsChecked != null; }
            set { checkbox.IsChecked = value; }
        }

        public new string Content { get; set; }
        #endregion

        #region Event Handler
        /// <summary>
        /// Buttons are told apart by comparing their names with the OK button's name. Any other
        /// button leaves DialogResult at its current value, which is false unless OK set it
        /// earlier.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button clickBtn = sender as Button;
            if (clickBtn != null)
            {
                if (clickBtn.Name.Equals(this.ui_btnOK.Name) == true)
                {
                    DialogResult = true;
                }
                Close();
            }
        }

        private void CheckPopup_Loaded(object sender, RoutedEventArgs e)
        {
            ui_btnOK.Focus();
            // The handler detaches itself, so focus and the label are applied only on the first
            // load.
            this.Loaded -= new RoutedEventHandler(CheckPopup_Loaded);

            if (this.Content != null)
                this.checkbox.Content = this.Content;
        }
        #endregion
    }
}
