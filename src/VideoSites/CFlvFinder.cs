using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace VideoSites
{
	/// <summary>
	/// Turns the address of a video page into the address of its video file. Every request goes
	/// through g_cookies, so the file itself can be fetched later in the same session.
	/// </summary>
	public class CFlvFinder
	{
		public enum QueryResult { OK, LOGIN_FAILED, PAGE_NOT_LOADED, NO_VIDEO_FOUND };

		public bool bEnableMp4;
		public string NicoEmailAddress;
		public string NicoPassword;
		public string sFLVVideoTitle;
		public string sFLVVideoUrl;
		public string FileExtension;
		public CookieContainer g_cookies = new CookieContainer();
		private string sUserAgent;

		public void Init(string sCompany, string sTitle)
		{
			sUserAgent = "Mozilla/4.0 (compatible; " + sCompany + " " + sTitle + ")";
		}

		public QueryResult GetVideoUrl(string sPageUrl)
		{
			sFLVVideoTitle = null;
			sFLVVideoUrl = null;
			FileExtension = null;

			if (sPageUrl.Contains("nicovideo.jp"))
			{
				// A session cookie left from an earlier sign-in must not count for this one.
				Uri nicoUri = new Uri("http://www.nicovideo.jp/");
				foreach (Cookie c in g_cookies.GetCookies(nicoUri))
					c.Expired = true;
				string sForm = "mail=" + Uri.EscapeDataString(NicoEmailAddress) + "&password=" + Uri.EscapeDataString(NicoPassword);
				if (Request("https://secure.nicovideo.jp/secure/login?site=niconico", sForm) == null
					|| g_cookies.GetCookies(nicoUri)["user_session"] == null)
					return QueryResult.LOGIN_FAILED;
			}

			string sPage = Request(sPageUrl, null);
			if (sPage == null)
				return QueryResult.PAGE_NOT_LOADED;

			// The title is kept with its entities; the caller decodes the ones it cares about.
			sFLVVideoTitle = Regex.Match(sPage, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value.Trim();

			// Links in player parameters and scripts may be URL-encoded or have escaped slashes.
			string sLinks = WebUtility.HtmlDecode(Uri.UnescapeDataString(sPage.Replace("\\/", "/")));
			string sFlv = null;
			string sMp4 = null;
			foreach (Match m in Regex.Matches(sLinks, @"[^""'\s<>=&?]+\.(flv|mp4)\b(\?[^""'\s<>]*)?", RegexOptions.IgnoreCase))
			{
				string sLink = new Uri(new Uri(sPageUrl), m.Value).AbsoluteUri;
				if (m.Groups[1].Value.ToLower() == "mp4")
				{
					if (sMp4 == null)
						sMp4 = sLink;
				}
				else if (sFlv == null)
					sFlv = sLink;
			}

			// The MP4 link is the high quality one; without bEnableMp4 it is taken only when the
			// page offers no FLV.
			sFLVVideoUrl = (sMp4 != null && (bEnableMp4 || sFlv == null)) ? sMp4 : sFlv;
			if (sFLVVideoUrl == null)
				return QueryResult.NO_VIDEO_FOUND;
			FileExtension = Path.GetExtension(new Uri(sFLVVideoUrl).AbsolutePath).ToLower();
			return QueryResult.OK;
		}

		/// <summary>
		/// Sends a GET, or a form POST when sPostData is set, through g_cookies; returns the body,
		/// or null when the request fails.
		/// </summary>
		private string Request(string sUrl, string sPostData)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
				request.CookieContainer = g_cookies;
				request.UserAgent = sUserAgent;
				if (sPostData != null)
				{
					byte[] data = Encoding.UTF8.GetBytes(sPostData);
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = data.Length;
					using (Stream stream = request.GetRequestStream())
						stream.Write(data, 0, data.Length);
				}
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					return reader.ReadToEnd();
			}
			catch (WebException)
			{
				return null;
			}
		}
	}
}
