/*
 * Turns a podcast feed's XML text into a channel object with its episodes, writes the feed and the
 * channel artwork to disk, and rebuilds episode and media objects from DataRow records.
 * ChannelInfo.Init finds the rss or rdf:RDF root and its channel element and fills the channel
 * fields. For each item it builds an EpisodeInfo whose Init reads the item's fields and enclosure,
 * calling ChannelInfo.GetLocalDateTimeFromRFCString and MediaInfo.SetMediaTypeString along the
 * way. UpdateChannelData runs after each episode's Init, because it builds PostGuid from the
 * fields that Init filled. After parsing, DownloadImageAndXml saves channel.xml and the image
 * under a folder named from the title. For stored data, EpisodeInfo.ConvertFromDBRow reads an
 * episode row, its related channel row and its first media row, handing that media row to
 * MediaInfo.ConvertFromDBRow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Multimedia;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.Common.Util;
using System.Windows.Media.Imaging;
using System.Net;
using System.IO;
using Evvinor.Plugin.Podcaster.Common;
using System.Data;
using System.Net.NetworkInformation;
using Evvinor.Interface.Util;
using Evvinor.Interface.Database;

namespace Evvinor.Plugin.Podcaster.Common
{
    /// <summary>
    /// Channel built from a feed; its episodes accumulate in ChannelItemCollection, which the
    /// constructor creates once.
    /// </summary>
    public class ChannelInfo : PodcastChannel
    {
        #region consts
        /// <summary>
        /// Upper bound on the character count of a saved file path; DownloadImageAndXml throws when
        /// the folder, the file name and the extension together exceed it.
        /// </summary>
        private const int MaxPathLength = 255;
        /// <summary>
        /// Defaults that the parameterless constructor assigns to AutoDownloadPostCount and
        /// UseDefaultSetting.
        /// </summary>
        private const int DefaultAutoDownloadEpisodeCount = 1;
        private const bool DefaultIsUseDefaultSetting = true;
        /// <summary>
        /// Records which root element Init matched.
        /// </summary>
        private enum RSSMode
        {
            RSS,
            RDF,
        }
        /// <summary>
        /// Matched exactly against XmlNode.Name, which includes the prefix, so the prefix must
        /// literally be rdf and the case must match.
        /// </summary>
        private const string ChannelNodeName = "channel";
        private const string RDFRootNodeName = "rdf:RDF";
        private const string RSSRootNodeName = "rss";
        #endregion

        #region interface
        #region member variables
        public const string ChannelURLColumn = "ChannelURL";
        public const string ChannelStatusColumnName = "Status";
        public const string ChannelTitleColumnName = "Title";
        public const string ChannelAutoDownloadPostCountColumnName = "AutoDownloadPostCount";
        public const string ChannelUseDefaultSettingColumnName = "UseDefaultSetting";
        public const string ChannelSubTitle = "SubTitle";
        public const string ChannelSummary = "Summary";
        public const string ChannelDescription = "Description";
        public const string ChannelIsSubscriptColumnName = "SubscriptChannel";
        public const string ChannelImageColumnName = "ChannelImage";
        public const string ChannelCategoryColumn = "Category";
        public const string ChannelLocalImagePathColumnName = "LocalImagePath";
        public const string ChannelLastBuildDateColumnName = "LastBuildDate";
        public const string ChannelSortLastBuildDateColumnName = "LastBuildDateFormat";
        public const string ChannelIsExpandedColumnName = "IsExpanded";
        public const string ChannelIsExistNotUpdatedPostItemColumnName = "IsExistNotUpdatedPostItem";
        public const string ChannelIsPlayEnabledColumnName = "IsPlayEnabled";
        public const string ChannelMaintainedPostCountColumnName = "MaintainedPostCount";
        public const string ChannelUnreadCountColumnName = "UnreadCount";
        public const string ChannelLastUpdateDateColumnName = "LastUpdateDate";
        #endregion
        #region interface methods
        public ChannelInfo() : base()
        {
            UseDefaultSetting = DefaultIsUseDefaultSetting;
            AutoDownloadPostCount = DefaultAutoDownloadEpisodeCount;
            // Init adds to this collection without clearing it, so a second Init on the same
            // instance appends to the episodes already present.
            ChannelItemCollection = new ObservableCollection<PodcastEpisode>();
        }
        /// <summary>
        /// Init channel information and create episode informations
        /// </summary>
        /// <param name="URLPath"></param>
        /// <param name="pageContents"></param>
        /// <returns></returns>
        public bool Init(string URLPath, string pageContents, string initFolder)
        {
            // Returns true only when at least one item parsed into an episode with an enclosure.
            // Empty contents, XML that fails to load, no usable root or channel, or any exception
            // during parsing or saving all give false.
            RSSMode mode = RSSMode.RSS;
            if (string.IsNullOrEmpty(pageContents)) return false;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the feed
                // refers to.
                doc.XmlResolver = null;
                doc.LoadXml(pageContents);
                // get root node (first)
                XmlNode root = null;
                // Only top-level nodes are scanned. A non-empty rss match ends the loop at once,
                // while an rdf:RDF match keeps scanning, so a later non-empty rss element would
                // replace it.
                for (int i = 0; i < doc.ChildNodes.Count; ++i)
                {
                    if (doc.ChildNodes[i].Name == RSSRootNodeName && doc.ChildNodes[i].ChildNodes.Count > 0)
                    {
                        root = doc.ChildNodes[i];
                        mode = RSSMode.RSS;
                        break;
                    }
                    if (doc.ChildNodes[i].Name == RDFRootNodeName && doc.ChildNodes[i].ChildNodes.Count > 0)
                    {
                        root = doc.ChildNodes[i];
                        mode = RSSMode.RDF;
                    }
                }
                bool success = false;
                if (root != null)
                {
                    // get channel node
                    XmlNode node = null;
                    // The first non-empty channel child of the root is used; any later channel
                    // elements are ignored.
                    for (int i = 0; i < root.ChildNodes.Count; ++i)
                    {
                        if (root.ChildNodes[i].Name == ChannelNodeName && root.ChildNodes[i].ChildNodes.Count > 0)
                        {
                            node = root.ChildNodes[i];
                            break;
                        }
                    }
                    // parse node
                    if (node != null)
                    {
                        #region set all channel infomation from xml file
                        // Set before the child loop because the link case and each episode's
                        // UpdateChannelData read it.
                        ChannelURL = URLPath;
                        for (int i = 0; i < node.ChildNodes.Count; ++i)
                        {
                            switch (node.ChildNodes[i].Name)
                            {
                                case "title":
                                    Title = node.ChildNodes[i].InnerText;
                                    // Passing null to TrimStart and TrimEnd strips white-space
                                    // characters, so line breaks and spaces around the element
                                    // text do not reach the folder name built from Title.
                                    Title = Title.TrimStart(null);
                                    Title = Title.TrimEnd(null);
                                    break;
                                case "link":
                                    // The stored link is the feed URL passed in, not the element's
                                    // text.
                                    Link = ChannelURL;
                                    break;
                                case "description":
                                    Description = node.ChildNodes[i].InnerText;
                                    break;
                                case "language":
                                    Language = node.ChildNodes[i].InnerText;
                                    break;
                                case "category":
                                    Category = node.ChildNodes[i].InnerText;
                                    break;
                                case "itunes:image":
                                    // Both itunes cases read the href attribute. When it is absent
                                    // the indexer yields null, the Value access throws, and Init
                                    // returns false through the outer catch.
                                    ImageUrl = node.ChildNodes[i].Attributes["href"].Value;
                                    break;
                                case "itunes:link":
                                    ImageUrl = node.ChildNodes[i].Attributes["href"].Value;
                                    break;
                                case "item":
                                    EpisodeInfo item = new EpisodeInfo();
                                    // Items without an enclosure fail EpisodeInfo.Init and are
                                    // dropped. UpdateChannelData copies Title and Category as they
                                    // stand at this point, so channel elements that come after the
                                    // item in the feed are not reflected in that episode.
                                    if (item.Init(node.ChildNodes[i]))
                                    {
                                        item.UpdateChannelData(this);
                                        ChannelItemCollection.Add(item);
                                        // Recomputed over the whole collection after each add, so
                                        // it ends as the newest PublishDate seen.
                                        UpdateLastBuildDate();
                                        success = true;
                                    }
                                    break;
                            }
                        }
                        #endregion

                        #region rdf mode pass
                        // RDF feeds place items beside channel under the root, so they are
                        // collected in a second pass, after every channel field has been read.
                        if (mode == RSSMode.RDF)
                        {
                            for (int i = 0; i < root.ChildNodes.Count; ++i)
                            {
                                switch (root.ChildNodes[i].Name)
                                {
                                    case "item":
                                        {
                                            EpisodeInfo item = new EpisodeInfo();
                                            if (item.Init(root.ChildNodes[i]))
                                            {
                                                item.UpdateChannelData(this);
                                                ChannelItemCollection.Add(item);
                                                UpdateLastBuildDate();
                                                success = true;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        #endregion
                    }
                    // Markup and entities are stripped once, after all channel fields are read.
                    if (!string.IsNullOrEmpty(Description))
                    {
                        Description = ChannelInfo.RemoveHTMLElement(Description);
                    }

                    // donwload image
                    DownloadImageAndXml(initFolder, doc);
                }
                // The save step runs whenever a root was found, even with no channel or items. A
                // path-length exception there sends Init to the catch and to false even when items
                // were parsed.
                if (success == true) return true;
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Sets LastBuildDate to the latest PublishDate in the collection, or to DateTime.MinValue
        /// when the collection is empty. Episodes whose date failed to parse carry MinValue and
        /// never win.
        /// </summary>
        private void UpdateLastBuildDate()
        {
            LastBuildDate = DateTime.MinValue;
            foreach (EpisodeInfo episode in ChannelItemCollection)
            {
                if (LastBuildDate < episode.PublishDate)
                {
                    LastBuildDate = episode.PublishDate;
                }
            }
        }
        /// <summary>
        /// Saves the loaded feed as channel.xml and the image as channel plus its extension in
        /// root\title\ (the root made absolute by GetFullPath), then sets LocalImagePath. When
        /// Title is empty it returns before writing anything and leaves LocalImagePath untouched.
        /// </summary>
        private void DownloadImageAndXml(string downloadRootFolder, XmlDocument xmlDocu)
        {
            string channelFolder = Path.GetFullPath(downloadRootFolder);
            if (string.IsNullOrEmpty(Title))
                return;

            // Characters unusable in names become underscores first, so the 50-character cut
            // counts the converted text.
            string convertedTitle = ConvertAvailableFileName(Title);
            // The cut happens before the trim, so a title of 50 characters or more can end up
            // shorter than 50 after trailing spaces are removed. Trailing dots go as the download
            // folder's do, so a title of dots stays inside the root.
            convertedTitle = (convertedTitle.Length > 50) ? convertedTitle.Substring(0, 50) : convertedTitle;
            convertedTitle = convertedTitle.Trim().TrimEnd('.');
            // The folder ends with a backslash so that file names can be appended directly; the
            // length checks count this full string.
            channelFolder = channelFolder + "\\" + convertedTitle + "\\";
            #region download xml
            if (xmlDocu != null)
            {
                string fileName = ChannelNodeName;
                string extension = ".xml";
                // Example: a 244-character folder gives 244 + 7 + 4 = 255 and passes, while a
                // 245-character one gives 256 and throws; the exception leaves this method and
                // reaches Init's catch.
                if ((channelFolder.Length + fileName.Length + extension.Length) > MaxPathLength)
                {
                    throw new Exception("Path length overflow!! -" + channelFolder + fileName + extension);
                }
                else
                {
                    if (Directory.Exists(channelFolder) == false)
                    {
                        Directory.CreateDirectory(channelFolder);
                    }
                    // Save overwrites any earlier channel.xml, so the file holds the most recently
                    // loaded feed.
                    xmlDocu.Save(channelFolder + fileName + extension);
                }
            }
            #endregion
            #region download image
            if (!string.IsNullOrEmpty(ImageUrl))
            {
                string fileName = ChannelNodeName;
                string extension = string.Empty;
                try
                {
                    // Taking the extension from Uri.LocalPath leaves out any query string, so an
                    // image URL ending in cover.jpg?size=600 yields .jpg. Text that Uri cannot
                    // parse falls back to the raw string. A URL with no extension gives an empty
                    // string and a file named just channel.
                    extension = Path.GetExtension((new Uri(ImageUrl)).LocalPath);
                }
                catch
                {
                    extension = Path.GetExtension((ImageUrl));
                }
                if ((channelFolder.Length + fileName.Length + extension.Length) > MaxPathLength)
                {
                    throw new Exception("Path length overflow!! -" + channelFolder + fileName + extension);
                }
                else
                {
                    if (Directory.Exists(channelFolder) == false)
                    {
                        Directory.CreateDirectory(channelFolder);
                    }
                    // The fetch is skipped when either the extension-named file or the png
                    // fallback already exists, so a folder that already holds channel.png gets no
                    // new download attempt.
                    if ((File.Exists(channelFolder + fileName + extension) == false) &&
                        (File.Exists(channelFolder + fileName + ".png") == false))
                    {
                        try
                        {
                            PodcastWebClient wc = new PodcastWebClient();
                            // Only a WebException leads to the png fallback; any other exception
                            // from the download leaves this method and makes Init return false.
                            wc.DownloadFile(ImageUrl, channelFolder + fileName + extension);
                        }
                        catch (WebException)
                        {
                            THNRLogger.Log("Image Download-FAIL!", LogLevel.FATAL);
                            try
                            {
                                // If the download fails, the bundled default thumbnail is written
                                // as "channel.png".
                                using (FileStream stream = new FileStream(channelFolder + fileName + ".png", FileMode.Create))
                                {
                                    // BitmapFrame.Create loads the embedded image through the pack
                                    // URI, and the encoder writes it as PNG into the stream
                                    // created above.
                                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                                    Uri uri = new Uri("pack://application:,,,/Evvinor.Theme;Component/Images/Podcast/podcast_thumbnail_default.png");
                                    encoder.Frames.Add(BitmapFrame.Create(uri));
                                    encoder.Save(stream);
                                }
                            }
                            catch
                            {
                                // do nothing
                            }
                        }
                    }
                }
                // LocalImagePath names the ".png" fallback when the downloaded image is missing.
                LocalImagePath = channelFolder + fileName + (File.Exists(channelFolder + fileName + extension) ? extension : ".png");
            }
            #endregion
        }

        /// <summary>
        /// Decodes entities, then removes tags and line-break and tab characters. It returns the
        /// input unchanged if any step throws.
        /// </summary>
        public static string RemoveHTMLElement(string target)
        {
            try
            {
                string temp = System.Web.HttpUtility.HtmlDecode(target);
                // This runs after HTML decoding, so entity-encoded markup such as "&lt;b&gt;" is
                // also stripped as a tag. The non-greedy pattern removes each "<...>" span,
                // including spans that cross line breaks.
                temp = System.Text.RegularExpressions.Regex.Replace(temp, @"<(.|\n)*?>", string.Empty);
                // Breaks are removed rather than replaced with spaces, so two words on separate
                // lines are joined, as one, newline, two gives onetwo.
                return temp.Replace("\n", "").Replace("\t", "").Replace("\r", "");
            }
            catch
            {
                return target;
            }
        }

        /// <summary>
        /// Parses a feed date and subtracts the zone offset found in the text, giving the UTC clock
        /// time when a zone was recognised. Empty input, or text that fails both parse attempts,
        /// returns DateTime.MinValue.
        /// </summary>
        public static DateTime GetLocalDateTimeFromRFCString(string RFCString)
        {
            if (string.IsNullOrEmpty(RFCString))
                return DateTime.MinValue;
            DateTime resultTime;

            // A numeric offset is only recognised in the " +hhmm" form. The text from the space
            // onward is parsed as an integer, whose hundreds are the hours and the rest the
            // minutes. For example, "+0900" is 9 hours and "+0530" is 5.5 hours.
            int timeZonePos = RFCString.IndexOf(" +");
            double timeZoneConvertingValue = 0;
            string dateStringWithoutTimezone;
            // A position above 0 means the space-plus sequence is not at the start. If more text
            // follows the offset, as in " +0900 extra", the integer parse fails and the offset
            // stays 0, while the date part is still cut at the space.
            if (timeZonePos > 0)
            {
                dateStringWithoutTimezone = RFCString.Remove(timeZonePos);
                string timeZoneString = RFCString.Substring(timeZonePos);
                int timeZone = 0;
                Int32.TryParse(timeZoneString, out timeZone);
                timeZoneConvertingValue = timeZone / 100 + (timeZone % 100) / 60.0;
            }
            else
            {
                // Abbreviations are tried in the order written, and the first one found wins. Each
                // needs a leading space, so " ADT" does not match inside " HADT". A zone not
                // listed, such as GMT or a negative numeric offset, leaves the whole string for
                // DateTime.Parse.
                int timeZoneStringIndex = 0;
                if ((timeZoneStringIndex = RFCString.IndexOf(" UTC")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" NDT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -2.5;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" ADT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -3;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" NST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -3.5;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" ATL")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -4;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" AST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -4;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" EDT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -4;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" EST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -5;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" CDT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -5;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" CST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -6;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" MDT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -6;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" MST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -7;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" PDT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -7;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" PST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -8;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" AKDT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -8;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" ALA")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -9;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" AKST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -9;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" HADT")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -9;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" HAW")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -10;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" HAST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = -10;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" KST")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = 9;
                }
                else if ((timeZoneStringIndex = RFCString.IndexOf(" CET")) > 0)
                {
                    dateStringWithoutTimezone = RFCString.Remove(timeZoneStringIndex);
                    timeZoneConvertingValue = 1;

                }
                else
                {
                    dateStringWithoutTimezone = RFCString;
                }
            }
            try
            {
                // DateTime.Parse follows the current culture. Subtracting the offset turns the
                // zone's wall time into UTC: 10:00 with KST's 9 becomes 01:00, and 10:00 with
                // EST's -5 becomes 15:00.
                resultTime = DateTime.Parse(dateStringWithoutTimezone);
                resultTime = resultTime.Subtract(TimeSpan.FromHours(timeZoneConvertingValue));
            }
            catch (Exception)
            {
                // The retry drops the first five characters, the length of a weekday prefix such
                // as "Tue, ", so a date whose weekday text blocks parsing is read from the day,
                // month and time that remain.
                dateStringWithoutTimezone = dateStringWithoutTimezone.Substring(5);
                if (!DateTime.TryParse(dateStringWithoutTimezone, out resultTime))
                {
                    return DateTime.MinValue;
                }
                resultTime = resultTime.Subtract(TimeSpan.FromHours(timeZoneConvertingValue));
            }
            return resultTime;
        }

        /// <summary>
        /// ToUniversalTime treats an Unspecified Kind as local time. The "r" pattern then prints
        /// RFC 1123 text ending in GMT without converting anything itself, so the conversion must
        /// come first.
        /// </summary>
        public static string GetGMTStringFromLocalDateTime(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString("r");
        }

        #region Helper function
        public string ConvertAvailableFileName(string orgFileName)
        {
            // filter possible chars
            string convertedFileName = orgFileName;

            convertedFileName = convertedFileName.Replace("http://", "");
            convertedFileName = convertedFileName.Replace('/', '_');
            convertedFileName = convertedFileName.Replace(':', '_');
            convertedFileName = convertedFileName.Replace('*', '_');
            convertedFileName = convertedFileName.Replace('?', '_');
            convertedFileName = convertedFileName.Replace('"', '_');
            convertedFileName = convertedFileName.Replace('\\', '_');
            convertedFileName = convertedFileName.Replace('<', '_');
            convertedFileName = convertedFileName.Replace('>', '_');
            convertedFileName = convertedFileName.Replace('|', '_');
            convertedFileName = convertedFileName.Replace('\r', '_');
            convertedFileName = convertedFileName.Replace('\n', '_');
            foreach (var invalidPathChar in Path.InvalidPathChars)
            {
                convertedFileName = convertedFileName.Replace(invalidPathChar, '_');
            }
            return convertedFileName;
        }
        #endregion

        #endregion
        #endregion
    }

    /// <summary>
    /// The constructor gives each episode a MediaInfo as Media, and Init's cast to MediaInfo relies
    /// on that.
    /// </summary>
    public class EpisodeInfo : PodcastEpisode
    {
        #region constants
        /// <summary>
        /// Column names read by ConvertFromDBRow. The same row is also read through literal names
        /// such as ChannelURL, Keywords, Link and Rating.
        /// </summary>
        public const string EpisodeStatusColumnName = "Status";
        public const string EpisodeProgressColumnName = "DownloadPercentage";
        public const string EpisodeTitleColumnName = "Title";
        public const string EpisodeGuidColumnName = "Guid";
        public const string EpisodePostGuidColumnName = "PostGuid";
        public const string EpisodeSubTitle = "SubTitle";
        public const string EpisodeSummary = "Summary";
        public const string EpisodeDescription = "Description";
        public const string EpisodeAuthorColumnName = "Author";
        public const string EpisodePublishDateColumnName = "PublishDate";
        public const string EpisodeSortPublishDateColumnName = "PublishDateFormat";
        public const string EpisodeIsLastPlayedContinue = "IsLastPlayedContinue";
        public const string EpisodeLastPlayedContinueTime = "LastPlayedContinueTime";
        #endregion
        #region interface methods
        public EpisodeInfo()
            : base()
        {
            Media = new MediaInfo();
            // New episodes start as NotDownloaded; ConvertFromDBRow replaces this with the stored
            // status.
            Status = PodcastPostItemStatus.NotDownloaded;
        }
        /// <summary>
        /// Init episode item from xml string info.
        /// </summary>
        /// <param name="rootNode"></param>
        /// <returns></returns>
        public bool Init(XmlNode rootNode)
        {
            // Fills the episode from one item element and returns true only if the item has an
            // enclosure child; every other field is optional. Repeated elements overwrite earlier
            // ones, so the last enclosure or author wins.
            bool success = false;
            for (int i = 0; i < rootNode.ChildNodes.Count; ++i)
            {
                switch (rootNode.ChildNodes[i].Name)
                {
                    case "title":
                        Title = rootNode.ChildNodes[i].InnerText;
                        break;
                    case "itunes:subtitle":
                        SubTitle = rootNode.ChildNodes[i].InnerText;
                        break;
                    case "description":
                        Description = rootNode.ChildNodes[i].InnerText;
                        break;
                    case "itunes:summary":
                        // itunes:summary is a fallback: it is used only when no description has
                        // been read yet, and a description that follows it still overwrites it.
                        // The continue moves on to the next child.
                        if (string.IsNullOrEmpty(Description) == false) continue;
                        Description = rootNode.ChildNodes[i].InnerText;
                        break;
                    case "link":
                        Link = rootNode.ChildNodes[i].InnerText;
                        break;
                    case "itunes:author":
                    case "author":
                        Author = rootNode.ChildNodes[i].InnerText;
                        break;
                    case "pubDate":
                        // An unparseable pubDate leaves PublishDate at DateTime.MinValue.
                        PublishDate = ChannelInfo.GetLocalDateTimeFromRFCString(rootNode.ChildNodes[i].InnerText);
                        break;
                    case "guid":
                        Guid = rootNode.ChildNodes[i].InnerText;
                        break;
                    case "enclosure": // parse Media info
                        // A missing url attribute makes the Value access throw out of Init, while
                        // an empty one stores an empty URL. Length is reset to 0 rather than read
                        // from the enclosure.
                        if (!string.IsNullOrEmpty(rootNode.ChildNodes[i].Attributes["url"].Value))
                        {
                            Media.URL = rootNode.ChildNodes[i].Attributes["url"].Value.Trim();
                        }
                        else
                        {
                            Media.URL = string.Empty;
                        }
                        Media.Length = 0;
                        // SetMediaTypeString receives the trimmed URL so that it can use the file
                        // extension; a missing type attribute is passed as null.
                        if (rootNode.ChildNodes[i].Attributes["type"] != null)
                        {
                            (Media as MediaInfo).SetMediaTypeString(rootNode.ChildNodes[i].Attributes["type"].Value, Media.URL);
                        }
                        else
                        {
                            (Media as MediaInfo).SetMediaTypeString(null, Media.URL);
                        }
                        success = true;
                        break;
                }
            }
            // Strips HTML from whichever of description or itunes:summary was kept.
            if (string.IsNullOrEmpty(Description) == false)
            {
                Description = ChannelInfo.RemoveHTMLElement(Description);
            }
            if (success == false) return false;
            return true;
        }
        /// <summary>
        /// Copies the channel's URL, title and category. It then builds PostGuid as the channel URL
        /// followed by the first available of Guid, Media.URL and Link: channel URL feedA with guid
        /// ep1 gives feedAep1. Media receives the same key.
        /// </summary>
        public void UpdateChannelData(ChannelInfo parent)
        {
            ChannelURL = parent.ChannelURL;
            ChannelTitle = parent.Title;
            Category = parent.Category;
            PostGuid = string.Empty;

            if (ChannelURL != null)
            {
                PostGuid += ChannelURL;
            }
            if (string.IsNullOrEmpty(Guid) == false)
            {
                PostGuid += Guid;
            }
            else if ((Media != null) && (Media.URL != null))
            {
                PostGuid += Media.URL;
            }
            else if (Link != null)
            {
                PostGuid += Link;
            }
            Media.PostGuid = PostGuid;
        }
        /// <summary>
        /// Rebuilds the episode from a stored row. Any read or conversion error returns false, and
        /// fields set before the failure keep their new values.
        /// </summary>
        public bool ConvertFromDBRow(DataRow episodeRow)
        {
            try
            {
                Guid = episodeRow[EpisodeGuidColumnName] as string;
                ChannelURL = episodeRow["ChannelURL"] as string;
                Title = episodeRow[EpisodeTitleColumnName] as string;
                Description = episodeRow[EpisodeDescription] as string;
                Author = episodeRow[EpisodeAuthorColumnName] as string;
                Summary = episodeRow[EpisodeSummary] as string;
                KeyWords = episodeRow["Keywords"] as string;
                Link = episodeRow["Link"] as string;
                // The text columns read through "as string" become null for DBNull. Rating must
                // hold a non-null Int64, and PublishDate and Status must be parseable text;
                // otherwise the cast or parse throws and the method returns false.
                Rating = (int)((long)episodeRow["Rating"]);
                PublishDate = DateTime.Parse(episodeRow[EpisodePublishDateColumnName] as string);
                Status = (PodcastPostItemStatus)Enum.Parse(typeof(PodcastPostItemStatus), (episodeRow[EpisodeStatusColumnName] as string));
                PostGuid = episodeRow[EpisodePostGuidColumnName] as string;

                // Fill Parent info.
                DataRow parentRow = episodeRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                // The channel row found through the episode-channel relation overrides the
                // ChannelURL read from the episode row and supplies the title and category.
                if (parentRow != null)
                {
                    ChannelURL = parentRow["ChannelURL"] as string;
                    ChannelTitle = parentRow[EpisodeTitleColumnName] as string;
                    Category = parentRow["Category"] as string;
                }

                // Fill Child info.
                DataRow[] mediaRow = episodeRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                // Only the first media row is used. With none, Media keeps the MediaInfo from the
                // constructor. Otherwise Media is replaced by the new MediaInfo whatever its
                // ConvertFromDBRow returns.
                if (mediaRow != null)
                {
                    if (mediaRow.Length > 0)
                    {
                        MediaInfo mediaInfo = new MediaInfo();
                        mediaInfo.ConvertFromDBRow(mediaRow[0]);
                        Media = mediaInfo;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
    }

    public class MediaInfo : PodcastMedia
    {
        #region constants
        public const string MediaURLColumnName = "Url";
        public const string MediaFilePathColumnName = "FilePath";
        public const string MediaFileLengthColumnName = "Length";
        public const string MediaTypeColumnName = "Type";
        public const string MediaDRMTypeColumnName = "DRMProperty";
        public const string MediaDetailTypeColumnName = "DetailMediaType";
        public const string MediaDurationColumnName = "Duration";
        public const string MediaDownloadDateColumnName = "DownloadDate";
        public const string MediaLastPlayDateColumnName = "LastPlayDate";
        #endregion
        #region interface methods

        /// <summary>
        /// Picks a MIME type, letting the format known for the URL's extension override a type
        /// attribute of the wrong kind. For a podcast-only format such as .mp3, a null attribute or
        /// video/mp4 gives audio/mpeg, and "mpeg" becomes audio/mpeg. An attribute of audio/mpeg
        /// falls through every branch and is kept. Video formats mirror this. With no extension or
        /// an unknown format, the attribute is stored as given, even null.
        /// </summary>
        public void SetMediaTypeString(string typeAttribute, string mediaUrl)
        {
            if (Path.HasExtension(mediaUrl))
            {
                IFileFormatInfo fmInfo = PodcasterMainVM.FormatManager.GetFileFormatInfo(mediaUrl);
                if (fmInfo != null)
                {
                    EMediaType mediaType = fmInfo.MediaType;

                    if ((mediaType & EMediaType.ET_POSITIVELY_PODCAST) > 0)
                    {
                        if (typeAttribute == null || typeAttribute.Contains("video"))
                        {
                            Type = "audio/mpeg";
                            return;
                        }
                    }
                    if ((mediaType & EMediaType.ET_POSITIVELY_VIDEO) > 0)
                    {
                        if (typeAttribute == null || typeAttribute.Contains("audio"))
                        {
                            Type = "video/mpeg";
                            return;
                        }
                    }
                    if ((mediaType & EMediaType.ET_POSITIVELY_PODCAST) > 0 && typeAttribute != null && !typeAttribute.Contains("audio"))
                    {
                        Type = "audio/" + typeAttribute;
                        return;
                    }
                    else if ((mediaType & EMediaType.ET_POSITIVELY_VIDEO) > 0 && typeAttribute != null && !typeAttribute.Contains("video"))
                    {
                        Type = "video/" + typeAttribute;
                        return;
                    }
                }
            }

            Type = typeAttribute;
        }
        /// <summary>
        /// Loads stored media fields; returns false for deleted or detached rows and for any read
        /// or cast failure.
        /// </summary>
        public bool ConvertFromDBRow(DataRow mediaRow)
        {
            try
            {
                #region Event Handling
                // Reading a Deleted row's current values throws, so such rows are turned away
                // before any column is accessed.
                if (mediaRow.RowState == DataRowState.Deleted ||
                   mediaRow.RowState == DataRowState.Detached)
                    return false;
                #endregion

                // These four columns must hold Int64 values, and a DBNull cell makes the cast
                // throw and the method return false. Duration is stored as whole seconds.
                if (mediaRow["PostNID"] != null) PostNID = (int)((long)mediaRow["PostNID"]);
                if (mediaRow["BitRate"] != null) BitRate = (int)((long)mediaRow["BitRate"]);
                if (mediaRow["SamplingRate"] != null) SamplingRate = (int)((long)mediaRow["SamplingRate"]);
                if (mediaRow[MediaDurationColumnName] != null) Duration = TimeSpan.FromSeconds((long)mediaRow[MediaDurationColumnName]);

                #region DetailMediaType, DrmProperty
                try
                {
                    // A failed DetailMediaType parse also skips the DrmProperty parse.
                    DetailMediaType = (EMediaType)Enum.Parse(typeof(EMediaType), mediaRow[MediaDetailTypeColumnName] as string);
                    DrmProperty = (EMediaProperty)Enum.Parse(typeof(EMediaProperty), mediaRow[MediaDRMTypeColumnName] as string);
                }
                catch
                {
                    // Prevent to crash if enum value was changed.
                    // In this case, default value ( 0 ) should be used
                }
                #endregion

                #region Length
                long length = 0;
                // Length is stored as text; null or non-numeric text leaves Length unchanged.
                if (Int64.TryParse(mediaRow[MediaFileLengthColumnName] as string, out length))
                    Length = length;
                #endregion

                #region DetailMediaTypeString
                DetailMediaTypeString = mediaRow["DetailMediaTypeString"] as string;
                #endregion

                URL = mediaRow[MediaURLColumnName] as string;
                Type = mediaRow[MediaTypeColumnName] as string;
                FilePath = mediaRow[MediaFilePathColumnName] as string;
                AudioCodec = mediaRow["AudioCodec"] as string;
                VideoCodec = mediaRow["VideoCodec"] as string;
                PostGuid = mediaRow["PostGuid"] as string;

                // TryParse overwrites dateTime even when it fails, so the DateTime.Now start value
                // is never assigned. Each date changes only when its own text parses.
                DateTime dateTime = DateTime.Now;
                if (DateTime.TryParse(mediaRow[MediaDownloadDateColumnName] as string, out dateTime))
                    DownloadDate = dateTime;
                if (DateTime.TryParse(mediaRow[MediaLastPlayDateColumnName] as string, out dateTime))
                    LastPlayDate = dateTime;
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
