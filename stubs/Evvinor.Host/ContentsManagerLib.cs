// Stands in for the host program: the media-library helpers that plug-ins share.
using System.Collections.Generic;

namespace Evvinor.Plugin.ContentsManagerLib
{
    /// <summary>
    /// Reads the iTunes library.
    /// </summary>
    public class ITunesHelper
    {
        public class Track
        {
            public bool IsPodcast { get; set; }

            public string Location { get; set; }
        }

        public string GetLibraryXMLPath()
        {
            return string.Empty;
        }

        public List<Track> GetFile()
        {
            return new List<Track>();
        }
    }
}
