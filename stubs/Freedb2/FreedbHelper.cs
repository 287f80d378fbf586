// Stands in for the Freedb2 library's client: CDDB queries and reads over HTTP (cddb.cgi, protocol
// level 6) and a search for cover pictures at a configurable address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Freedb2
{
    /// <summary>
    /// Query and Read both go through Call, which uses CurrentSite or else the site given to
    /// SetDefaultSiteAddress, so one of them must be set first or the null site throws. Call splits
    /// the reply into lines, and Body takes the lines after the status line up to ".". Read joins
    /// repeated keys and collects TTITLE0, TTITLE1 and so on, stopping at the first missing number.
    /// The cover search picks image tags out of the reply with a regex and resolves each relative
    /// link against the search address.
    /// </summary>
    public class Site
    {
        public string SiteAddress;
        public string AddressPath = "/~cddb/cddb.cgi";

        public Site(string siteAddress)
        {
            SiteAddress = siteAddress;
        }

        public string Url
        {
            get { return "http://" + SiteAddress + AddressPath; }
        }
    }

    public class QueryResult
    {
        public string Category;
        public string Discid;
        public string Artist;
        public string Title;

        // A match line: "category discid Artist / Title".
        public QueryResult(string line)
        {
            string[] parts = line.Split(new char[] { ' ' }, 3);
            Category = parts[0];
            Discid = parts[1];
            string[] dtitle = SplitTitle(parts.Length > 2 ? parts[2] : "");
            Artist = dtitle[0];
            Title = dtitle[1];
        }

        // "Artist / Title"; without the separator both are the whole text.
        internal static string[] SplitTitle(string dtitle)
        {
            int i = dtitle.IndexOf(" / ");
            if (i < 0)
                return new string[] { dtitle, dtitle };
            return new string[] { dtitle.Substring(0, i), dtitle.Substring(i + 3) };
        }

        public override string ToString()
        {
            return Artist + " / " + Title;
        }
    }

    public class QueryResultCollection : List<QueryResult>
    {
    }

    public class Track
    {
        public string Title;
    }

    public class CDEntry
    {
        public string Artist;
        public string Title;
        public string Genre;
        public string Year;
        public List<Track> Tracks = new List<Track>();
    }

    public class FreedbHelper
    {
        public string ClientName;
        public string Hostname;
        public string UserName;
        public string Version;
        public Site CurrentSite;
        // Asked with the escaped search term appended; the reply is a page or feed whose image
        // links (img, media:content, media:thumbnail) are the pictures found.
        public string CoverSearchAddress = "http://covers.example/search?q=";
        // How far width/height may be from the asked aspect ratio.
        private const double AspectRatioTolerance = 0.1;

        private Site m_defaultSite;

        public void SetDefaultSiteAddress(string siteAddress)
        {
            m_defaultSite = new Site(siteAddress);
        }

        // Sends "cddb <command>" and answers the reply's lines.
        private string[] Call(string command)
        {
            Site site = CurrentSite ?? m_defaultSite;
            string hello = Uri.EscapeDataString(UserName) + "+" + Uri.EscapeDataString(Hostname) + "+"
                + Uri.EscapeDataString(ClientName) + "+" + Uri.EscapeDataString(Version);
            string cmd = "cddb+" + command.Trim().Replace(' ', '+');
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                string reply = client.DownloadString(site.Url + "?cmd=" + cmd + "&hello=" + hello + "&proto=6");
                return reply.Replace("\r", "").Split('\n');
            }
        }

        // Reply lines between the status line and the terminating ".".
        private static List<string> Body(string[] lines)
        {
            List<string> body = new List<string>();
            for (int i = 1; i < lines.Length && lines[i] != "."; i++)
                body.Add(lines[i]);
            return body;
        }

        // cddbQuery: "discid ntrks offset1 ... offsetN nsecs". Answers the reply code: "200" one
        // exact match (result), "210"/"211" several (results), "202" none, others as sent.
        public string Query(string cddbQuery, out QueryResult result, out QueryResultCollection results)
        {
            string[] lines = Call("query " + cddbQuery);
            string code = lines[0].Length >= 3 ? lines[0].Substring(0, 3) : lines[0];
            result = null;
            results = new QueryResultCollection();
            if (code == "200")
                results.Add(new QueryResult(lines[0].Substring(4)));
            else if (code == "210" || code == "211")
                foreach (string line in Body(lines))
                    results.Add(new QueryResult(line));
            if (results.Count > 0)
                result = results[0];
            return code;
        }

        // Reads the xmcd entry of a match; answers "210" when the entry came.
        public string Read(QueryResult result, out CDEntry entry)
        {
            string[] lines = Call("read " + result.Category + " " + result.Discid);
            string code = lines[0].Length >= 3 ? lines[0].Substring(0, 3) : lines[0];
            entry = null;
            if (code != "210")
                return code;

            // A key may repeat; its values join.
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in Body(lines))
            {
                int i = line.IndexOf('=');
                if (line.StartsWith("#") || i < 0)
                    continue;
                string key = line.Substring(0, i);
                string value;
                values.TryGetValue(key, out value);
                values[key] = value + line.Substring(i + 1);
            }
            string text;
            entry = new CDEntry();
            values.TryGetValue("DTITLE", out text);
            string[] dtitle = QueryResult.SplitTitle(text ?? "");
            entry.Artist = dtitle[0];
            entry.Title = dtitle[1];
            values.TryGetValue("DYEAR", out text);
            entry.Year = text ?? "";
            values.TryGetValue("DGENRE", out text);
            entry.Genre = text ?? "";
            for (int n = 0; values.TryGetValue("TTITLE" + n, out text); n++)
                entry.Tracks.Add(new Track { Title = text });
            return code;
        }

        public string[] findCoverPicture(string artist, string title)
        {
            return findCoverPicture(artist + " " + title);
        }

        public string[] findCoverPicture(string searchTerm)
        {
            return findCoverPicture(searchTerm, 0);
        }

        // aspectRatio is width/height; 0 keeps every picture. A picture whose size the reply
        // does not give is kept.
        public string[] findCoverPicture(string searchTerm, double aspectRatio)
        {
            Uri address = new Uri(CoverSearchAddress + Uri.EscapeDataString(searchTerm));
            string reply;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                reply = client.DownloadString(address);
            }
            List<string> links = new List<string>();
            foreach (Match tag in Regex.Matches(reply, @"<(img|media:content|media:thumbnail)\b[^>]*>", RegexOptions.IgnoreCase))
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match attribute in Regex.Matches(tag.Value, @"([\w:]+)\s*=\s*(?:""([^""]*)""|'([^']*)')"))
                    attributes[attribute.Groups[1].Value] = WebUtility.HtmlDecode(attribute.Groups[2].Value + attribute.Groups[3].Value);
                string link;
                if (!attributes.TryGetValue("src", out link) && !attributes.TryGetValue("url", out link))
                    continue;
                string width, height;
                double w, h;
                if (aspectRatio > 0 && attributes.TryGetValue("width", out width) && attributes.TryGetValue("height", out height)
                    && double.TryParse(width, NumberStyles.Float, CultureInfo.InvariantCulture, out w)
                    && double.TryParse(height, NumberStyles.Float, CultureInfo.InvariantCulture, out h)
                    && h > 0 && Math.Abs(w / h - aspectRatio) > AspectRatioTolerance)
                    continue;
                links.Add(new Uri(address, link).AbsoluteUri);
            }
            return links.ToArray();
        }
    }
}
