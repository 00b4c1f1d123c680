/*
 * Covers what of the feed path runs without WPF: reading RSS publication dates in several forms,
 * fetching a feed over HTTP from a local test server, and fetching a protected feed with a login
 * kept in CredManager. The private ReadRemoteRSS is reached through reflection, and TestServer
 * answers each request from a handler supplied by the test.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Evvinor.Core;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Util;
using Xunit;

namespace Podcaster.Tests
{
    /// <summary>
    /// ChannelInfo.Init and the feed manager's Request reach WPF (the cover image fallback, the
    /// format manager on the view model, the WinINet check), so under Mono the feed is followed
    /// through what runs without it: the publication dates and the HTTP fetch.
    /// </summary>
    public class FeedTests
    {
        /// <summary>
        /// Each expected value is the input time in UTC: 04:00 at +0900 is 19:00 the day before,
        /// 10:00 HAST (ten hours behind) is 20:00, a missing zone is left as is, and unreadable
        /// text gives DateTime.MinValue.
        /// </summary>
        [Theory]
        [InlineData("Tue, 10 Jun 2014 04:00:00 +0900", "2014-06-09 19:00")]
        [InlineData("Wed, 11 Jun 2014 10:00:00 +0530", "2014-06-11 04:30")]
        [InlineData("Thu, 12 Jun 2014 10:00:00 HAST", "2014-06-12 20:00")]
        [InlineData("Sat, 14 Jun 2014 10:00:00 UTC", "2014-06-14 10:00")]
        [InlineData("Sat, 14 Jun 2014 10:00:00", "2014-06-14 10:00")]
        [InlineData("Xxx, 99 Foo 2014", "0001-01-01 00:00")]
        public void PublicationDatesAreReadInEachForm(string pubDate, string expected)
        {
            Assert.Equal(expected, ChannelInfo.GetLocalDateTimeFromRFCString(pubDate).ToString("yyyy-MM-dd HH:mm"));
        }

        [Fact]
        public void TheFeedIsFetchedFromItsAddress()
        {
            using (TestServer server = new TestServer(request => "<rss><channel><title>T</title></channel></rss>"))
            {
                string data = null;
                Assert.Equal(FeedFailReason.None, ReadRemoteRSS(server.Url + "feed.xml", ref data));
                Assert.Equal("<rss><channel><title>T</title></channel></rss>", data);
                // LastPath confirms the request went to the feed's own path.
                Assert.Equal("/feed.xml", server.LastPath);
            }
        }

        [Fact]
        public void AProtectedFeedIsFetchedWithTheKeptLoginWhichOnlyARefusalDrops()
        {
            TestHome.Use();
            string login = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("alice:secret"));
            bool serverFails = false;
            using (TestServer server = new TestServer(context =>
            {
                // Anything but the exact Basic header for alice:secret is refused with 401 and a
                // Basic challenge, so the fetch succeeds only if the kept login is sent.
                if (context.Request.Headers["Authorization"] != login)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"feeds\"");
                    return string.Empty;
                }

                context.Response.StatusCode = serverFails ? 500 : 200;
                return "<rss><channel><title>Private</title></channel></rss>";
            }))
            {
                // The login is kept under the server's root address while the feed sits below it.
                CredManager.Instance.SetCredInfo(server.Url, "alice", "secret");
                string data = null;
                Assert.Equal(FeedFailReason.None, ReadRemoteRSS(server.Url + "private.xml", ref data));
                Assert.Equal("<rss><channel><title>Private</title></channel></rss>", data);

                // A server error after a good login must report NetworkFail and leave the kept
                // login in place.
                serverFails = true;
                Assert.Equal(FeedFailReason.NetworkFail, ReadRemoteRSS(server.Url + "private.xml", ref data));
                Assert.NotNull(CredManager.Instance.GetCredInfo(server.Url));
                // The login store is process-wide, so the login is removed for later tests.
                CredManager.Instance.RemoveCred(server.Url);
            }
        }

        /// <summary>
        /// Builds a new host and feed manager per call and invokes the private ReadRemoteRSS by
        /// reflection; the by-ref data argument is written back into the argument array, so it is
        /// copied out from there.
        /// </summary>
        internal static FeedFailReason ReadRemoteRSS(string url, ref string data)
        {
            TestHome.Use();
            PluginHost host = new PluginHost(Path.GetTempPath(), "GB", null);
            PodcastFeedManager manager = new PodcastFeedManager(host.EvvinorLogger, host.ProgressManager);
            object[] arguments = { url, data };
            FeedFailReason result = (FeedFailReason)typeof(PodcastFeedManager)
                .GetMethod("ReadRemoteRSS", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(manager, arguments);
            data = (string)arguments[1];
            return result;
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 answering each request with what the handler returns; a
    /// handler that sets the status code answers with that status instead.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerContext, object> _handler;
        private readonly Thread _thread;

        public TestServer(Func<HttpListenerContext, object> handler)
        {
            _handler = handler;
            // Binding port 0 makes the system pick a free port, which is read and released for the
            // HttpListener to take.
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // HttpListener prefixes must end in "/", which the URL already does.
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // A background thread, so an undisposed server does not keep the test process alive.
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string Url { get; private set; }

        public string LastPath { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, which ends the loop.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // Recorded before the handler runs, so it names the latest request even if the
                // handler fails.
                LastPath = context.Request.Url.AbsolutePath;
                object body = _handler(context);
                // A byte array is sent as is, a string as UTF-8, and anything else as an empty
                // body.
                byte[] bytes = body as byte[] ?? Encoding.UTF8.GetBytes(body as string ?? string.Empty);
                // Write errors, such as a client that has already gone, are ignored so the server
                // keeps serving.
                try
                {
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
