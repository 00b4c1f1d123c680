// Stands in for the host program: its podcast database, here one in-memory DataSet with the
// channel, post and media tables, saved to an XML file when a path is given.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Evvinor.Interface.Database;
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Core
{
    public class PodcastDB : IPodcastDB
    {
        private readonly DataSet _dataSet = new DataSet("Podcast");
        private readonly string _filePath;

        /// <summary>
        /// With a file path the tables are read from it, when it exists, and UpdateTable writes
        /// them back; with null they live in memory only.
        /// </summary>
        public PodcastDB(string filePath)
        {
            _filePath = filePath;

            DataTable channels = _dataSet.Tables.Add(PodcastChannels.TABLE_NAME);
            AddColumns(channels, typeof(string), "ChannelURL", "Title", "Link", "Description", "Language", "Category", "ImageUrl",
                "LocalImagePath", "LastBuildDate", "LastUpdateDate", "Status", "PlayStatus");
            AddColumns(channels, typeof(bool), "SubscriptChannel", "UseDefaultSetting", "IsExpanded", "IsSelected",
                "IsExistNotUpdatedPostItem", "IsPlayEnabled");
            AddColumns(channels, typeof(long), "AutoDownloadPostCount", "MaintainedPostCount", "UnreadCount");
            channels.Columns.Add("ChannelImage", typeof(byte[]));
            channels.Columns.Add("LastBuildDateFormat", typeof(DateTime));
            channels.PrimaryKey = new[] { channels.Columns["ChannelURL"] };

            DataTable posts = _dataSet.Tables.Add(PodcastPosts.TABLE_NAME);
            AddColumns(posts, typeof(string), "PostGuid", "ChannelURL", "Guid", "Title", "SubTitle", "Description", "Summary",
                "Author", "Keywords", "Link", "Category", "PublishDate", "Status", "PlayStatus", "LastPlayedContinueTime",
                "Length", "EpisodeType", "DetailMediaType");
            AddColumns(posts, typeof(bool), "IsSelected", "IsLastPlayedContinue");
            AddColumns(posts, typeof(long), "Rating", "Duration");
            posts.Columns.Add("DownloadPercentage", typeof(int));
            posts.Columns.Add("PublishDateFormat", typeof(DateTime));
            posts.PrimaryKey = new[] { posts.Columns["PostGuid"] };

            DataTable medias = _dataSet.Tables.Add(PodcastMedias.TABLE_NAME);
            AddColumns(medias, typeof(string), "PostGuid", "Url", "Type", "Length", "FilePath", "DetailMediaType",
                "DetailMediaTypeString", "DRMProperty", "AudioCodec", "VideoCodec", "DownloadDate", "LastPlayDate");
            AddColumns(medias, typeof(long), "PostNID", "Duration", "BitRate", "SamplingRate");

            foreach (DataTable table in _dataSet.Tables)
            {
                DataColumn nid = table.Columns.Add("NID", typeof(long));
                nid.AutoIncrement = true;
                nid.AutoIncrementSeed = 1;
            }

            AddRelation(PodcastRELATIONTYPE.EPISODE_CHANNEL);
            AddRelation(PodcastRELATIONTYPE.POST_MEDIA);

            if (!string.IsNullOrEmpty(_filePath) && File.Exists(_filePath))
            {
                _dataSet.ReadXml(_filePath, XmlReadMode.IgnoreSchema);
                foreach (DataTable table in _dataSet.Tables)
                {
                    long max = 0;
                    foreach (DataRow row in table.Rows)
                    {
                        max = Math.Max(max, (long)row["NID"]);
                    }

                    table.Columns["NID"].AutoIncrementSeed = max + 1;
                }

                // A state that only a running refresh, download, player or selection holds goes
                // back to the state at rest.
                foreach (DataRow channel in channels.Rows)
                {
                    if (channel["Status"] as string == ChannelStatus.Connecting.ToString() || channel["Status"] as string == ChannelStatus.Downloading.ToString())
                        channel["Status"] = ChannelStatus.Normal.ToString();
                }

                foreach (DataRow post in posts.Rows)
                {
                    if (post["Status"] as string == PodcastPostItemStatus.Downloading.ToString() || post["Status"] as string == PodcastPostItemStatus.WaitForDownloading.ToString())
                        post["Status"] = PodcastPostItemStatus.NotDownloaded.ToString();
                }

                foreach (DataTable table in new[] { channels, posts })
                {
                    foreach (DataRow row in table.Rows)
                    {
                        if (row["PlayStatus"] as string == PostPlayStatus.Play.ToString() || row["PlayStatus"] as string == PostPlayStatus.PausePlay.ToString())
                            row["PlayStatus"] = PostPlayStatus.Default.ToString();
                        row["IsSelected"] = false;
                    }
                }

                _dataSet.AcceptChanges();
            }
        }

        public DataTable ChannelsTable
        {
            get { return _dataSet.Tables[PodcastChannels.TABLE_NAME]; }
        }

        public DataTable PostsTable
        {
            get { return _dataSet.Tables[PodcastPosts.TABLE_NAME]; }
        }

        public DataTable MediasTable
        {
            get { return _dataSet.Tables[PodcastMedias.TABLE_NAME]; }
        }

        public bool AddChannel(PodcastChannel channel)
        {
            if (channel == null || string.IsNullOrEmpty(channel.ChannelURL) || GetChannelRow(channel.ChannelURL) != null)
            {
                return false;
            }

            DataRow row = ChannelsTable.NewRow();
            row["ChannelURL"] = channel.ChannelURL;
            row["UseDefaultSetting"] = channel.UseDefaultSetting;
            row["AutoDownloadPostCount"] = (long)channel.AutoDownloadPostCount;
            row["LastUpdateDate"] = DateTime.MinValue.ToString("r");
            WriteChannel(row, channel);
            ChannelsTable.Rows.Add(row);
            return true;
        }

        /// <summary>
        /// Writes what the feed gave for the channel; the user's download settings stay. A
        /// channel read without failure is marked updated now.
        /// </summary>
        public bool UpdateChannelData(PodcastChannel channel)
        {
            if (channel == null || string.IsNullOrEmpty(channel.ChannelURL))
            {
                return false;
            }

            DataRow row = GetChannelRow(channel.ChannelURL);
            if (row == null)
            {
                return AddChannel(channel);
            }

            if (channel.ChannelState == ChannelStatus.Normal)
            {
                WriteChannel(row, channel);
                row["LastUpdateDate"] = DateTime.UtcNow.ToString("r");
            }
            else
            {
                // A feed that was not read gives only its address, title and state, so the
                // stored text, image and dates stay.
                row["Title"] = channel.Title;
                row["Status"] = channel.ChannelState.ToString();
                row["SubscriptChannel"] = channel.SubscriptChannel;
            }

            return true;
        }

        /// <summary>
        /// Adds the episode and its media row, or writes the feed's text into an episode already
        /// stored; a stored episode keeps its state.
        /// </summary>
        public bool UpdateEpisodeData(PodcastEpisode episode)
        {
            if (episode == null || string.IsNullOrEmpty(episode.PostGuid) || GetChannelRow(episode.ChannelURL) == null)
            {
                return false;
            }

            DataRow post = GetPostRow(episode.PostGuid);
            bool isNew = post == null;
            if (isNew)
            {
                post = PostsTable.NewRow();
                post["PostGuid"] = episode.PostGuid;
                post["Status"] = episode.Status.ToString();
                post["PlayStatus"] = PostPlayStatus.Default.ToString();
                post["DownloadPercentage"] = 0;
            }

            post["ChannelURL"] = episode.ChannelURL;
            post["Guid"] = episode.Guid;
            post["Title"] = episode.Title;
            post["SubTitle"] = episode.SubTitle;
            post["Description"] = episode.Description;
            post["Summary"] = episode.Summary;
            post["Author"] = episode.Author;
            post["Keywords"] = episode.KeyWords;
            post["Link"] = episode.Link;
            post["Category"] = episode.Category;
            post["Rating"] = (long)episode.Rating;
            post["PublishDate"] = episode.PublishDate.ToUniversalTime().ToString("r");
            post["PublishDateFormat"] = episode.PublishDate;
            if (episode.Media != null)
            {
                post["EpisodeType"] = episode.Media.Type;
            }

            if (isNew)
            {
                PostsTable.Rows.Add(post);
            }

            if (episode.Media != null && post.GetChildRows(MediaRelation).Length == 0)
            {
                DataRow media = MediasTable.NewRow();
                media["PostGuid"] = episode.PostGuid;
                media["PostNID"] = post["NID"];
                media["Url"] = episode.Media.URL;
                media["Type"] = episode.Media.Type;
                media["Length"] = episode.Media.Length.ToString();
                media["FilePath"] = string.Empty;
                MediasTable.Rows.Add(media);
            }

            return true;
        }

        /// <summary>
        /// Writes a downloaded file's details into its media row and its episode row.
        /// </summary>
        public bool UpdateMediaData(PodcastMedia media)
        {
            if (media == null)
            {
                return false;
            }

            DataRow post = GetPostRow(media.PostGuid);
            if (post == null)
            {
                return false;
            }

            DataRow[] rows = post.GetChildRows(MediaRelation);
            if (rows.Length == 0)
            {
                return false;
            }

            DataRow row = rows[0];
            row["FilePath"] = media.FilePath;
            row["Length"] = media.Length.ToString();
            row["Duration"] = (long)media.Duration.TotalSeconds;
            row["DetailMediaType"] = media.DetailMediaType.ToString();
            row["DetailMediaTypeString"] = media.DetailMediaTypeString;
            row["DRMProperty"] = media.DrmProperty.ToString();
            row["BitRate"] = (long)media.BitRate;
            row["SamplingRate"] = (long)media.SamplingRate;
            row["AudioCodec"] = media.AudioCodec;
            row["VideoCodec"] = media.VideoCodec;
            row["DownloadDate"] = media.DownloadDate.ToString();

            post["Duration"] = (long)media.Duration.TotalSeconds;
            post["Length"] = media.Length.ToString();
            post["DetailMediaType"] = media.DetailMediaType.ToString();
            return true;
        }

        public bool UpdateChannelsTable()
        {
            return UpdateTable();
        }

        public bool UpdateTable(DataRow row)
        {
            return UpdateTable();
        }

        /// <summary>
        /// Saves the tables to the file, when there is one.
        /// </summary>
        public bool UpdateTable()
        {
            if (string.IsNullOrEmpty(_filePath))
            {
                return true;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
                _dataSet.WriteXml(_filePath, XmlWriteMode.IgnoreSchema);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public DataRow GetChannelRow(string channelURL)
        {
            return channelURL == null ? null : ChannelsTable.Rows.Find(channelURL);
        }

        public DataRow GetPostRow(string postGuid)
        {
            return postGuid == null ? null : PostsTable.Rows.Find(postGuid);
        }

        public bool IsExistPost(string postGuid)
        {
            return GetPostRow(postGuid) != null;
        }

        /// <summary>
        /// Removes the channel with its episodes, their media rows and downloaded files.
        /// </summary>
        public bool RemoveChannel(string channelURL)
        {
            DataRow channel = GetChannelRow(channelURL);
            if (channel == null)
            {
                return false;
            }

            foreach (DataRow post in channel.GetChildRows(ChannelRelation))
            {
                RemovePost(post);
            }

            channel.Delete();
            _dataSet.AcceptChanges();
            return UpdateTable();
        }

        public bool RemoveEpisode(string postGuid)
        {
            return RemoveEpisodes(new List<string> { postGuid });
        }

        public bool RemoveEpisodes(List<string> postGuids)
        {
            bool removed = false;
            foreach (string postGuid in postGuids)
            {
                DataRow post = GetPostRow(postGuid);
                if (post != null)
                {
                    RemovePost(post);
                    removed = true;
                }
            }

            _dataSet.AcceptChanges();
            return removed && UpdateTable();
        }

        /// <summary>
        /// Forgets a media row's file, so its episode can be downloaded again.
        /// </summary>
        public void MediaInitialize(DataRow mediaRow)
        {
            mediaRow["FilePath"] = string.Empty;
            mediaRow["Length"] = "0";
            mediaRow["Duration"] = 0L;
            mediaRow["DownloadDate"] = string.Empty;
            mediaRow["LastPlayDate"] = string.Empty;

            DataRow post = mediaRow.GetParentRow(MediaRelation);
            if (post != null)
            {
                post["Status"] = PodcastPostItemStatus.NotDownloaded.ToString();
                post["PlayStatus"] = PostPlayStatus.Default.ToString();
                post["DownloadPercentage"] = 0;
            }
        }

        /// <summary>
        /// Stores a local audio file as a downloaded episode: of the channel its podcast tags
        /// name, or else of a channel for its folder.
        /// </summary>
        public bool AddItem(string filePath)
        {
            Evvinor.Common.Metadata.MusicInfo info = new Evvinor.Common.Metadata.MusicInfo(filePath);
            using (Evvinor.Common.Metadata.MP3FileInfo reader = new Evvinor.Common.Metadata.MP3FileInfo())
            {
                if (!reader.GetFileInfo(ref info))
                {
                    return false;
                }
            }

            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            string channelURL = string.IsNullOrEmpty(info.ITunesPodcastURL) ? new Uri(folder).AbsoluteUri : info.ITunesPodcastURL;
            if (GetChannelRow(channelURL) == null)
            {
                AddChannel(new PodcastChannel
                {
                    ChannelURL = channelURL,
                    Title = string.IsNullOrEmpty(info.Album) ? Path.GetFileName(folder) : info.Album,
                    ChannelState = ChannelStatus.Normal,
                    UseDefaultSetting = true,
                    AutoDownloadPostCount = 1,
                    LastBuildDate = DateTime.Now,
                });
            }

            string episodeURL = string.IsNullOrEmpty(info.EpisodeDownloadURL) ? new Uri(Path.GetFullPath(filePath)).AbsoluteUri : info.EpisodeDownloadURL;
            PodcastEpisode episode = new PodcastEpisode
            {
                ChannelURL = channelURL,
                PostGuid = channelURL + episodeURL,
                Title = Path.GetFileNameWithoutExtension(filePath),
                PublishDate = File.GetLastWriteTime(filePath),
                Status = PodcastPostItemStatus.New,
                Media = new PodcastMedia { URL = episodeURL, Type = "audio/" + Path.GetExtension(filePath).TrimStart('.').ToLowerInvariant() },
            };
            if (IsExistPost(episode.PostGuid) || !UpdateEpisodeData(episode))
            {
                return false;
            }

            episode.Media.PostGuid = episode.PostGuid;
            episode.Media.FilePath = Path.GetFullPath(filePath);
            episode.Media.Length = info.FileSize;
            episode.Media.Duration = TimeSpan.FromSeconds(info.PlayLength);
            episode.Media.DownloadDate = DateTime.Now;
            return UpdateMediaData(episode.Media) && UpdateTable();
        }

        private static string ChannelRelation
        {
            get { return PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName; }
        }

        private static string MediaRelation
        {
            get { return PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName; }
        }

        private static void AddColumns(DataTable table, Type type, params string[] names)
        {
            foreach (string name in names)
            {
                DataColumn column = table.Columns.Add(name, type);
                if (type == typeof(bool))
                    column.DefaultValue = false;
                else if (type == typeof(long))
                    column.DefaultValue = 0L;
                else
                    column.DefaultValue = string.Empty;
            }
        }

        private void AddRelation(PodcastRELATIONTYPE type)
        {
            PodcastRelationInfo info = PodcastTableRelation.RelationColumnName[type];
            _dataSet.Relations.Add(info.RelationName,
                _dataSet.Tables[info.ParentTable].Columns[info.ParentColummn],
                _dataSet.Tables[info.ChildTable].Columns[info.ChildColumn]);
        }

        private static void WriteChannel(DataRow row, PodcastChannel channel)
        {
            row["Title"] = channel.Title;
            row["Link"] = channel.Link;
            row["Description"] = channel.Description;
            row["Language"] = channel.Language;
            row["Category"] = channel.Category;
            row["ImageUrl"] = channel.ImageUrl;
            row["LocalImagePath"] = channel.LocalImagePath;
            row["ChannelImage"] = (object)channel.ThumbnailImage ?? DBNull.Value;
            row["LastBuildDate"] = channel.LastBuildDate.ToUniversalTime().ToString("r");
            row["LastBuildDateFormat"] = channel.LastBuildDate;
            row["Status"] = channel.ChannelState.ToString();
            row["SubscriptChannel"] = channel.SubscriptChannel;
        }

        private static void RemovePost(DataRow post)
        {
            foreach (DataRow media in post.GetChildRows(MediaRelation))
            {
                string filePath = media["FilePath"] as string;
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                media.Delete();
            }

            post.Delete();
        }
    }
}
