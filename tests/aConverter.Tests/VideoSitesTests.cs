/*
 * Checks the video site classes against pages served through LocalServer, which as the default
 * proxy answers for every host named. CFlvFinder must pull the title and a media link from a page,
 * use the MP4 link when bEnableMp4 is set, and report pages without video or without a response.
 * CLookUpSite must fill its per-result arrays from an RSS feed and stop once CancelSearch is
 * called.
 */
using System;
using System.IO;
using VideoSites;
using Xunit;

namespace aConverter.Tests
{
    public class VideoSitesTests
    {
        /// <summary>
        /// The FLV link sits URL-encoded in flashvars and the MP4 link has JSON-escaped slashes, so
        /// each must be decoded to match the expected URLs. The title's &amp;amp; is kept as
        /// written.
        /// </summary>
        const string Page = "<html><head><title>Funny &amp; cats</title></head><body>" +
            "<embed src=\"/player.swf\" flashvars=\"file=http%3A%2F%2Fmedia.portal.example%2Fv%2F1.flv&amp;autostart=1\">" +
            "<script>var hq = \"http:\\/\\/media.portal.example\\/v\\/1.mp4?key=7\";</script></body></html>";

        const string Feed = "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel>" +
            "<item><title>First</title><link>http://www.dailymotion.com/video/1</link><media:group>" +
            "<media:content url=\"http://media.portal.example/1.flv\" duration=\"125\"/><media:thumbnail url=\"http://media.portal.example/1.jpg\"/>" +
            "<media:player url=\"http://www.dailymotion.com/embed/1?a=1&amp;b=2\"/></media:group>" +
            "<media:community><media:starRating average=\"4.5\"/><media:statistics views=\"1200\"/></media:community></item>" +
            "<item><title>Second</title><link>http://www.dailymotion.com/video/2</link></item></channel></rss>";

        static CFlvFinder.QueryResult Resolve(CFlvFinder finder, string url)
        {
            // /watch/1 gets the full page, /watch/2 gets a page whose only link is an .avi, and
            // any other path gets a null body, which LocalServer turns into a 404.
            using (new LocalServer(r => r.Url.AbsolutePath == "/watch/1" ? Page : r.Url.AbsolutePath == "/watch/2" ? "<html><title>No video</title><a href=\"/clip.avi\">clip</a></html>" : null))
                return finder.GetVideoUrl(url);
        }

        [Fact]
        public void PageResolvesToFlvOrWithMp4EnabledToMp4Link()
        {
            CFlvFinder finder = new CFlvFinder();
            finder.Init("Company", "aConverter");
            Assert.Equal(CFlvFinder.QueryResult.OK, Resolve(finder, "http://www.portal.example/watch/1"));
            Assert.Equal("Funny &amp; cats", finder.sFLVVideoTitle);
            Assert.Equal("http://media.portal.example/v/1.flv", finder.sFLVVideoUrl);
            Assert.Equal(".flv", finder.FileExtension);

            finder.bEnableMp4 = true;
            Assert.Equal(CFlvFinder.QueryResult.OK, Resolve(finder, "http://www.portal.example/watch/1"));
            Assert.Equal("http://media.portal.example/v/1.mp4?key=7", finder.sFLVVideoUrl);
            Assert.Equal(".mp4", finder.FileExtension);
        }

        // As the download tab joins them: the finder resolves the page, then HttpWebClient fetches
        // the file with the finder's cookies.
        [Fact]
        public void DownloadSendsThePageCookieWithTheFileRequest()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".flv");
            string cookieSeen = null;
            CFlvFinder finder = new CFlvFinder();
            finder.Init("Company", "aConverter");
            using (LocalServer server = new LocalServer(r =>
            {
                // Only the request for the file records its Cookie header.
                if (r.Url.AbsolutePath == "/v/1.flv") cookieSeen = r.Headers["Cookie"];
                return r.Url.AbsolutePath == "/v/1.flv" ? "FLV data" : Page;
            }))
            {
                // The cookie is sent with every response, including the page's. Its domain covers
                // media.portal.example, so it must go with the file request and arrive as just
                // session=42, without its attributes.
                server.Cookie = "session=42; domain=.portal.example; path=/";
                Assert.Equal(CFlvFinder.QueryResult.OK, finder.GetVideoUrl("http://www.portal.example/watch/1"));
                HttpWebClient client = new HttpWebClient();
                // Handing over the finder's g_cookies is what carries the page's cookie to the
                // download.
                client.Cookies = finder.g_cookies;
                client.DownloadFile(finder.sFLVVideoUrl, file);
            }
            Assert.Equal("FLV data", File.ReadAllText(file));
            File.Delete(file);
            Assert.Equal("session=42", cookieSeen);
        }

        [Fact]
        public void PageWithoutVideoLinkOrMissingPageIsNotOk()
        {
            CFlvFinder finder = new CFlvFinder();
            finder.Init("Company", "aConverter");
            Assert.Equal(CFlvFinder.QueryResult.NO_VIDEO_FOUND, Resolve(finder, "http://www.portal.example/watch/2"));
            Assert.Null(finder.sFLVVideoUrl);
            Assert.Equal(CFlvFinder.QueryResult.PAGE_NOT_LOADED, Resolve(finder, "http://www.portal.example/watch/3"));
        }

        [Fact]
        public void SearchFillsTwoResultsAndLeavesTheThirdSlotNull()
        {
            CLookUpSite site = new CLookUpSite("http://www.dailymotion.com");
            // The path matches only if the space in the query is sent as %20.
            using (new LocalServer(r => r.Url.AbsolutePath == "/rss/search/funny%20cats" ? Feed : null))
                site.AnalyzeResults("funny cats", 3);
            // The arrays are sized by the requested count of 3, and the feed has two items, so the
            // third slot stays null.
            Assert.Equal(new[] { "First", "Second", null }, site.titles);
            Assert.Equal(new[] { "http://www.dailymotion.com/video/1", "http://www.dailymotion.com/video/2", null }, site.links);
            Assert.Equal("http://media.portal.example/1.jpg", site.simages[0]);
            Assert.Null(site.simages[2]);
            // The duration of 125 s is shown as minutes and seconds, 2:05.
            Assert.Equal("2:05", site.sPlayTimes[0]);
            Assert.Equal("1200", site.sViews[0]);
            Assert.Equal("4.5", site.sRatings[0]);
            // The player URL is written back HTML-escaped, with &amp; again, inside a src
            // attribute.
            Assert.Contains("src=\"http://www.dailymotion.com/embed/1?a=1&amp;b=2\"", site.sEmbeddedPlayer[0]);
        }

        [Fact]
        public void CancelledSearchStopsBeforeTheNextResult()
        {
            CLookUpSite site = new CLookUpSite("http://www.youtube.com");
            // The handler cancels while the feed request is being answered, so even the first
            // result must stay empty.
            using (new LocalServer(r => { site.CancelSearch(); return Feed; }))
                site.AnalyzeResults("cats", 3);
            Assert.Null(site.titles[0]);
        }
    }
}
