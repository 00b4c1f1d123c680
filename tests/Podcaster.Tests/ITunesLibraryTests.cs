using System;
using System.IO;
using System.Linq;
using Evvinor.Plugin.ContentsManagerLib;
using Xunit;

namespace Podcaster.Tests
{
    public class ITunesLibraryTests
    {
        [Fact]
        public void TheLibraryIsReadIntoTracksWithLocalPaths()
        {
            string folder = Path.Combine(Path.GetTempPath(), "itunes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string library = Path.Combine(folder, "iTunes Music Library.xml");
            File.WriteAllText(library,
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE plist PUBLIC ""-//Apple Computer//DTD PLIST 1.0//EN"" ""http://www.apple.com/DTDs/PropertyList-1.0.dtd"">
<plist version=""1.0"">
<dict>
  <key>Major Version</key><integer>1</integer>
  <key>Tracks</key>
  <dict>
    <key>101</key>
    <dict>
      <key>Track ID</key><integer>101</integer>
      <key>Name</key><string>Episode One</string>
      <key>Podcast</key><true/>
      <key>Location</key><string>file://localhost" + folder.Replace(" ", "%20") + @"/My%20Show/one.mp3</string>
    </dict>
    <key>102</key>
    <dict>
      <key>Track ID</key><integer>102</integer>
      <key>Name</key><string>A Song</string>
      <key>Location</key><string>file://localhost" + folder + @"/song.mp3</string>
    </dict>
    <key>103</key>
    <dict>
      <key>Track ID</key><integer>103</integer>
      <key>Name</key><string>A stream</string>
      <key>Podcast</key><true/>
    </dict>
  </dict>
</dict>
</plist>");
            Environment.SetEnvironmentVariable("PODCASTER_TEST_ITUNES_LIBRARY", library);

            ITunesHelper helper = new ITunesHelper();
            Assert.Equal(library, helper.GetLibraryXMLPath());
            var tracks = helper.GetFile().OrderBy(t => t.Location).ToList();

            Assert.Equal(2, tracks.Count);
            Assert.True(tracks[0].IsPodcast);
            Assert.Equal(Path.Combine(folder, "My Show", "one.mp3"), tracks[0].Location);
            Assert.False(tracks[1].IsPodcast);
        }
    }
}
