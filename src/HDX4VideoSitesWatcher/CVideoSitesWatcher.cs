/*
 * Downloads a list of video portals as XML and caches it under the user's application data folder.
 * For each portal it knows, it copies the searchable flag, the downloadable flag and a fix date
 * into one set of three public fields. CheckVideoPortals does the download and the parse, and the
 * IsPortalSearchable, IsPortalDownloadable and GetFixDate lookups then read those fields, so they
 * reflect the last parse or the defaults. Every lookup and both parsers map a portal name to its
 * fields by the same ordered substring tests on the lower-cased name, and the first test that
 * matches wins. IsUrlValid is a separate static check.
 */
using System;

namespace HDX4VideoSitesWatcher
{
	public class CVideoSitesWatcher
	{
		/// <summary>
		/// Every portal starts searchable and downloadable, with a fix date equal to the moment the
		/// object was built; a portal absent from the parsed list keeps these values.
		/// </summary>
		public bool search_BlipTV = true;
		public bool load_BlipTV = true;
		public DateTime fixDate_BlipTV = DateTime.Now;
		public bool search_Clipfish = true;
		public bool load_Clipfish = true;
		public DateTime fixDate_Clipfish = DateTime.Now;
		public bool search_Dailymotion = true;
		public bool load_Dailymotion = true;
		public DateTime fixDate_DailyMotion = DateTime.Now;
		public bool search_GoogleVideo = true;
		public bool load_GoogleVideo = true;
		public DateTime fixDate_GoogleVideo = DateTime.Now;
		public bool search_iFilm = true;
		public bool load_iFilm = true;
		public DateTime fixDate_iFilm = DateTime.Now;
		public bool search_Metacafe = true;
		public bool load_Metacafe = true;
		public DateTime fixDate_Metacafe = DateTime.Now;
		public bool search_MySpace = true;
		public bool load_MySpace = true;
		public DateTime fixDate_MySpace = DateTime.Now;
		public bool search_Vimeo = true;
		public bool load_Vimeo = true;
		public DateTime fixDate_Vimeo = DateTime.Now;
		public bool search_MyVideo = true;
		public bool load_MyVideo = true;
		public DateTime fixDate_MyVideo = DateTime.Now;
		public bool search_NicoVideo = true;
		public bool load_NicoVideo = true;
		public DateTime fixDate_NicoVideo = DateTime.Now;
		public bool search_Sevenload = true;
		public bool load_Sevenload = true;
		public DateTime fixDate_Sevenload = DateTime.Now;
		public bool search_Yahoo = true;
		public bool load_Yahoo = true;
		public DateTime fixDate_Yahoo = DateTime.Now;
		public bool search_YouTube = true;
		public bool load_YouTube = true;
		public DateTime fixDate_YouTube = DateTime.Now;
		/// <summary>
		/// Full path of the cached list; set by CheckVideoPortals and read by both parsers.
		/// </summary>
		private string dlPath;
		private string urlXML;
		/// <summary>
		/// One WebClient instance is reused for every download this object makes.
		/// </summary>
		private System.Net.WebClient dlClient = new System.Net.WebClient();

		/// <summary>
		/// Runs synchronously, so the download finishes or fails before the parse begins. A failed
		/// download is swallowed, and the parse then reads whatever copy an earlier call left at
		/// dlPath; with no file at all, every field keeps its value.
		/// </summary>
		public void CheckVideoPortals(string sAppManufacturer, string sAppName)
		{
            urlXML = "http://www.videosites-host.example/videosites.xml";
		    // The list is cached under ApplicationData\<manufacturer>\<app>. DownloadFile does not
		    // create that folder, so it is made first.
		    dlPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + sAppManufacturer + @"\" + sAppName + @"\HDX4VideoSites.xml";
		    try
		    {
		        // Removing from the last backslash strips the file name, so
		        // ...\Maker\App\HDX4VideoSites.xml yields ...\Maker\App; CreateDirectory does
		        // nothing when the folder already exists.
		        System.IO.Directory.CreateDirectory(dlPath.Remove(dlPath.LastIndexOf(@"\")));
		        // If this throws, the empty catch ignores it and the parse below proceeds with
		        // whatever file is at dlPath.
		        this.dlClient.DownloadFile(new Uri(urlXML), dlPath);
		    }
		    catch
		    {
		    }
		    // An exception anywhere in the read stops the loop. Portals already applied keep their
		    // new values and the rest keep their previous ones; the file is closed either way.
		    System.Xml.XmlTextReader reader = null;
		    try
			{
				if (new System.IO.FileInfo(dlPath).Exists)
				{
					reader = new System.Xml.XmlTextReader(dlPath);
					// A null resolver and ignored DTD processing stop the reader from loading
					// external resources that the file refers to.
					reader.XmlResolver = null;
					reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
					string name = "";
					bool searchable = false;
					bool downloadable = false;
					// Walks every node in document order; only elements named Portal are acted on
					// and all other nodes are passed over.
					while (reader.Read())
					{
						if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "Portal"))
						{
							// Attributes are read in a fixed order. A PORTAL_SEARCHABLE or
							// PORTAL_DOWNLOADABLE value that is not an XML Schema boolean (true,
							// false, 1 or 0) throws and ends the whole parse.
							reader.MoveToAttribute("PORTAL_ID");
							string id = reader.ReadContentAsString();

							reader.MoveToAttribute("PORTAL_NAME");
							name = reader.ReadContentAsString();

							reader.MoveToAttribute("PORTAL_SEARCHABLE");
							searchable = reader.ReadContentAsBoolean();

							reader.MoveToAttribute("PORTAL_DOWNLOADABLE");
							downloadable = reader.ReadContentAsBoolean();

							// A portal that is both searchable and downloadable gets the current
							// time. Only a portal lacking either capability reads PORTAL_FIXDATE,
							// and an unparsable date falls back to the current time instead of
							// ending the parse.
							DateTime dtFixDate = DateTime.Now;
							if (!searchable || !downloadable)
							{
								reader.MoveToAttribute("PORTAL_FIXDATE");
								try
								{
									dtFixDate = reader.ReadContentAsDateTime();
								}
								catch
								{
								}
							}
							
							// Matching is by substring, so the order of the tests decides ties: a
							// name containing both "google" and "youtube" sets only the Google
							// fields. Example: "Blip.tv" lowercases to "blip.tv" and updates the
							// BlipTV fields. A name matching no test changes nothing.
							string sLowerName = name.ToLower();
							if (sLowerName.Contains("blip"))
							{
								search_BlipTV = searchable;
								load_BlipTV = downloadable;
								fixDate_BlipTV = dtFixDate;
							}
							else if (sLowerName.Contains("clipfish"))
							{
								search_Clipfish = searchable;
								load_Clipfish = downloadable;
								fixDate_Clipfish = dtFixDate;
							}
							else if (sLowerName.Contains("dailymotion"))
							{
								search_Dailymotion = searchable;
								load_Dailymotion = downloadable;
								fixDate_DailyMotion = dtFixDate;
							}
							else if (sLowerName.Contains("google"))
							{
								search_GoogleVideo = searchable;
								load_GoogleVideo = downloadable;
								fixDate_GoogleVideo  = dtFixDate;
							}
							else if (sLowerName.Contains("ifilm") || sLowerName.Contains("spike"))
							{
								search_iFilm = searchable;
								load_iFilm = downloadable;
								fixDate_iFilm = dtFixDate;
							}
							else if (sLowerName.Contains("metacafe"))
							{
								search_Metacafe = searchable;
								load_Metacafe = downloadable;
								fixDate_Metacafe = dtFixDate;
							}
							else if (sLowerName.Contains("myspace"))
							{
								search_MySpace = searchable;
								load_MySpace = downloadable;
								fixDate_MySpace  = dtFixDate;
							}
							else if (sLowerName.Contains("vimeo"))
							{
								search_Vimeo = searchable;
								load_Vimeo = downloadable;
								fixDate_Vimeo  = dtFixDate;
							}
							else if (sLowerName.Contains("myvideo"))
							{
								search_MyVideo = searchable;
								load_MyVideo = downloadable;
								fixDate_MyVideo  = dtFixDate;
							}
							else if (sLowerName.Contains("nico"))
							{
								search_NicoVideo = searchable;
								load_NicoVideo = downloadable;
								fixDate_NicoVideo  = dtFixDate;
							}
							else if (sLowerName.Contains("sevenload"))
							{
								search_Sevenload = searchable;
								load_Sevenload = downloadable;
								fixDate_Sevenload = dtFixDate;
							}
							else if (sLowerName.Contains("yahoo"))
							{
								search_Yahoo = searchable;
								load_Yahoo = downloadable;
								fixDate_Yahoo  = dtFixDate;
							}
							else if (sLowerName.Contains("youtube"))
							{
								search_YouTube = searchable;
								load_YouTube = downloadable;
								fixDate_YouTube  = dtFixDate;
							}
						}
					}
					// Closed here on success; the catch below closes it when the parse throws.
					reader.Close();
				}
			}
			catch 
			{	
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Same parse as CheckVideoPortals, but it updates only the search and load flags and
		/// leaves every fix date as it was. Its parameters match WebClient's asynchronous
		/// completion event, but it ignores the event data and reads dlPath directly. If dlPath was
		/// never set, FileInfo throws and the catch swallows it, so nothing changes.
		/// </summary>
		private void DownloadFileCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			System.Xml.XmlTextReader reader = null;
			try
			{
				if (new System.IO.FileInfo(dlPath).Exists)
				{
					reader = new System.Xml.XmlTextReader(dlPath);
					reader.XmlResolver = null;
					reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
					string name = "";
					bool searchable = false;
					bool downloadable = false;
					while (reader.Read())
					{
						if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "Portal"))
						{
							reader.MoveToAttribute("PORTAL_ID");
							string id = reader.ReadContentAsString();

							reader.MoveToAttribute("PORTAL_NAME");
							name = reader.ReadContentAsString();

							reader.MoveToAttribute("PORTAL_SEARCHABLE");
							searchable = reader.ReadContentAsBoolean();

							reader.MoveToAttribute("PORTAL_DOWNLOADABLE");
							downloadable = reader.ReadContentAsBoolean();
							
							string sLowerName = name.ToLower();
							if (sLowerName.Contains("blip"))
							{
								search_BlipTV = searchable;
								load_BlipTV = downloadable;
							}
							else if (sLowerName.Contains("clipfish"))
							{
								search_Clipfish = searchable;
								load_Clipfish = downloadable;
							}
							else if (sLowerName.Contains("dailymotion"))
							{
								search_Dailymotion = searchable;
								load_Dailymotion = downloadable;
							}
							else if (sLowerName.Contains("google"))
							{
								search_GoogleVideo = searchable;
								load_GoogleVideo = downloadable;
							}
							else if (sLowerName.Contains("ifilm") || sLowerName.Contains("spike"))
							{
								search_iFilm = searchable;
								load_iFilm = downloadable;
							}
							else if (sLowerName.Contains("metacafe"))
							{
								search_Metacafe = searchable;
								load_Metacafe = downloadable;
							}
							else if (sLowerName.Contains("myspace"))
							{
								search_MySpace = searchable;
								load_MySpace = downloadable;
							}
							else if (sLowerName.Contains("vimeo"))
							{
								search_Vimeo = searchable;
								load_Vimeo = downloadable;
							}
							else if (sLowerName.Contains("myvideo"))
							{
								search_MyVideo = searchable;
								load_MyVideo = downloadable;
							}
							else if (sLowerName.Contains("nico"))
							{
								search_NicoVideo = searchable;
								load_NicoVideo = downloadable;
							}
							else if (sLowerName.Contains("sevenload"))
							{
								search_Sevenload = searchable;
								load_Sevenload = downloadable;
							}
							else if (sLowerName.Contains("yahoo"))
							{
								search_Yahoo = searchable;
								load_Yahoo = downloadable;
							}
							else if (sLowerName.Contains("youtube"))
							{
								search_YouTube = searchable;
								load_YouTube = downloadable;
							}
						}
					}
					reader.Close();
				}
			}
			catch 
			{	
				if (reader != null)
					reader.Close();
			}	
		}
		
		/// <summary>
		/// A null portalname throws NullReferenceException from ToLower. An unmatched name returns
		/// false, so an unknown portal counts as not searchable. The tests run in the same order as
		/// in the parsers, so a name always maps to the field the parse set.
		/// </summary>
		public bool IsPortalSearchable(string portalname)
		{
			string sLowerName = portalname.ToLower();
			if (sLowerName.Contains("blip"))
				return search_BlipTV;
			else if (sLowerName.Contains("clipfish"))
				return search_Clipfish;
			else if (sLowerName.Contains("dailymotion"))
				return search_Dailymotion;
			else if (sLowerName.Contains("google"))
				return search_GoogleVideo;
			else if (sLowerName.Contains("ifilm") || sLowerName.Contains("spike"))
				return search_iFilm;
			else if (sLowerName.Contains("metacafe"))
				return search_Metacafe;
			else if (sLowerName.Contains("myspace"))
				return search_MySpace;
			else if (sLowerName.Contains("vimeo"))
				return search_Vimeo;
			else if (sLowerName.Contains("myvideo"))
				return search_MyVideo;
			else if (sLowerName.Contains("nico"))
				return search_NicoVideo;
			else if (sLowerName.Contains("sevenload"))
				return search_Sevenload;
			else if (sLowerName.Contains("yahoo"))
				return search_Yahoo;
			else if (sLowerName.Contains("youtube"))
				return search_YouTube;
			return false;		
		}

		/// <summary>
		/// True only when the string parses as an absolute URI, is well formed as written, and its
		/// host resolves through DNS. Null, a relative string or a failed lookup all reach the
		/// catch and give false; for example, "not a url" makes the Uri constructor throw. The
		/// lookup makes this a network call.
		/// </summary>
		public static bool IsUrlValid(string url)
		{
			bool valid = false;
            try
            {
                Uri uriResult = new Uri(url);
                if (uriResult.IsWellFormedOriginalString() == true)
                {
                    // The lookup result is discarded; only whether resolution throws matters.
                    System.Net.Dns.GetHostEntry(uriResult.DnsSafeHost);
                    valid = true;
                }
            }
			catch(Exception)
			{
				valid = false;
			}
			return valid;
		}
		
		/// <summary>
		/// Mirrors IsPortalSearchable over the load flags, with the same test order; unknown names
		/// return false.
		/// </summary>
		public bool IsPortalDownloadable(string portalname)
		{
			string sLowerName = portalname.ToLower();
			if (sLowerName.Contains("blip"))
				return load_BlipTV;
			else if (sLowerName.Contains("clipfish"))
				return load_Clipfish;
			else if (sLowerName.Contains("dailymotion"))
				return load_Dailymotion;
			else if (sLowerName.Contains("google"))
				return load_GoogleVideo;
			else if (sLowerName.Contains("ifilm") || sLowerName.Contains("spike"))
				return load_iFilm;
			else if (sLowerName.Contains("metacafe"))
				return load_Metacafe;
			else if (sLowerName.Contains("myspace"))
				return load_MySpace;
			else if (sLowerName.Contains("vimeo"))
				return load_Vimeo;
			else if (sLowerName.Contains("myvideo"))
				return load_MyVideo;
			else if (sLowerName.Contains("nico"))
				return load_NicoVideo;
			else if (sLowerName.Contains("sevenload"))
				return load_Sevenload;
			else if (sLowerName.Contains("yahoo"))
				return load_Yahoo;
			else if (sLowerName.Contains("youtube"))
				return load_YouTube;
			return false;		
		}
		
		/// <summary>
		/// Mirrors the other lookups over the fix dates. An unknown name gets the current time at
		/// each call rather than a stored value, so repeated calls return different times.
		/// </summary>
		public DateTime GetFixDate(string portalname)
		{
			string sLowerName = portalname.ToLower();
			if (sLowerName.Contains("blip"))
				return fixDate_BlipTV;
			else if (sLowerName.Contains("clipfish"))
				return fixDate_Clipfish;
			else if (sLowerName.Contains("dailymotion"))
				return fixDate_DailyMotion;
			else if (sLowerName.Contains("google"))
				return fixDate_GoogleVideo;
			else if (sLowerName.Contains("ifilm") || sLowerName.Contains("spike"))
				return fixDate_iFilm;
			else if (sLowerName.Contains("metacafe"))
				return fixDate_Metacafe;
			else if (sLowerName.Contains("myspace"))
				return fixDate_MySpace;
			else if (sLowerName.Contains("vimeo"))
				return fixDate_Vimeo;
			else if (sLowerName.Contains("myvideo"))
				return fixDate_MyVideo;
			else if (sLowerName.Contains("nico"))
				return fixDate_NicoVideo;
			else if (sLowerName.Contains("sevenload"))
				return fixDate_Sevenload;
			else if (sLowerName.Contains("yahoo"))
				return fixDate_Yahoo;
			else if (sLowerName.Contains("youtube"))
				return fixDate_YouTube;
			return DateTime.Now;		
		}
	}
}
