/*
 * Runs a keyword video search across the checked portals one portal at a time and lists the
 * results as thumbnails under a logo header for each portal. A start click checks the input,
 * resets every portal checkbox's Tag to 0 and calls ParseVideoSites. That method picks the first
 * checked, visible portal whose Tag is still 0, marks it 1 and starts a background worker that
 * asks the lookup object for results and counts the usable rows. The completion handler runs on
 * the UI thread, adds the header, a message or one thumbnail per counted row, adds to the running
 * total and calls ParseVideoSites again. The chain ends when no portal with Tag 0 is left or the
 * cancel flag is seen; the other handlers play, queue, copy or open the selected thumbnail's
 * links, and the chosen result count is kept in the registry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using ThumbContainer;
using VideoSites;
using SearchAnimationControl;


namespace aConverter
{
    /// <summary>
    /// Interaction logic for ctrlMediaSearch.xaml
    /// </summary>
    public partial class ctrlMediaSearch : UserControl
    {
        /// <summary>
        /// Main window cast with 'as', so it is null when the main window is not a Window1. The
        /// registry key name, the per-portal availability flags and the download list are all
        /// reached through it.
        /// </summary>
        Window1 mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        /// <summary>
        /// One worker is reused for every portal. RunWorkerAsync throws while the worker is busy,
        /// so it is only started again from the completion chain, after the previous run has ended.
        /// </summary>
        private BackgroundWorker WorkerSiteParser = new BackgroundWorker();
        /// <summary>
        /// Lookup object for the portal being searched. ParseVideoSites replaces it for each
        /// portal, and the worker, the completion handler and the cancel button all read the
        /// current one.
        /// </summary>
        CLookUpSite vpLookupSite;

        /// <summary>
        /// Number of usable rows found for the current portal. ParseVideoSites resets it, the
        /// worker counts it up, and the completion handler forces it to 0 when the portal cannot be
        /// searched; it bounds the thumbnail loop.
        /// </summary>
        int vpItemsPerPortal;
        /// <summary>
        /// Set when the worker stops at an empty or missing row, and by the completion handler when
        /// a portal cannot be searched.
        /// </summary>
        bool bNoMoreItems;
        /// <summary>
        /// Raised by the cancel button. The worker stops counting when it sees it, and the next
        /// ParseVideoSites call restores the idle UI and clears it.
        /// </summary>
        bool bParserCanceled;

        /// <summary>
        /// Search text and result count are copied from the controls at start, so the worker reads
        /// these fields and never the controls.
        /// </summary>
        string vpSearchString;
        int vpSearchCount;
        /// <summary>
        /// Running total over all searchable portals of this run, shown when the chain finishes.
        /// </summary>
        int vpSearchResults;
        /// <summary>
        /// True from a valid start until the chain ends or is cancelled; a second start click is
        /// ignored while it is set.
        /// </summary>
        bool bSearching;
        /// <summary>
        /// Portal the worker is running for; the completion handler uses it to pick the header
        /// image and the availability flag.
        /// </summary>
        ePORTAL_TYPE ePortal;

        /// <summary>
        /// Browser and host of the embedded player panel; the host wraps the browser so it can sit
        /// inside the WPF grid.
        /// </summary>
        System.Windows.Forms.WebBrowser browser;
        WindowsFormsHost host;
        /// <summary>
        /// File link of the item now shown in the player, used by the add-URL button; it stays null
        /// until a player has been opened.
        /// </summary>
        string sCurPlayerUrl;

        /// <summary>
        /// The order of these values does not set the search order; the if chain in ParseVideoSites
        /// does.
        /// </summary>
        private enum ePORTAL_TYPE { NONE, YOUTUBE, MYVIDEO, CLIPFISH, IFILM, 
                                    DAILYMOTION, BLIPTV, SEVENLOAD, GOOGLEVIDEO,
                                    YAHOO, METACAFE, MYSPACE };

        /// <summary>
        /// Hooks the worker events once, then checks every portal, so a new control searches all
        /// visible portals by default.
        /// </summary>
        public ctrlMediaSearch()
        {
            InitializeComponent();

            WorkerSiteParser.DoWork += new DoWorkEventHandler(WorkerSiteParser_DoWork);
            WorkerSiteParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerSiteParser_RunWorkerCompleted);

            // Called with null arguments because the check-all handler never reads them.
            portalMenuCheckAll_Click(null, null);
        }

        /// <summary>
        /// Restores the saved result-count index from the current user's registry under the
        /// application key plus "Search". If the key is missing, OpenSubKey returns null and the
        /// dereference throws. If the value is missing, the null cast throws. In either case the
        /// catch writes the current index, so the value exists at the next start.
        /// </summary>
        public void InitControl()
        {
            string keyAConverter = mainWindow.g_sAppRegKey + "\\Search";
            try
            {
                using (RegistryKey rkRead = Registry.CurrentUser.OpenSubKey(keyAConverter))
                    ComboBoxSearchCount.SelectedIndex = (int)rkRead.GetValue("Count");
            }
            catch
            {
                // CreateSubKey opens the key if it exists and creates it otherwise.
                using (RegistryKey rkWrite = Registry.CurrentUser.CreateSubKey(keyAConverter))
                    rkWrite.SetValue("Count", ComboBoxSearchCount.SelectedIndex, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Saves the selected count index as a DWORD when the control is closed; InitControl reads
        /// it back at the next start.
        /// </summary>
        public void CloseControl()
        {
            string keyAConverter = mainWindow.g_sAppRegKey + "\\Search";
            using (RegistryKey rkWrite = Registry.CurrentUser.CreateSubKey(keyAConverter))
                rkWrite.SetValue("Count", ComboBoxSearchCount.SelectedIndex, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Enter starts a search only while the start button is visible. The button is hidden
        /// during a search, so a running search cannot be restarted from the keyboard.
        /// </summary>
        private void txtSearchString_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (btnStartSearch.Visibility == Visibility.Hidden)
            {
                return;
            }

            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnStartSearch_Click(null,null);
            }
        }

        /// <summary>
        /// Starts a new search run. It is ignored for empty text or while a run is in progress;
        /// otherwise it resets the list, the totals and the portal marks and hands control to
        /// ParseVideoSites.
        /// </summary>
        public void btnStartSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtSearchString.Text.Length == 0)
            {
                return;
            }

            if (true == bSearching)
            {
                return;
            }

            // The list and the total are cleared before each run, so results of an earlier run
            // never mix with new ones.
            SearchResultList.Items.Clear();
            vpSearchResults = 0;
            // The combo text is parsed as a base-10 integer. Non-numeric text makes Convert throw,
            // and the search does not start.
            vpSearchCount = Convert.ToInt32(ComboBoxSearchCount.Text, 10);
            vpSearchString = txtSearchString.Text;
            
            // Tag 0 means the portal has not been searched in this run, and ParseVideoSites sets
            // it to 1 after launching it. The reset must come before the check below: after a
            // finished run every searched tag is 1, and without the reset no portal would be
            // eligible.
            CheckboxYouTube.Tag = 0;
            CheckboxMyVideo.Tag = 0;
            CheckboxClipFish.Tag = 0;
            CheckboxGoogleVideo.Tag = 0;
            CheckboxDailymotion.Tag = 0;
            CheckboxIFILM.Tag = 0;
            CheckboxBlipTV.Tag = 0;
            CheckboxSevenLoad.Tag = 0;
            CheckboxYahoo.Tag = 0;
            CheckboxMetacafe.Tag = 0;
            CheckboxMySpace.Tag = 0;
            
            // Same conditions and order as in ParseVideoSites, used here only to decide whether at
            // least one portal is eligible. Because the tags were just reset, this holds exactly
            // when some portal checkbox is both checked and visible. IsChecked is nullable, so an
            // indeterminate box counts as unchecked.
            bool bSearch = false;
            if (true == CheckboxBlipTV.IsChecked && CheckboxBlipTV.IsVisible && (int)CheckboxBlipTV.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxClipFish.IsChecked && CheckboxClipFish.IsVisible && (int)CheckboxClipFish.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxDailymotion.IsChecked && CheckboxDailymotion.IsVisible && (int)CheckboxDailymotion.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxGoogleVideo.IsChecked && CheckboxGoogleVideo.IsVisible && (int)CheckboxGoogleVideo.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxIFILM.IsChecked && CheckboxIFILM.IsVisible && (int)CheckboxIFILM.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxMetacafe.IsChecked && CheckboxMetacafe.IsVisible && (int)CheckboxMetacafe.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxMySpace.IsChecked && CheckboxMySpace.IsVisible && (int)CheckboxMySpace.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxMyVideo.IsChecked && CheckboxMyVideo.IsVisible && (int)CheckboxMyVideo.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxSevenLoad.IsChecked && CheckboxSevenLoad.IsVisible && (int)CheckboxSevenLoad.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxYahoo.IsChecked && CheckboxYahoo.IsVisible && (int)CheckboxYahoo.Tag == 0)
            {
                bSearch = true;
            }
            else if (true == CheckboxYouTube.IsChecked && CheckboxYouTube.IsVisible && (int)CheckboxYouTube.Tag == 0)
            {
                bSearch = true;
            }
            else
            {
                bSearch = false;
            }

            if (false == bSearch)
            {
                // The message text is read from an attribute in aConverter.xml in the
                // application's base directory and shown in a modal dialog before returning.
                string sXMLMsgFile = AppDomain.CurrentDomain.BaseDirectory;
                sXMLMsgFile += "aConverter.xml";

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sXMLMsgFile);

                XmlElement root = xmlDoc.DocumentElement;

                // load msg of messagbox from xml
                XmlNode node = root.SelectSingleNode("/aConverter/Messages/@TXT_NO_PORTALS_SEL");
                wndMessage wndMsgNoPortalSelected = new wndMessage(node.Value);
                wndMsgNoPortalSelected.ShowDialog();
                return;
            }

            // The flag is set before the chain starts so that re-entry is blocked at once. Any
            // open player is closed, and the result count shows "-" until the chain finishes.
            bSearching = true;
            btnCloseWebPlayer_Click(null, null);            
            txtSearchResult.Text = "-";

            // Hiding the start button also disables the Enter key path in txtSearchString_KeyDown.
            GridSearching.Visibility = System.Windows.Visibility.Visible;
            btnStartSearch.Visibility = System.Windows.Visibility.Hidden;
            btnSearchCancel.Visibility = System.Windows.Visibility.Visible;

            // Launches the first eligible portal; later portals are launched from the completion
            // handler.
            ParseVideoSites();
        }

        private void btnSearchCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            vpLookupSite.CancelSearch();
            bParserCanceled = true;
        }

        /// <summary>
        /// One step of the search chain: it either launches the next eligible portal on the worker
        /// or ends the run.
        /// </summary>
        private void ParseVideoSites()
        {
            // The per-portal count is reset before each launch, so a worker that fails early
            // leaves 0 and not the previous portal's count.
            vpItemsPerPortal = 0;

            // On cancel, the idle UI is restored and both flags are cleared so the next start
            // begins fresh.
            if(true == bParserCanceled)
            {
                btnStartSearch.Visibility = System.Windows.Visibility.Visible;
                btnSearchCancel.Visibility = System.Windows.Visibility.Hidden;
                GridSearching.Visibility = System.Windows.Visibility.Collapsed;

                bParserCanceled = false;
                bSearching = false;
                return;
            }

            // The order of these branches fixes the search order. Each call takes the first
            // checked, visible portal with Tag 0 and sets its Tag to 1, so the next call moves on.
            // Example: with only two portals checked, the first call launches one, its completion
            // launches the other, and the third call reaches the final else. The lookup object and
            // ePortal are assigned before RunWorkerAsync because the worker and the completion
            // handler read them.
            if (true == CheckboxBlipTV.IsChecked && CheckboxBlipTV.IsVisible && (int)CheckboxBlipTV.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.blip.tv");
                ePortal = ePORTAL_TYPE.BLIPTV;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxBlipTV.Tag = 1;
            }
            else if (true == CheckboxClipFish.IsChecked && CheckboxClipFish.IsVisible && (int)CheckboxClipFish.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.clipfish.de");
                ePortal = ePORTAL_TYPE.CLIPFISH;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxClipFish.Tag = 1;
            }
            else if (true == CheckboxDailymotion.IsChecked && CheckboxDailymotion.IsVisible && (int)CheckboxDailymotion.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.dailymotion.com");
                ePortal = ePORTAL_TYPE.DAILYMOTION;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxDailymotion.Tag = 1;
            }
            else if (true == CheckboxGoogleVideo.IsChecked && CheckboxGoogleVideo.IsVisible && (int)CheckboxGoogleVideo.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://video.google.de");
                ePortal = ePORTAL_TYPE.GOOGLEVIDEO;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxGoogleVideo.Tag = 1;
            }
            else if (true == CheckboxIFILM.IsChecked && CheckboxIFILM.IsVisible && (int)CheckboxIFILM.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.ifilm.com");
                ePortal = ePORTAL_TYPE.IFILM;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxIFILM.Tag = 1;
            }
            else if (true == CheckboxMetacafe.IsChecked && CheckboxMetacafe.IsVisible && (int)CheckboxMetacafe.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.metacafe.com");
                ePortal = ePORTAL_TYPE.METACAFE;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxMetacafe.Tag = 1;
            }
            else if (true == CheckboxMySpace.IsChecked && CheckboxMySpace.IsVisible && (int)CheckboxMySpace.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.vimeo.com");
                ePortal = ePORTAL_TYPE.MYSPACE;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxMySpace.Tag = 1;
            }
            else if (true == CheckboxMyVideo.IsChecked && CheckboxMyVideo.IsVisible && (int)CheckboxMyVideo.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.myvideo.de");
                ePortal = ePORTAL_TYPE.MYVIDEO;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxMyVideo.Tag = 1;
            }
            else if (true == CheckboxSevenLoad.IsChecked && CheckboxSevenLoad.IsVisible && (int)CheckboxSevenLoad.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://de.sevenload.com");
                ePortal = ePORTAL_TYPE.SEVENLOAD;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxSevenLoad.Tag = 1;
            }
            else if (true == CheckboxYahoo.IsChecked && CheckboxYahoo.IsVisible && (int)CheckboxYahoo.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://video.yahoo.com");
                ePortal = ePORTAL_TYPE.YAHOO;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxYahoo.Tag = 1;
            }
            else if (true == CheckboxYouTube.IsChecked && CheckboxYouTube.IsVisible && (int)CheckboxYouTube.Tag == 0)
            {
                vpLookupSite = new CLookUpSite("http://www.youtube.com");
                ePortal = ePORTAL_TYPE.YOUTUBE;
                WorkerSiteParser.RunWorkerAsync();
                CheckboxYouTube.Tag = 1;
            }
            else
            {
                // No eligible portal is left, so the run ends: the buttons are restored, the
                // accumulated total is shown and re-entry is allowed again.
                btnStartSearch.Visibility = System.Windows.Visibility.Visible;
                btnSearchCancel.Visibility = System.Windows.Visibility.Hidden;
                GridSearching.Visibility = System.Windows.Visibility.Collapsed;
                txtSearchResult.Text = vpSearchResults.ToString();
                bSearching = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and touches no controls. It asks the lookup for results,
        /// then counts rows from index 0 until a row has title, image and link all null, an index
        /// throws, the requested count is reached or cancel is seen. Example: count 10, with the
        /// lookup filling 4 rows and row 4 all null, gives vpItemsPerPortal 4. If AnalyzeResults
        /// throws, the worker ends with the count at 0 and the completion handler still runs.
        /// </summary>
        private void WorkerSiteParser_DoWork(object sender, DoWorkEventArgs e)
        {
            bNoMoreItems = false;
            vpLookupSite.AnalyzeResults(vpSearchString, vpSearchCount);

            for (int i = 0; i < vpSearchCount; i++)
            {
                try
                {
                    if (  vpLookupSite.titles[i] == null 
                       && vpLookupSite.simages[i] == null
                       && vpLookupSite.links[i]  == null )
                    {
                        bNoMoreItems = true;
                        break;
                    }
                }
                catch { bNoMoreItems = true; break; }

                // The count is raised before the limit test, so a fully filled result ends with
                // exactly vpSearchCount.
                vpItemsPerPortal++;

                if (vpItemsPerPortal >= vpSearchCount)
                {
                    break;
                }

                if (true == bParserCanceled)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread once the worker has finished, so controls can be changed here
        /// and RunWorkerAsync can be called again.
        /// </summary>
        private void WorkerSiteParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GridSearching.Visibility = System.Windows.Visibility.Collapsed;

            // The display texts are loaded from the XML file each time a portal completes.
            string sXMLMsgFile = AppDomain.CurrentDomain.BaseDirectory;
            sXMLMsgFile += "aConverter.xml";

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sXMLMsgFile);

            XmlElement root = xmlDoc.DocumentElement;

            // load msg of messagbox from xml
            XmlNode nodeNoResults    = root.SelectSingleNode("/aConverter/Search/@TXT_NORESULTS");
            XmlNode nodeNotSearchable = root.SelectSingleNode("/aConverter/Messages/@MSG_NOT_SEARCHABLE");
            
            // The three-space prefix indents the message lines under the portal header.
            string sNoResults = "   " + nodeNoResults.Value;
            string sNotSearchable = "   " + nodeNotSearchable.Value;
            bool bNotSearchable = false;

            // Only one of these blocks matches, since ePortal holds a single portal. Each block
            // adds a logo header sized to the list width, then checks the main window's flag for
            // that portal. A portal that cannot be searched gets its count forced to 0, so it adds
            // no thumbnails and nothing to the total. A searchable portal with no rows gets a
            // no-results line instead.
            if (ePortal == ePORTAL_TYPE.BLIPTV)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoBlipTv.png"));
                ucHeader.PortalName = "bliptv";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_BlipTV)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.CLIPFISH)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoClipfish.png"));
                ucHeader.PortalName = "clipfish";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_Clipfish)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.DAILYMOTION)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoDailymotion.png"));
                ucHeader.PortalName = "dailymotion";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_Dailymotion)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.GOOGLEVIDEO)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoGoogle.png"));
                ucHeader.PortalName = "googlevideo";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_GoogleVideo)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.IFILM)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoiFilm.png"));
                ucHeader.PortalName = "ifilm";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_iFilm)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.METACAFE)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoMetacafe.png"));
                ucHeader.PortalName = "Metacafe";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_Metacafe)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.MYSPACE)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoMySpace.png"));
                ucHeader.PortalName = "MySpace";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_Vimeo)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.MYVIDEO)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoMyVideo.png"));
                ucHeader.PortalName = "myvideo";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_MyVideo)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.SEVENLOAD)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoSevenLoad.png"));
                ucHeader.PortalName = "sevenload";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_Sevenload)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.YAHOO)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoYahoo.png"));
                ucHeader.PortalName = "Yahoo";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_Yahoo)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            if (ePortal == ePORTAL_TYPE.YOUTUBE)
            {
                GroupSeperator.GSUserControl ucHeader = new GroupSeperator.GSUserControl();
                ucHeader.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoYouTube.png"));
                ucHeader.PortalName = "youtube";
                SearchResultList.Items.Add(ucHeader);
                ucHeader.Width = SearchResultList.Width;

                if (false == mainWindow.PortalChecker.search_YouTube)
                {
                    vpItemsPerPortal = 0;
                    bNoMoreItems = true;
                    bNotSearchable = true;
                    SearchResultList.Items.Add(sNotSearchable);
                }
                else if (vpItemsPerPortal <= 0)
                {
                    SearchResultList.Items.Add(sNoResults);
                }
            }

            // One thumbnail is added for each row the worker counted, taken from the lookup's
            // arrays at the same index.
            for (int i = 0; i < vpItemsPerPortal; i++)
            {
                ThumbContainer.UserControl1 ucThumb = new ThumbContainer.UserControl1();
                ucThumb.MovieLabel.Text = vpLookupSite.titles[i];

                // nodeNoResults is reused here to look up the caption texts. If an attribute or a
                // row value is missing, the throw skips the rest of this block, and the later
                // captions keep their defaults.
                try
                {
                    nodeNoResults = root.SelectSingleNode("/aConverter/Search/@ITEM_DURATION");
                    ucThumb.MovieDuration.Text = nodeNoResults.Value + " " + vpLookupSite.sPlayTimes[i];
                    nodeNoResults = root.SelectSingleNode("/aConverter/Search/@ITEM_VIEWS");
                    ucThumb.MovieViews.Text = nodeNoResults.Value + " " + vpLookupSite.sViews[i];
                    nodeNoResults = root.SelectSingleNode("/aConverter/Search/@ITEM_RATING");
                    ucThumb.MovieRating.Text = nodeNoResults.Value + " " + vpLookupSite.sRatings[i];
                }
                catch {}

                // A null or malformed image URI makes the Uri constructor throw; the thumbnail is
                // then added without a picture.
                try
                {
                    ucThumb.MovieThumb.Source = new BitmapImage(new Uri (vpLookupSite.simages[i]));
                }
                catch {}
                // Both links are stored on the thumbnail control, where the play, add, copy and
                // browser handlers read them back.
                ucThumb.FileLink = vpLookupSite.links[i];
                ucThumb.EmbeddedLink = vpLookupSite.sEmbeddedPlayer[i];
                SearchResultList.Items.Add(ucThumb);
            }

            // Adds to the total only for searchable portals. Example: portals yielding 4 and 6
            // rows make a total of 10.
            if (false == bNotSearchable)
            {
                vpSearchResults += vpItemsPerPortal;
            }

            // Continues the chain with the next portal; the run ends when ParseVideoSites finds
            // none left or sees the cancel flag.
            ParseVideoSites();
        }

        /// <summary>
        /// Only IsChecked is set, so hidden portals stay excluded by the IsVisible test when a
        /// search runs.
        /// </summary>
        private void portalMenuCheckAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckboxYouTube.IsChecked = true;
            CheckboxMyVideo.IsChecked = true;
            CheckboxClipFish.IsChecked = true;
            CheckboxGoogleVideo.IsChecked = true;
            CheckboxDailymotion.IsChecked = true;
            CheckboxIFILM.IsChecked = true;
            CheckboxBlipTV.IsChecked = true;
            CheckboxSevenLoad.IsChecked = true;
            CheckboxYahoo.IsChecked = true;
            CheckboxMetacafe.IsChecked = true;
            CheckboxMySpace.IsChecked = true;
        }

        private void portalMenuUncheckAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckboxYouTube.IsChecked = false;
            CheckboxMyVideo.IsChecked = false;
            CheckboxClipFish.IsChecked = false;
            CheckboxGoogleVideo.IsChecked = false;
            CheckboxDailymotion.IsChecked = false;
            CheckboxIFILM.IsChecked = false;
            CheckboxBlipTV.IsChecked = false;
            CheckboxSevenLoad.IsChecked = false;
            CheckboxYahoo.IsChecked = false;
            CheckboxMetacafe.IsChecked = false;
            CheckboxMySpace.IsChecked = false;
        }

        /// <summary>
        /// Shows the selected result's embedded player in a hosted browser. Selecting a header or
        /// message line makes the 'as' casts yield null, so the property access throws; the catch
        /// then disposes the new browser and returns.
        /// </summary>
        private void linkPlayer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0)
            {
                return;
            }
            if ((SearchResultList.SelectedIndex < 0) || (SearchResultList.SelectedIndex >= SearchResultList.Items.Count))
            {
                return;
            }

            if (0 == SearchResultList.Items.Count)
            {
                return;
            }

            // A player still open is closed before the next one is made.
            if (browser != null)
                btnCloseWebPlayer_Click(null, null);
            // A new browser is created for each play, after any previous player has been closed.
            browser = new System.Windows.Forms.WebBrowser();

            string sFileLink = null;
            string sEmbeddedPlayer = null;
            string sMovieLabel = null;

            try
            {
                sFileLink = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                sEmbeddedPlayer = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                sMovieLabel = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;
            }
            catch { browser.Dispose(); return; }

            // Kept so the add-URL button can queue the item that is playing.
            sCurPlayerUrl = sFileLink;

            string LEADHTML = "<html>\r\n<head>\r\n<title>MyTube</title>\r\n<style type=\"text/css\">html,body{overflow:auto;margin:0}</style>\r\n</head>\r\n<body bgcolor=\"#B7C0C7\">\r\n<!-- saved from url=(0014)about:internet -->";
            string TAILHTML = "</body>\r\n</html>";

            // The item's embedded player markup is wrapped in a minimal HTML page and loaded as
            // the browser's document text.
            browser.DocumentText = LEADHTML + "\r\n" + sEmbeddedPlayer + "\r\n" + TAILHTML;

            // The host carries the browser into the WPF grid; the panel is shown only after the
            // host is added.
            host = new WindowsFormsHost();
            host.Child = browser;

            gridPlayerHost.Children.Add(host);
            gridWebPlayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Disposes the player browser, empties the host grid and hides the panel. The empty catch
        /// lets this run when no player was ever created; the throw on the null browser then skips
        /// the remaining lines.
        /// </summary>
        private void btnCloseWebPlayer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                browser.Dispose();
                gridPlayerHost.Children.Clear();
                gridWebPlayer.Visibility = System.Windows.Visibility.Hidden;
            }
            catch { }
        }

        /// <summary>
        /// Queues the selected result's file link in the main window's download list. Headers and
        /// message lines fail the cast and end in the catch.
        /// </summary>
        private void linkAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0)
            {
                return;
            }
            if ((SearchResultList.SelectedIndex < 0) || (SearchResultList.SelectedIndex >= SearchResultList.Items.Count))
            {
                return;
            }

            if (0 == SearchResultList.Items.Count)
            {
                return;
            }

            string sFileLink = null;
            string sEmbeddedPlayer = null;
            string sMovieLabel = null;

            try
            {
                sFileLink = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                sEmbeddedPlayer = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                sMovieLabel = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;
            }
            catch { return; }

            mainWindow.ucDownload.AddItemToDownloadList(sFileLink);
        }

        /// <summary>
        /// Copies the selected file link to the clipboard. Passing true keeps the data there after
        /// the application exits, and a null link throws and is swallowed by the catch.
        /// </summary>
        private void linkCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0)
            {
                return;
            }
            if ((SearchResultList.SelectedIndex < 0) || (SearchResultList.SelectedIndex >= SearchResultList.Items.Count))
            {
                return;
            }

            if (0 == SearchResultList.Items.Count)
            {
                return;
            }

            string sFileLink = null;
            string sEmbeddedPlayer = null;
            string sMovieLabel = null;

            try
            {
                sFileLink = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                sEmbeddedPlayer = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                sMovieLabel = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;

                System.Windows.Clipboard.SetDataObject(sFileLink, true);
            }
            catch { return; }
        }

        /// <summary>
        /// Opens the selected result's file link in the system browser through GoToWebPage.
        /// </summary>
        private void linkBrowser_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0)
            {
                return;
            }
            if ((SearchResultList.SelectedIndex < 0) || (SearchResultList.SelectedIndex >= SearchResultList.Items.Count))
            {
                return;
            }

            if (0 == SearchResultList.Items.Count)
            {
                return;
            }

            string sFileLink = null;
            string sEmbeddedPlayer = null;
            string sMovieLabel = null;

            try
            {
                sFileLink = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).FileLink;
                sEmbeddedPlayer = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).EmbeddedLink;
                sMovieLabel = (SearchResultList.Items[SearchResultList.SelectedIndex] as ThumbContainer.UserControl1).MovieLabel.Text;
            }
            catch { return; }

            GoToWebPage(sFileLink);
        }

        /// <summary>
        /// Queues the link of the item currently in the player; sCurPlayerUrl stays null until a
        /// player has been opened.
        /// </summary>
        private void btnAddURLtoDownload_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.ucDownload.AddItemToDownloadList(sCurPlayerUrl);
        }

        /// <summary>
        /// A double click uses the same selection guards as the link buttons and then plays the
        /// item.
        /// </summary>
        private void SearchResultList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0)
            {
                return;
            }
            if ((SearchResultList.SelectedIndex < 0) || (SearchResultList.SelectedIndex >= SearchResultList.Items.Count))
            {
                return;
            }

            if (0 == SearchResultList.Items.Count)
            {
                return;
            }

            linkPlayer_Click(null, null);
        }

        /// <summary>
        /// Opens the link only if it parses as an absolute http or https URI. Other input, such as
        /// a host name with no scheme or another scheme, is dropped silently. Process.Start hands
        /// the URI to the shell's default handler, and a start failure is swallowed.
        /// </summary>
        private void GoToWebPage(string WebUrl)
        {
            Uri webUri;
            if (!Uri.TryCreate(WebUrl, UriKind.Absolute, out webUri)
                || (webUri.Scheme != Uri.UriSchemeHttp && webUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            System.Diagnostics.Process pBrowser = new System.Diagnostics.Process();

            pBrowser.StartInfo.FileName = webUri.AbsoluteUri;

            try { pBrowser.Start(); }

            catch { };
            return;
        }

    }
}
