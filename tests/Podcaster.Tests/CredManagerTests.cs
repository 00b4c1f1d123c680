/*
 * Checks that a login saved for one feed address is found for another address on the same host, is
 * written to the saved settings in a changed form rather than as given, and is gone from both once
 * removed.
 */
using System;
using System.IO;
using Evvinor.Plugin.Podcaster.Properties;
using Evvinor.Plugin.Podcaster.Util;
using Xunit;

namespace Podcaster.Tests
{
    public class CredManagerTests
    {
        [Fact]
        public void LoginIsKeptThroughTheSettingsAndRemoved()
        {
            // Settings are located once, so the temporary home must be set before CredManager
            // first touches them.
            TestHome.Use();
            CredManager.Instance.SetCredInfo("http://feeds.test/private/rss.xml", "alice", "secret");

            // A different path on the same host still finds the login, so the lookup is not an
            // exact match on the stored address.
            CredManager.CredInfo info = CredManager.Instance.GetCredInfo("http://feeds.test/other.mp3");
            Assert.Equal("alice", info.UserID);
            Assert.Equal("secret", info.UserPW);

            // Reload rereads the saved file, so the checks below see what was written rather than
            // what is held in memory.
            Settings.Default.Reload();
            Assert.Single(Settings.Default.CredURLs);
            Assert.NotEqual("feeds.test", Settings.Default.CredURLs[0]);
            Assert.NotEqual("secret", Settings.Default.CredUserPWDs[0]);
            Assert.True(Directory.GetFiles(TestHome.Path, "user.config", SearchOption.AllDirectories).Length > 0);

            CredManager.Instance.RemoveCred("http://feeds.test/private/rss.xml");
            Assert.Null(CredManager.Instance.GetCredInfo("http://feeds.test/private/rss.xml"));
            Settings.Default.Reload();
            Assert.Empty(Settings.Default.CredURLs);
        }
    }
}
