// Stands in for the host program: the media-library helpers that plug-ins share.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Claunia.PropertyList;

namespace Evvinor.Plugin.ContentsManagerLib
{
    /// <summary>
    /// Reads the iTunes library: the XML property list that iTunes keeps beside its music.
    /// </summary>
    public class ITunesHelper
    {
        public class Track
        {
            public bool IsPodcast { get; set; }

            public string Location { get; set; }
        }

        /// <summary>
        /// The library file that the program's appSettings name as "ITunesLibrary"; by default
        /// the one in the user's music folder.
        /// </summary>
        public string GetLibraryXMLPath()
        {
            string path = ConfigurationManager.AppSettings["ITunesLibrary"];
            if (!string.IsNullOrEmpty(path))
            {
                return Environment.ExpandEnvironmentVariables(path);
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes", "iTunes Music Library.xml");
        }

        /// <summary>
        /// Every track of the library, with its file as a local path (the library writes it as a
        /// percent-encoded "file://localhost/" URL).
        /// </summary>
        public List<Track> GetFile()
        {
            List<Track> tracks = new List<Track>();
            NSDictionary library = PropertyListParser.Parse(GetLibraryXMLPath()) as NSDictionary;
            NSDictionary entries = library == null ? null : library.ObjectForKey("Tracks") as NSDictionary;
            if (entries == null)
            {
                return tracks;
            }

            foreach (NSObject entry in entries.Values)
            {
                NSDictionary track = entry as NSDictionary;
                NSString location = track == null ? null : track.ObjectForKey("Location") as NSString;
                if (location == null)
                {
                    continue;
                }

                NSNumber podcast = track.ObjectForKey("Podcast") as NSNumber;
                tracks.Add(new Track
                {
                    IsPodcast = podcast != null && podcast.ToBool(),
                    Location = new Uri(location.Content.Replace("file://localhost/", "file:///")).LocalPath,
                });
            }

            return tracks;
        }
    }
}
