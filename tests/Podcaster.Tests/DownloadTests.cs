/*
 * Downloads episodes from a local test server through the download manager and checks the results:
 * the file lands in a folder named after the channel, named after the episode title and the
 * download day. A second episode with the same title gets a "_001" suffix and waits in the queue,
 * and cancelling it marks it failed and drops the job. An untitled episode is named from its media
 * URL. A capturing synchronization context stands in for the dispatcher, so the test decides which
 * posted callbacks run.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Evvinor.Core;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.ViewModel;
using Xunit;

namespace Podcaster.Tests
{
    /// <summary>
    /// The download manager's completion handler reaches WPF (it starts the next job on the
    /// dispatcher), so its posted callbacks are caught here: progress callbacks are run, the
    /// completion is only awaited.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// 70000 bytes of a repeating 0 to 255 pattern, so a short, padded or reordered copy fails
        /// the byte comparison.
        /// </summary>
        private static readonly byte[] Media = Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray();

        [Fact]
        public void AnEpisodeIsDownloadedUnderItsChannelFolderAndAQueuedOneIsCancelled()
        {
            TestHome.Use();
            // A fresh folder on each run, so an earlier file cannot force a numbered suffix on the
            // first download.
            string root = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));
            PluginHost host = new PluginHost(root, "GB", null);
            using (TestServer server = new TestServer(request => Media))
            {
                // Both episodes share a title, which makes the second file name collide with the
                // first; the braces check that titles reach the path literally.
                DataRow first = AddEpisode(host, "g1", "Episode {1}", server.Url + "one.mp3");
                DataRow second = AddEpisode(host, "g2", "Episode {1}", server.Url + "two.mp3");
                SynchronizationContext previous = SynchronizationContext.Current;
                CapturingContext context = new CapturingContext();
                // Installed before any download starts, so the callbacks the download posts are
                // caught here and not run elsewhere.
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    PobcastDownloadManager manager = new PobcastDownloadManager(host.EvvinorLogger, host.ProgressManager);
                    MediaInfo completed = new MediaInfo();

                    Assert.Equal(MediaDownloadResult.None, manager.RequestDownloadMedia(first.GetChildRows("MediaInEpisode")[0], root, (media, from) => { }, JobFrom.PC));
                    Assert.Equal("Downloading", first["Status"]);
                    Assert.Equal("Downloading", first.GetParentRow("EpisodeInChannel")["Status"]);
                    // Runs progress posts and stops at the completion post without running it, so
                    // the handler that would start the next job never runs.
                    context.RunUntilCompleted();

                    string date = DateTime.Now.ToString("yyyy_MM_dd");
                    string file = Path.Combine(root, "Show {1}", "Episode {1} (" + date + ").mp3");
                    Assert.Equal(Media, File.ReadAllBytes(file));
                    Assert.Equal(100, first["DownloadPercentage"]);

                    Assert.Equal(MediaDownloadResult.None, manager.RequestDownloadMedia(second.GetChildRows("MediaInEpisode")[0], root, (media, from) => completed = media, JobFrom.PC));
                    // With the first job's completion never run, the second request is left
                    // waiting rather than started.
                    Assert.Equal("WaitForDownloading", second["Status"]);
                    DownloadMediaJob queued = ((ProgressManager)host.ProgressManager).Tasks.OfType<DownloadMediaJob>().Last();
                    // Backslashes are turned into the local separator so the comparison holds on
                    // any platform.
                    Assert.Equal(Path.Combine(root, "Show {1}", "Episode {1} (" + date + ")_001.mp3"), queued.DownloadPath.Replace('\\', Path.DirectorySeparatorChar));

                    // Cancelling the queued job must fail its row, skip its completion callback
                    // and remove it from the task list.
                    manager.RequestCancelMedia(second.GetChildRows("MediaInEpisode")[0]);
                    Assert.Equal("DownloadFail", second["Status"]);
                    Assert.Null(completed);
                    Assert.DoesNotContain(queued, ((ProgressManager)host.ProgressManager).Tasks);

                    // Title empty: the name comes from the URL, "get?file=a.b.mp3" becoming
                    // "get_file=a.b (date).mp3", with the "?" turned into "_" and ".mp3" kept. The
                    // job is only built, never run.
                    DataRow untitled = AddEpisode(host, "g3", string.Empty, server.Url + "get?file=a.b.mp3");
                    DownloadMediaJob named = new DownloadMediaJob(untitled.GetChildRows("MediaInEpisode")[0], root, (media, from) => { }, JobFrom.PC);
                    Assert.Equal("get_file=a.b (" + date + ").mp3", Path.GetFileName(named.DownloadPath.Replace('\\', Path.DirectorySeparatorChar)));
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }
            }
        }

        /// <summary>
        /// Adds a channel and one not-yet-downloaded episode to the host's database and returns the
        /// episode's row, whose child media row the download calls take.
        /// </summary>
        internal static DataRow AddEpisode(PluginHost host, string guid, string title, string url)
        {
            host.PodcastDB.UpdateChannelData(new PodcastChannel { ChannelURL = "http://feeds.invalid/show", Title = "Show {1}", ChannelState = ChannelStatus.Normal });
            host.PodcastDB.UpdateEpisodeData(new PodcastEpisode
            {
                PostGuid = guid,
                ChannelURL = "http://feeds.invalid/show",
                Title = title,
                PublishDate = new DateTime(2014, 6, 10),
                Status = PodcastPostItemStatus.NotDownloaded,
                Media = new PodcastMedia { URL = url, Type = "audio/mpeg" },
            });
            return host.PodcastDB.GetPostRow(guid);
        }

        /// <summary>
        /// Keeps what a web client posts back, so the test decides what runs.
        /// </summary>
        private sealed class CapturingContext : SynchronizationContext
        {
            /// <summary>
            /// A blocking collection lets the test thread wait for posts made on the web client's
            /// threads.
            /// </summary>
            private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> _posts = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _posts.Add(Tuple.Create(d, state));
            }

            public void RunUntilCompleted()
            {
                Tuple<SendOrPostCallback, object> post;
                // Each wait is limited to 20 seconds; if no post arrives in that time the download
                // is reported as not completed.
                while (_posts.TryTake(out post, 20000))
                {
                    // The completion post is the one carrying AsyncCompletedEventArgs; its Error
                    // is checked, then it is left unrun.
                    if (post.Item2 is AsyncCompletedEventArgs)
                    {
                        Assert.Null(((AsyncCompletedEventArgs)post.Item2).Error);
                        return;
                    }

                    post.Item1(post.Item2);
                }

                throw new TimeoutException("The download did not complete.");
            }
        }
    }
}
