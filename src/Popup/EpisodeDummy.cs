/*
 * Data shapes for the import popup. EpisodeDummy is one selectable channel row whose IsChecked
 * changes notify bindings. Episode holds one file's download URL, path, size, play time and media
 * type. Episodes groups a list of episodes under a channel title.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Evvinor.Plugin.Podcaster.Popup
{
    public class EpisodeDummy : INotifyPropertyChanged
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value again
                // does not refresh bindings.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        public string Name { get; set; }
       
        /// <summary>
        /// Count and Size hold text ready for display, not numbers.
        /// </summary>
        public string Count { get; set; }     
   
        public string Size { get; set; }
      
        public List<string> FilePaths { get; set; }

        public List<string> FileURL { get; set; }

        /// <summary>
        /// Keeps the episodes found for this channel, so the row can hand them on when it is
        /// confirmed.
        /// </summary>
        public List<Episode> Episodes { get; set; }

        /// <summary>
        /// This URL is the key the row came from, and it identifies the channel when the selection
        /// is collected.
        /// </summary>
        public string ChannelURL { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
       
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        #endregion
    }

    public class Episode
    {
        public string episodeDownURL { get; set; }
        public string episodeFilepath { get; set; }
        public double fileSize { get; set; }
        public double playtime {  get; set; }
        public Evvinor.Interface.Multimedia.EMediaType mediaType { get; set; }
    }

    public class Episodes
    {
        public string channelTitle { get; set; }
        public List<Episode> episodes { get; set; }
        public double totalSize { get; set; }
    }
}
