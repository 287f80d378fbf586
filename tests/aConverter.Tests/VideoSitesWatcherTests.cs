/*
 * Checks how CVideoSitesWatcher reads the videosites.xml portal list served through LocalServer,
 * including each portal's searchable and downloadable flags and its fix date.
 */
using System;
using System.IO;
using HDX4VideoSitesWatcher;
using Xunit;

namespace aConverter.Tests
{
    public class VideoSitesWatcherTests
    {
        static CVideoSitesWatcher Check(string portals)
        {
            // The folder is built from the same two names that are passed to CheckVideoPortals.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "aConverterTests", "Watcher");
            // As on the first run, the cache folder does not exist yet.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            CVideoSitesWatcher watcher = new CVideoSitesWatcher();
            using (new LocalServer(r => r.Url.AbsolutePath == "/videosites.xml" ? "<Portals>" + portals + "</Portals>" : null))
                watcher.CheckVideoPortals("aConverterTests", "Watcher");
            return watcher;
        }

        [Fact]
        public void PortalMarkedNotDownloadableKeepsItsFixDate()
        {
            CVideoSitesWatcher w = Check(
                "<Portal PORTAL_ID=\"1\" PORTAL_NAME=\"YouTube\" PORTAL_SEARCHABLE=\"true\" PORTAL_DOWNLOADABLE=\"false\" PORTAL_FIXDATE=\"2026-01-02T00:00:00\"/>");
            Assert.True(w.IsPortalSearchable("YouTube"));
            // Downloadability is looked up by page URL, which must map to the YouTube portal.
            Assert.False(w.IsPortalDownloadable("http://www.youtube.com/watch?v=1"));
            Assert.Equal(new DateTime(2026, 1, 2), w.GetFixDate("YouTube").Date);
        }

        [Fact]
        public void MalformedFlagStopsTheParse()
        {
            CVideoSitesWatcher w = Check(
                "<Portal PORTAL_ID=\"1\" PORTAL_NAME=\"Metacafe\" PORTAL_SEARCHABLE=\"false\" PORTAL_DOWNLOADABLE=\"true\"/>" +
                "<Portal PORTAL_ID=\"2\" PORTAL_NAME=\"Vimeo\" PORTAL_SEARCHABLE=\"yes\" PORTAL_DOWNLOADABLE=\"false\"/>" +
                "<Portal PORTAL_ID=\"3\" PORTAL_NAME=\"Yahoo\" PORTAL_SEARCHABLE=\"false\" PORTAL_DOWNLOADABLE=\"false\"/>");
            // Metacafe, which comes before the bad flag, is read. Vimeo's "yes" is not a boolean,
            // and from that point on the explicit false values of Vimeo and Yahoo are not applied,
            // so those fields stay true.
            Assert.False(w.search_Metacafe);
            Assert.True(w.load_Vimeo);
            Assert.True(w.search_Yahoo);
            Assert.True(w.load_Yahoo);
        }
    }
}
