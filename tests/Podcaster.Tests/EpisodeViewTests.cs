/*
 * Loads one channel with two episodes and checks that the static episode view factory sorts and
 * filters the views it hands out, caches one view per channel row, and expands the channel when a
 * filter leaves a match.
 */
using System;
using System.Data;
using System.Linq;
using Evvinor.Core;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.Podcaster.ViewModel;
using Xunit;

namespace Podcaster.Tests
{
    public class EpisodeViewTests
    {
        [Fact]
        public void TheListsEpisodeViewsFollowTheSearchAndTheDateSort()
        {
            PluginHost host = new PluginHost(System.IO.Path.GetTempPath(), "GB", null);
            host.PodcastDB.UpdateChannelData(new PodcastChannel { ChannelURL = "http://feeds.invalid/a", Title = "A", ChannelState = ChannelStatus.Normal });
            foreach (string title in new[] { "Alpha", "Beta" })
            {
                host.PodcastDB.UpdateEpisodeData(new PodcastEpisode
                {
                    ChannelURL = "http://feeds.invalid/a",
                    PostGuid = title,
                    Title = title,
                    PublishDate = title == "Alpha" ? new DateTime(2014, 1, 1) : new DateTime(2015, 1, 1),
                    Media = new PodcastMedia { URL = "http://media.invalid/" + title, Type = "audio/mpeg" },
                });
            }

            DataRowView channel = host.PodcastDB.ChannelsTable.DefaultView[0];
            try
            {
                // The sort is set before the view is created, so the new view must pick it up.
                EpisodeDataRowViewFactory.Sort("PublishDateFormat DESC");
                DataView episodes = EpisodeDataRowViewFactory.GetEpisodeView(channel);
                Assert.Equal("Beta", episodes[0]["Title"]);
                Assert.Same(episodes, EpisodeDataRowViewFactory.GetCreatedView(channel.Row));

                // The filter is applied after the view exists, so the cached view must be updated
                // in place; only "Alpha" contains "lph".
                EpisodeDataRowViewFactory.Filter("Title LIKE '%lph%' OR Description LIKE '%lph%' OR SubTitle LIKE '%lph%'");
                Assert.Equal("Alpha", Assert.Single(episodes.Cast<DataRowView>())["Title"]);
                Assert.Equal(true, channel["IsExpanded"]);
            }
            finally
            {
                // The factory's state is static, so it is cleared for any later test.
                EpisodeDataRowViewFactory.Filter(string.Empty);
                EpisodeDataRowViewFactory.Sort(string.Empty);
                EpisodeDataRowViewFactory.RemoveAll();
            }
        }
    }
}
