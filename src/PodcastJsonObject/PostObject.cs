namespace Evvinor.Plugin.Podcaster.PodcastJsonObject
{
    /// <summary>
    /// An episode's full metadata, carried to a device with its entry in the podcast XML.
    /// </summary>
    public class PostObject
    {
        public string ChannelTitle { get; set; }

        public string ChannelURL { get; set; }

        public string Author { get; set; }

        public string Url { get; set; }

        public string Length { get; set; }

        public string Title { get; set; }

        public string Type { get; set; }

        public string Guid { get; set; }

        public string PostGuid { get; set; }

        public string FilePath { get; set; }
    }
}
