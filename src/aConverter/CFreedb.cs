/*
 * Looks up the audio CD in a drive on a freedb server and turns the disc entry into cleaned tag
 * strings, one track at a time. retrieveFreedbInfo opens the drive named by the path's first
 * character and builds a disc query from it. It sends the query, lets the user pick when several
 * discs match, and reads the full entry into m_cdEntry. It then fetches cover picture links for
 * that artist and album. setTagFromCdEntry has to be called after that for each track, and it
 * fills the fields the properties return. If no entry could be read, m_cdEntry stays null and
 * setTagFromCdEntry returns false.
 */
using System;
using Freedb2;
using System.Windows;

namespace aConverter
{
    class CFreedb
    {
	    private FreedbHelper m_freeDbHelper = new FreedbHelper();
        private CDEntry      m_cdEntry;
        private CDDrive      m_drive;
        /// <summary>
        /// Each of these characters, plus the backslash handled separately, becomes a space in the
        /// artist, album, comment and track title.
        /// </summary>
        private char[]       m_cInvalidCharacters = new char[] { '/', ':', '*', '?', '"', '<', '>', '|' };
        
        private string      m_sArtist = "";
        private string      m_sAlbum = "";
        private string      g_sTitle = "";
        private string      m_sComment = "";
        private string      m_sGenre = "";
        private string      m_sYear = "";
        private string      m_sTrackNo = "";

        /// <summary>
        /// Filled by retrieveFreedbInfo; it keeps its earlier value when a lookup fails before the
        /// cover search.
        /// </summary>
        public  string[]    m_sCoverLink;

        public string Artist
	    {
		    get
		    {
			    return m_sArtist;
		    }
	    }
	    public string Album
	    {
		    get
		    {
			    return m_sAlbum;
		    }
	    }
	    public string Title
	    {
		    get
		    {
			    return g_sTitle;
		    }
	    }
	    public string Comment
	    {
		    get
		    {
			    return m_sComment;
		    }
	    }
	    public string Genre
	    {
		    get
		    {
			    return m_sGenre;
		    }
	    }
	    public string Year
	    {
		    get
		    {
			    return m_sYear;
		    }
	    }
	    public string TrackNo
	    {
		    get
		    {
			    return m_sTrackNo;
		    }
	    }
        public string[] CoverLink
        {
            get
            {
                return m_sCoverLink;
            }
        }

        /// <summary>
        /// Sets the client identity sent with requests and the default server to query.
        /// </summary>
        public CFreedb()
	    {
		    m_freeDbHelper.ClientName = "aConverter";
		    m_freeDbHelper.Hostname = "Ralbevel.example";
		    m_freeDbHelper.UserName = "User";
		    m_freeDbHelper.Version = "1.0";
		    m_freeDbHelper.SetDefaultSiteAddress("freedb.freedb.org");
	    }

        // -------------------------------------------------------------------
        public void retrieveFreedbInfo( string sInputPath )
        {
            // Cleared first so that a failed or cancelled lookup cannot leave the previous disc's
            // entry in place.
            m_cdEntry = null;

            try
            {
                m_cdEntry = getFreeDbInfo( sInputPath );
                // When the user cancels the disc choice, getFreeDbInfo returns null, so this line
                // throws and the empty catch below ends the call with m_cdEntry null.
                m_sCoverLink = m_freeDbHelper.findCoverPicture(m_cdEntry.Artist, m_cdEntry.Title);
            }
            catch ( Exception )
            {
            }
        }

	    // -------------------------------------------------------------------
	    public bool setTagFromCdEntry( int nTrackIndex )
	    {
		    if ( m_cdEntry == null )
			    return false;
    		   
		    String sArtist  = m_cdEntry.Artist.Replace('\\', ' ');
		    String sTitle   = m_cdEntry.Title.Replace('\\', ' ');
		    String sComment = m_cdEntry.Genre.Replace('\\', ' ');

            // For example, an artist of "AC/DC" becomes "AC DC".
            for( int i = 0; i < m_cInvalidCharacters.Length; i++ )
            {
		        sArtist  = sArtist.Replace(m_cInvalidCharacters[i], ' ');
		        sTitle   = sTitle.Replace(m_cInvalidCharacters[i], ' ');
		        sComment = sComment.Replace(m_cInvalidCharacters[i], ' ');
            }

		    m_sArtist = sArtist;
		    m_sAlbum  = sTitle;
		    m_sComment = sComment;
            // Only backslashes are replaced here, so the invalid characters above can remain in
            // the genre.
            m_sGenre = m_cdEntry.Genre.Replace('\\', ' ');
		    m_sYear   = m_cdEntry.Year;
		    // nTrackIndex is zero-based, so index 0 gives track number "1".
		    m_sTrackNo = ( nTrackIndex + 1 ).ToString();
		    // nTrackIndex has to lie inside Tracks; otherwise the indexer throws, because this
		    // method has no catch.
		    String sCurrentTitle = m_cdEntry.Tracks[nTrackIndex].Title.Replace('\\', ' ');

            for (int i = 0; i < m_cInvalidCharacters.Length; i++)
            {
		        sCurrentTitle = sCurrentTitle.Replace(m_cInvalidCharacters[i], ' ');
            }

		    g_sTitle = sCurrentTitle;

		    return true;
	    }

        // -------------------------------------------------------------------
        public string[] searchCoverLink( string sSearchTerm )
        {
            return m_freeDbHelper.findCoverPicture(sSearchTerm);
        }

        // -------------------------------------------------------------------
        public string[] searchCoverLink(string sSearchTerm, double dAR)
        {
            return m_freeDbHelper.findCoverPicture(sSearchTerm, dAR);
        }

        // -------------------------------------------------------------------
        private CDEntry getFreeDbInfo( string sInputPath )
        {
            m_freeDbHelper.CurrentSite = null;
            m_drive = new CDDrive();

            // Only the first character of the path is used as the drive letter, so
            // "D:\Track01.cda" opens drive D. An empty path throws here.
            if ( ! m_drive.Open( sInputPath[0] ) )
            {
                throw new Exception("CD Drive not ready");
            }

            string sQuery;
            try
            {
                m_drive.Refresh();
                sQuery = m_drive.GetCDDBQuery();
            }
            catch ( Exception exc )
            {
                throw new Exception("CD Drive not ready\n" + exc.Message);
            }

            QueryResult      queryResult;
            QueryResultCollection queryResultCollection;
            string sResult = String.Empty;
            
            try
            {
                sResult = m_freeDbHelper.Query( sQuery, out queryResult, out queryResultCollection );
            }
            catch ( Exception exc )
            {
                throw new Exception("Query unsuccessful\n" + exc.Message);
            }
            // A result of 210 or 211 shows the selection dialog with every matching disc. Closing
            // it without confirming returns null.
            if(sResult == "210" || sResult == "211")
            {
                wndSelectCD selectCD = new wndSelectCD(queryResultCollection);
                if (!selectCD.ShowDialog().Value)
                    return null;
                
                queryResult = (QueryResult)selectCD.listboxCDEntries.SelectedItem;
            }
            else if(sResult != "200")
            {
                // Anything except 200, 210 and 211 ends the lookup. 202 gets its own "No match
                // found" message.
                if(sResult == "202")
                {
                    throw new Exception("No match found" + "\n" + "Error Code: " + sResult);
                }
                else
                {
                    throw new Exception("Query unsuccessful" + "\n" + "Error Code: " + sResult);
                }
            }

            CDEntry cdEntry;
            sResult = m_freeDbHelper.Read(queryResult, out cdEntry);
            // The read is accepted only when it returns "210"; any other code is reported with
            // that code.
            if(sResult != "210")
            {
                throw new Exception("Could not retrieve CD info" + "\n" + "Error Code: " + sResult);
            }

            return cdEntry;

        }

    }
}
