using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvinor.UI.Dialogs;
namespace Evvinor.Plugin.Podcaster.Popup
{
    public partial class AddChannelPopup : UserControl, IPopupFrame
    {
        private bool _dialogResult;

        public bool IsUserRegisrerChecked { get; set; }

        public string URLPath { get; set; }

        public bool IsGoPodcastService { get; set; }

        #region PopupFrame Interface Related
        public event Evvinor.UI.Dialogs.Close Closed;
        public void Close()
        {
            // Raised only when a handler is attached; with none attached, Close does nothing.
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

        public bool DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; }
        }
        #endregion //PopupFrame Interface Related

        #region Constructor
        public AddChannelPopup()
        {
            InitializeComponent();

            this.Loaded += AddChannelPopup_Loaded;
            this.Unloaded += AddChannelPopup_Unloaded;

            IsGoPodcastService = false;
        }
        #endregion //Constructor

        #region Method & Event Handler
        private void AddChannelPopup_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= AddChannelPopup_Loaded;

            ui_txtURL.Focus();

            // http:// URL check
            if (Clipboard.ContainsText())
            {
                ui_txtURL.Text = Clipboard.GetText();
                // Splits on both CR and LF, so "feed\r\nmore" becomes "feed", "", "more", and the
                // first line "feed" is kept. Split always returns at least one element.
                string[] lines = ui_txtURL.Text.Split(Environment.NewLine.ToCharArray());
                if (lines.Length > 0)
                {
                    ui_txtURL.Text = lines[0];
                }

                ui_txtURL.SelectionStart = 0;
                ui_txtURL.SelectionLength = ui_txtURL.Text.Length;
            }
            else
            {
                ui_txtURL.Text = "http://";
                ui_txtURL.SelectionStart = ui_txtURL.Text.Length;
                ui_txtURL.SelectionLength = 0;
            }

            // The Enter handler is attached after pre-filling and removed again on Unloaded.
            ui_txtURL.KeyDown += ui_txtURL_KeyDown;
        }

        private void AddChannelPopup_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= AddChannelPopup_Unloaded;

            ui_txtURL.KeyDown -= ui_txtURL_KeyDown;
        }

        private void ui_txtURL_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the same way as the add button.
            if (e.Key == Key.Return)
            {
                DialogResult = true;
                URLPath = ui_txtURL.Text.Trim();
                Close();
            }
        }

        private void ui_btnGoService_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            IsGoPodcastService = true;
            Close();
        }

        private void ui_btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            URLPath = ui_txtURL.Text.Trim();
            Close();
        }
        #endregion
    }
}
