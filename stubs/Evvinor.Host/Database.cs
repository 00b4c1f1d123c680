// Stands in for the host program: the podcast database's tables, relations and column names.
using System.Collections.Generic;
using System.Data;
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Interface.Database
{
    public enum PodcastRELATIONTYPE
    {
        /// <summary>
        /// Channel (parent) to its episodes.
        /// </summary>
        EPISODE_CHANNEL,

        /// <summary>
        /// Episode (parent) to its media file.
        /// </summary>
        POST_MEDIA
    }

    public class PodcastRelationInfo
    {
        public PodcastRelationInfo(string relationName, string parentTable, string parentColumn, string childTable, string childColumn)
        {
            RelationName = relationName;
            ParentTable = parentTable;
            ParentColummn = parentColumn;
            ChildTable = childTable;
            ChildColumn = childColumn;
        }

        public string RelationName { get; private set; }
        public string ParentTable { get; private set; }
        public string ParentColummn { get; private set; }
        public string ChildTable { get; private set; }
        public string ChildColumn { get; private set; }
    }

    public static class PodcastTableRelation
    {
        public static readonly Dictionary<PodcastRELATIONTYPE, PodcastRelationInfo> RelationColumnName =
            new Dictionary<PodcastRELATIONTYPE, PodcastRelationInfo>
            {
                { PodcastRELATIONTYPE.EPISODE_CHANNEL, new PodcastRelationInfo("EpisodeInChannel", PodcastChannels.TABLE_NAME, PodcastChannels.ChannelURL, PodcastPosts.TABLE_NAME, PodcastPosts.ChannelURL) },
                { PodcastRELATIONTYPE.POST_MEDIA, new PodcastRelationInfo("MediaInEpisode", PodcastPosts.TABLE_NAME, PodcastPosts.PostGuid, PodcastMedias.TABLE_NAME, PodcastMedias.PostGuid) },
            };
    }

    public static class PodcastChannels
    {
        public const string TABLE_NAME = "PodcastChannels";
        public const string ChannelURL = "ChannelURL";
        public const string Title = "Title";
        public const string LastBuildDateFormat = "LastBuildDateFormat";
    }

    public static class PodcastPosts
    {
        public const string TABLE_NAME = "PodcastPosts";
        public const string ChannelURL = "ChannelURL";
        public const string PostGuid = "PostGuid";
        public const string Title = "Title";
        public const string Status = "Status";
        public const string LastPlayDate = "LastPlayDate";
        public const string IsLastPlayedContinue = "IsLastPlayedContinue";
        public const string LastPlayedContinueTime = "LastPlayedContinueTime";
    }

    public static class PodcastMedias
    {
        public const string TABLE_NAME = "PodcastMedias";
        public const string PostGuid = "PostGuid";
        public const string FilePath = "FilePath";
        public const string Type = "Type";
        public const string PlayStatus = "PlayStatus";
        public const string LastPlayDate = "LastPlayDate";
    }

    public static class EpisodePostRowAdapter
    {
        public const string FilePath = "FilePath";
        public const string PublishDateFormat = "PublishDateFormat";
        public const string ASC = "ASC";
        public const string DESC = "DESC";
    }

    public static class ChannelColumnName
    {
        public const string Title = "Title";
        public const string LocalImagePath = "LocalImagePath";
        public const string IsExpanded = "IsExpanded";
        public const string MaintainedPostCount = "MaintainedPostCount";
    }

    public static class PodcastPostItemColumnName
    {
        public const string Title = "Title";
        public const string SubTitle = "SubTitle";
        public const string Author = "Author";
        public const string PublishDate = "PublishDate";
        public const string PostGuid = "PostGuid";
        public const string Status = "Status";
    }

    public static class PodcastUserChannel
    {
        public const string COLUMN_NAME_ISPLAYENABLED = "IsPlayEnabled";
        public const string COLUMN_NAME_MAINTAINEDPOSTCOUNT = "MaintainedPostCount";
        public const string COLUMN_NAME_UNREADCOUNT = "UnreadCount";
    }

    public static class PodcastUserEpisode
    {
        public const string COLUMN_NAME_STATUS = "Status";
    }

    public interface IMediaDB
    {
        bool UpdateTable();

        bool UpdateTable(DataRow row);
    }

    /// <summary>
    /// The host's podcast database: the channel, post and media tables in one DataSet.
    /// </summary>
    public interface IPodcastDB : IMediaDB
    {
        DataTable ChannelsTable { get; }

        DataTable PostsTable { get; }

        DataTable MediasTable { get; }

        bool AddChannel(PodcastChannel channel);

        bool UpdateChannelData(PodcastChannel channel);

        bool UpdateEpisodeData(PodcastEpisode episode);

        bool UpdateMediaData(PodcastMedia media);

        bool UpdateChannelsTable();

        DataRow GetChannelRow(string channelURL);

        DataRow GetPostRow(string postGuid);

        bool IsExistPost(string postGuid);

        bool RemoveChannel(string channelURL);

        bool RemoveEpisode(string postGuid);

        bool RemoveEpisodes(List<string> postGuids);

        void MediaInitialize(DataRow mediaRow);

        bool AddItem(string filePath);
    }

    /// <summary>
    /// The host's database helper.
    /// </summary>
    public interface ICoreDBManager
    {
        /// <summary>
        /// Escapes a value for a DataTable filter "column = 'value'".
        /// </summary>
        string MakeArgumentForEqualStatement(string value);
    }
}
