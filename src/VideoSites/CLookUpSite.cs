using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace VideoSites
{
	/// <summary>
	/// Searches one video portal through its search feed in Media RSS form. The arrays are filled
	/// index by index; the slots after the last result stay null.
	/// </summary>
	public class CLookUpSite
	{
		public string[] titles;
		public string[] links;
		public string[] simages;
		public string[] sPlayTimes;
		public string[] sViews;
		public string[] sRatings;
		public string[] sEmbeddedPlayer;
		private string sPortalUrl;
		private volatile bool bCancel;

		public CLookUpSite(string portalUrl)
		{
			sPortalUrl = portalUrl;
		}

		/// <summary>
		/// Called from another thread; the running AnalyzeResults stops before the next result.
		/// </summary>
		public void CancelSearch()
		{
			bCancel = true;
		}

		public void AnalyzeResults(string searchText, int maxCount)
		{
			bCancel = false;
			titles = new string[maxCount];
			links = new string[maxCount];
			simages = new string[maxCount];
			sPlayTimes = new string[maxCount];
			sViews = new string[maxCount];
			sRatings = new string[maxCount];
			sEmbeddedPlayer = new string[maxCount];

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			using (WebClient client = new WebClient())
			using (Stream stream = client.OpenRead(sPortalUrl + "/rss/search/" + Uri.EscapeDataString(searchText)))
				doc.Load(stream);

			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("media", "http://search.yahoo.com/mrss/");
			XmlNodeList items = doc.SelectNodes("/rss/channel/item");
			for (int i = 0; i < items.Count && i < maxCount; i++)
			{
				if (bCancel)
					break;

				XmlNode item = items[i];
				titles[i] = Text(item, "title", ns);
				links[i] = Text(item, "link", ns);
				simages[i] = Text(item, ".//media:thumbnail/@url", ns);
				// The feed gives seconds; shown as minutes:seconds.
				string sDuration = Text(item, ".//media:content/@duration", ns);
				if (sDuration != null)
				{
					int nSeconds = int.Parse(sDuration, CultureInfo.InvariantCulture);
					sPlayTimes[i] = (nSeconds / 60) + ":" + (nSeconds % 60).ToString("00");
				}
				sViews[i] = Text(item, ".//media:statistics/@views", ns);
				sRatings[i] = Text(item, ".//media:starRating/@average", ns);
				string sPlayer = Text(item, ".//media:player/@url", ns);
				if (sPlayer != null)
					sEmbeddedPlayer[i] = "<iframe src=\"" + WebUtility.HtmlEncode(sPlayer) + "\" width=\"425\" height=\"355\" frameborder=\"0\"></iframe>";
			}
		}

		private static string Text(XmlNode node, string sPath, XmlNamespaceManager ns)
		{
			XmlNode found = node.SelectSingleNode(sPath, ns);
			return found == null ? null : found.InnerText;
		}
	}
}
