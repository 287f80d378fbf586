/*
 * Checks that searchCoverLink sends its query to the server and filters the returned pictures by
 * aspect ratio.
 */
using Xunit;

namespace aConverter.Tests
{
    public class FreedbTests
    {
        [Fact]
        public void CoverSearchReturnsTheServersPicturesNearTheAspectRatio()
        {
            string asked = null;
            string page =
                "<html><body>" +
                "<img src=\"http://pictures.example/heat.jpg\" width=\"140\" height=\"200\">" +
                "<img src=\"http://pictures.example/heat-wide.jpg\" width=\"400\" height=\"200\">" +
                "<img src='http://pictures.example/heat-back.png'>" +
                "</body></html>";
            string[] links;
            // The server, set as proxy, records the q parameter. Of the three images, the 140 by
            // 200 one has ratio 0.7, the 400 by 200 one has ratio 2.0, and the third has no size.
            using (new LocalServer(r => { asked = r.QueryString["q"]; return page; }))
                links = new CFreedb().searchCoverLink("DVD Heat", 0.7);

            Assert.Equal("DVD Heat", asked);
            Assert.Equal(new[] { "http://pictures.example/heat.jpg", "http://pictures.example/heat-back.png" }, links);
        }
    }
}
