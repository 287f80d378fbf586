/*
 * Lets the user queue web video links, resolve each one to a direct file URL, and download the
 * checked entries one after another into a chosen folder. A link is first checked against the main
 * window's portal checker, then CFlvFinder resolves it on a BackgroundWorker. On success, a
 * FlashVideo row with a cleaned title is appended to the list view's ObservableCollection. A
 * download session walks that collection with DownloadIndex, running one HttpWebClient transfer at
 * a time, and each completion callback calls DownloadVideo again to chain to the next checked row.
 * Stopping or clearing sets bDownloadCanceled and pushes DownloadIndex past the end, so the next
 * DownloadVideo call ends the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using VideoSites;
using DownloadData;
using System.Xml;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.IO;
using System.Reflection;


namespace aConverter
{
    public partial class ctrlDownload : UserControl
    {
        /// <summary>
        /// Shared by the parse worker and the download code. The worker fills its title, URL,
        /// extension and cookies, which AddVideoToDownloadList and DownloadVideo read afterwards on
        /// the UI thread.
        /// </summary>
        private CFlvFinder flvFinder = new CFlvFinder();
        /// <summary>
        /// Taken from Application.Current.MainWindow, so the control must be created while the main
        /// window is a Window1. Settings, the registry key name and the portal checker all come
        /// from it.
        /// </summary>
        private Window1 mainWindow;
        private string stdUserFolder;

        /// <summary>
        /// Written by DoWork and read by RunWorkerCompleted; it carries the parse result in place
        /// of e.Result.
        /// </summary>
        private bool bUrlFound;
        private string sCurInputUrl;
        private BackgroundWorker WorkerLinkParser;
        private HttpWebClient VideoDownloadClient;
        private bool bDownloadCanceled;
        private bool bDownloading;
        /// <summary>
        /// During a session this points one past the row being downloaded, because DownloadVideo
        /// increments it after starting a transfer. The callbacks and the delete handler treat
        /// DownloadIndex - 1 as the active row.
        /// </summary>
        private int DownloadIndex;
        /// <summary>
        /// Target path of the transfer in progress, kept so a cancelled or failed transfer's
        /// partial file can be deleted.
        /// </summary>
        private string sCurDownloadPath;

        public ctrlDownload()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as Window1;

            // The assembly's company and title attributes are passed to CFlvFinder.Init.
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute asmTitle = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
            AssemblyCompanyAttribute asmCompany = (AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(asm, typeof(AssemblyCompanyAttribute));
            flvFinder.Init(asmCompany.Company, asmTitle.Title);


            stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Remove(0, Length - 1) keeps only the last character. For "C:\Data\Documents" that is
            // "s", so a backslash is appended; later code builds file paths by plain concatenation
            // and relies on that trailing separator.
            string sLastChar = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (sLastChar == "\\")
            {
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
            }

            TextboxTargetPath.Text = stdUserFolder;
            btnTargetPath.ToolTip = stdUserFolder;
        }

        /// <summary>
        /// Must run after the constructor. If the Download subkey is missing, OpenSubKey returns
        /// null and GetValue throws. The catch then creates the key holding the default folder set
        /// in the constructor, so the next start finds a stored path.
        /// </summary>
        public void InitControl()
        {
            string sRegPath = mainWindow.g_sAppRegKey + "\\Download";

            try
            {
                using (Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sRegPath))
                {
                    TextboxTargetPath.Text = (string)Key.GetValue("Path");
                }
            }
            catch
            {
                using (Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sRegPath))
                    Key.SetValue("Path", TextboxTargetPath.Text);
            }
        }

        /// <summary>
        /// Counterpart of InitControl: CreateSubKey opens or creates the key, and the text box
        /// value is stored as it stands, whether or not that folder exists.
        /// </summary>
        public void CloseControl()
        {
            string sRegPath = mainWindow.g_sAppRegKey + "\\Download";
            using (Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sRegPath))
                Key.SetValue("Path", TextboxTargetPath.Text);
        }

        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog targetFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog starts in the documents folder each time, not in the folder currently
            // shown in the text box.
            targetFolderDialog.SelectedPath = stdUserFolder;

            if (targetFolderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            string sFolderName = targetFolderDialog.SelectedPath;
            // Same last-character test as the constructor: "D:\Videos" becomes "D:\Videos\", while
            // a root such as "D:\" already ends in a separator and is kept.
            string sLastChar = sFolderName.Remove(0, sFolderName.Length - 1);
            if (sLastChar != "\\")
            {
                sFolderName = sFolderName + "\\";
            }

            TextboxTargetPath.Text = sFolderName;
            btnTargetPath.ToolTip = sFolderName;
        }

        private void btnAddLink_Click(object sender, RoutedEventArgs e)
        {
            // An empty link is ignored without a message; any other text goes on to the portal
            // check.
            string sLink = txtVideoLink.Text;
            if (sLink.Length <= 0)
                return;

            AddItemToDownloadList(sLink);
        }

        private void txtVideoLink_KeyDown(object sender, KeyEventArgs e)
        {

        }

        public void AddItemToDownloadList(string inputurl)
        {
            // Message texts are read from attributes of aConverter.xml in the application folder.
            // The file is loaded again on every call, and each attribute looked up must exist in
            // it.
            string path = AppDomain.CurrentDomain.BaseDirectory;
            path += "aConverter.xml";

            XmlDocument myDoc = new XmlDocument();
            myDoc.Load(path);

            XmlElement myRoot = myDoc.DocumentElement;

            // check if portal is saveable
            if (!mainWindow.PortalChecker.IsPortalDownloadable(inputurl))
            {
                XmlNode myMsg = myRoot.SelectSingleNode("/aConverter/Messages/@MSG_NOT_DOWNLOADABLE");
                wndMessage msg = new wndMessage(myMsg.Value);
                msg.Show();
                return;
            }

            // The worker reads the URL from this field and the results from flvFinder's shared
            // state, so while one parse is in flight another link is not taken.
            if (WorkerLinkParser != null && WorkerLinkParser.IsBusy)
                return;
            // Stored before the worker starts, because DoWork reads the URL from this field rather
            // than from an argument.
            sCurInputUrl = inputurl;

            // IsChecked is bool?, and this cast needs the check box to be in a definite checked or
            // unchecked state.
            flvFinder.bEnableMp4 = (bool)mainWindow.ucSettings.checkBox_EnableHq.IsChecked;

            // nico login params
            if (inputurl.Contains("nicovideo.jp"))
            {
                // A nicovideo.jp link needs both the e-mail address and the password from the
                // settings. If either is empty, a message is shown and no parse starts.
                if (mainWindow.ucSettings.pwd_NicoPassword.Password.Equals(string.Empty) || mainWindow.ucSettings.txtBox_NicoEmailAddress.Text.Equals(string.Empty))
                {
                    XmlNode myMsg = myRoot.SelectSingleNode("/aConverter/Messages/@MSG_NICODATAMISSING");
                    wndMessage msg = new wndMessage(myMsg.Value);
                    msg.Show();

                    return;
                }

                flvFinder.NicoEmailAddress = mainWindow.ucSettings.txtBox_NicoEmailAddress.Text;
                flvFinder.NicoPassword = mainWindow.ucSettings.pwd_NicoPassword.Password;
            }

            // start parsing process in background wroker thread
            WorkerLinkParser = new BackgroundWorker();
            // A new worker is built for each link, so handlers never pile up on one instance.
            // Because it is started from the UI thread, RunWorkerCompleted comes back on that
            // thread and may touch controls.
            WorkerLinkParser.DoWork += new DoWorkEventHandler(WorkerLinkParser_DoWork);
            WorkerLinkParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerLinkParser_RunWorkerCompleted);
            WorkerLinkParser.RunWorkerAsync();
        }

        private void WorkerLinkParser_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread and touches only flvFinder and bUrlFound. Any exception from
            // GetVideoUrl counts as a failed lookup rather than reaching the completed handler.
            String url = sCurInputUrl;

            try
            {
                if (flvFinder.GetVideoUrl(url) == CFlvFinder.QueryResult.OK)
                    bUrlFound = true;
                else
                    bUrlFound = false;
            }
            catch
            {
                bUrlFound = false;
            }
        }

        private void WorkerLinkParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On success the link box is cleared; on failure it keeps its text, and the error
            // message is shown modally.
            if (bUrlFound)
            {
                // add sucessfull ripped url to download list
                AddVideoToDownloadList();
                txtVideoLink.Text = null;
            }
            else
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                path += "aConverter.xml";

                XmlDocument myDoc = new XmlDocument();
                myDoc.Load(path);

                XmlElement myRoot = myDoc.DocumentElement;
                XmlNode myMsg = myRoot.SelectSingleNode("/aConverter/Messages/@TXT_INVALID_LINK");
                wndMessage msg = new wndMessage(myMsg.Value);
                msg.ShowDialog();
            }
        }

        private void AddVideoToDownloadList()
        {
            // The scraped title becomes the file name. Characters Windows forbids in file names,
            // plus newline and tab, become spaces, and a few HTML entities become ASCII. Order
            // matters: &amp; is decoded after the umlaut entities, so "&amp;ouml;" ends as
            // "&ouml;", not "oe". Example: "Live: A/B?" becomes "Live  A B ".
            string sTitle = flvFinder.sFLVVideoTitle;
            sTitle = sTitle.Replace("\\", " ");
            sTitle = sTitle.Replace("/", " ");
            sTitle = sTitle.Replace("|", " ");
            sTitle = sTitle.Replace(":", " ");
            sTitle = sTitle.Replace("*", " ");
            sTitle = sTitle.Replace("?", " ");
            sTitle = sTitle.Replace("<", " ");
            sTitle = sTitle.Replace(">", " ");
            sTitle = sTitle.Replace("\"", " ");
            sTitle = sTitle.Replace("\n", " ");
            sTitle = sTitle.Replace("\t", " ");
            sTitle = sTitle.Replace("&auml;", "ae");
            sTitle = sTitle.Replace("&Auml;", "Ae");
            sTitle = sTitle.Replace("&ouml;", "oe");
            sTitle = sTitle.Replace("&Ouml;", "Oe");
            sTitle = sTitle.Replace("&uuml;", "ue");
            sTitle = sTitle.Replace("&Uuml;", "Ue");
            sTitle = sTitle.Replace("&szlig;", "ss");
            sTitle = sTitle.Replace("&amp;", "&");
            sTitle = sTitle.Replace("&#039;", "'");
            sTitle = sTitle.Replace("&#39;", "'");

            // New rows start checked, at 0 percent and with status "-", so the next session
            // includes them.
            FlashVideo newFlashVideo = new FlashVideo();
            newFlashVideo.FileName = sTitle;
            newFlashVideo.InputUrl = sCurInputUrl;
            newFlashVideo.FileLink = flvFinder.sFLVVideoUrl;
            newFlashVideo.FileExtension = flvFinder.FileExtension;
            newFlashVideo.IsSelected = true;
            newFlashVideo.ProgressValue = 0;
            newFlashVideo.Status = "-";

            // The list view's ItemsSource must be an ObservableCollection<FlashVideo>; with any
            // other source the as cast yields null and Add throws.
            ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
            videoList.Add(newFlashVideo);

            // start downloading immediatly ?
            if (mainWindow.ucSettings.checkBoxStartDownload.IsChecked == true)
            {
                // Calls the start handler with null arguments, and it returns at once if a session
                // is already running. A running session still reaches this new row, because
                // DownloadVideo compares against the current item count.
                btnStartDownload_Click(null, null);
            }
        }


        private void btnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            // bDownloading keeps a second session from starting over the first. It is set before
            // the folder check and cleared again if that check fails.
            if (bDownloading)
                return;

            if (listViewDownload.Items.Count <= 0)
                return;

            bDownloading = true;

            // check target download folder
            string sPath = AppDomain.CurrentDomain.BaseDirectory;
            sPath += "aConverter.xml";

            XmlDocument myDoc = new XmlDocument();
            myDoc.Load(sPath);

            XmlElement myRoot = myDoc.DocumentElement;

            // The target folder must already exist; nothing here creates it.
            if (!new DirectoryInfo(TextboxTargetPath.Text).Exists)
            {
                XmlNode myMsg = myRoot.SelectSingleNode("/aConverter/Messages/@TXT_INVALID_PATH");
                wndMessage msg = new wndMessage(myMsg.Value);
                msg.ShowDialog();

                bDownloading = false;
                return;
            }

            btnStartDownload.Visibility = Visibility.Hidden;
            btnStopDownload.Visibility = Visibility.Visible;

            // Each session starts from the top of the list; DownloadVideo skips unchecked rows,
            // including rows unchecked by earlier successful downloads.
            DownloadIndex = 0;
            DownloadVideo();
        }


        void DownloadVideo()
        {
            // Advances DownloadIndex to the first checked row at or after it; the loop exits only
            // through its breaks. With rows checked as [no, yes, no] and DownloadIndex 0, it stops
            // at 1. If no checked row remains, DownloadIndex ends equal to the count and the else
            // branch closes the session.
            bool bFoundUncheckedItem = false;
            while (bFoundUncheckedItem == false)
            {
                if (listViewDownload.Items.Count <= DownloadIndex)
                    break;

                ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;

                if (videoList[DownloadIndex].IsSelected)
                    break;

                DownloadIndex++;
            }

            if (listViewDownload.Items.Count > DownloadIndex)
            {
                Uri myUri = null;
                FlashVideo myFlashVideo = null;

                bool bValidUrl = false;
                // A FileLink that is not a valid absolute URI makes the Uri constructor throw.
                // That row is skipped for the next checked one, and running off the end closes the
                // session the same way the else branch does.
                while (!bValidUrl)
                {
                    ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                    myFlashVideo = videoList[DownloadIndex];
                    try
                    {
                        myUri = new Uri(myFlashVideo.FileLink);
                        bValidUrl = true;
                    }
                    catch
                    {
                        DownloadIndex++;
                        // The next item tried must be a checked one, as in the scan above.
                        while (DownloadIndex < listViewDownload.Items.Count && !videoList[DownloadIndex].IsSelected)
                            DownloadIndex++;
                        if (DownloadIndex >= listViewDownload.Items.Count)
                        {
                            DownloadIndex = 0;
                            listViewDownload.SelectedIndex = DownloadIndex;

                            btnStartDownload.Visibility = Visibility.Visible;
                            btnStopDownload.Visibility = Visibility.Hidden;

                            bDownloading = false;
                            return;
                        }
                    }
                }

                // Path is folder text plus title plus extension with no separator added, which is
                // why the folder text keeps a trailing backslash.
                string sFilePath = null;
                sFilePath = TextboxTargetPath.Text + myFlashVideo.FileName + myFlashVideo.FileExtension;

                FileInfo fInfo = new FileInfo(sFilePath);

                // exists file with same name ?
                int indexAppend = 0;
                // An existing file is never overwritten: if "Clip.flv" exists, the code tries
                // "Clip 1.flv", then "Clip 2.flv", until a free name is found. The test is made
                // only before the transfer starts.
                while (fInfo.Exists)
                {
                    indexAppend++;
                    sFilePath = TextboxTargetPath.Text + myFlashVideo.FileName + " " + indexAppend + myFlashVideo.FileExtension;
                    fInfo = new FileInfo(sFilePath);
                }

                // setup webclient for ripping
                VideoDownloadClient = new HttpWebClient();
                // A fresh client per file, with both callbacks attached before the asynchronous
                // start.
                VideoDownloadClient.DownloadProgressChanged += DownloadProgressCallback;
                VideoDownloadClient.DownloadFileCompleted += DownloadFileCompletedCallback;
                VideoDownloadClient.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)");

                // Cookies collected by flvFinder while resolving links are handed to the download
                // client when present.
                if (flvFinder.g_cookies != null)
                    VideoDownloadClient.Cookies = flvFinder.g_cookies;

                sCurDownloadPath = sFilePath;
                VideoDownloadClient.DownloadFileAsync(myUri, sFilePath);


                // Incremented only after the transfer starts, which makes DownloadIndex - 1 the
                // active row for the callbacks.
                DownloadIndex++;
            }
            else
            {
                // Reached when no checked row is left, or when a stop or clear has pushed
                // DownloadIndex to the count. Only in the stop case is the last target file, left
                // partial by the cancelled transfer, deleted.
                if (bDownloadCanceled)
                {
                    bDownloadCanceled = false;
                    // delete broken file
                    System.IO.File.Delete(sCurDownloadPath);
                }

                // Resets the session: index back to 0, first row selected, start button shown
                // again, and bDownloading cleared so a new start is allowed.
                DownloadIndex = 0;
                listViewDownload.SelectedIndex = DownloadIndex;

                btnStartDownload.Visibility = Visibility.Visible;
                btnStopDownload.Visibility = Visibility.Hidden;

                bDownloading = false;
            }
        }


        private void DownloadProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // After a stop, DownloadIndex has been moved to the count, so DownloadIndex - 1 would
            // name a different row; progress is ignored then.
            if (!bDownloadCanceled)
            {
                ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                FlashVideo myFlashVideo = videoList[DownloadIndex-1];
                myFlashVideo.ProgressValue = e.ProgressPercentage;
            }
        }

        private void DownloadFileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            if (!bDownloadCanceled && e.Error != null)
            {
                // A failed transfer is not done: the item stays checked for a later run and its
                // broken file is removed.
                System.IO.File.Delete(sCurDownloadPath);
            }
            else if (!bDownloadCanceled)
            {
                ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                // The finished row is unchecked and marked with the done text from aConverter.xml,
                // so a later session skips it.
                FlashVideo myFlashVideo = videoList[DownloadIndex - 1];

                myFlashVideo.ProgressValue = 100;

                string path = AppDomain.CurrentDomain.BaseDirectory;
                path += "aConverter.xml";

                XmlDocument myDoc = new XmlDocument();
                myDoc.Load(path);

                XmlElement myRoot = myDoc.DocumentElement;
                XmlNode myNode = myRoot.SelectSingleNode("/aConverter/Download/@TXT_DL_DONE");
                myFlashVideo.Status = myNode.Value;
                myFlashVideo.IsSelected = false;
            }

            // Runs on success, failure and cancel alike; this call is what chains the queue to the
            // next checked item or ends the session.
            DownloadVideo();
        }

        private void btnStopDownload_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing before the first download has created a client.
            if (VideoDownloadClient == null)
                return;

            // Sets the flag and moves DownloadIndex past the end. The completion callback, which
            // still fires for the cancelled transfer, then sends DownloadVideo into its ending
            // branch, which deletes the partial file.
            VideoDownloadClient.CancelAsync();
            bDownloadCanceled = true;
            DownloadIndex = listViewDownload.Items.Count;
        }

        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the list view's highlighted row, which is separate from the IsSelected check
            // mark that decides what gets downloaded.
            if (listViewDownload.Items.Count <= 0)
                return;

            if ((listViewDownload.SelectedIndex < 0) || (listViewDownload.SelectedIndex >= listViewDownload.Items.Count))
                return;

            if (listViewDownload.Items.Count == 0)
                return;

            int nIndex = listViewDownload.SelectedIndex;

            ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
            FlashVideo myFlashVideo = videoList[nIndex];
            // Checking a row puts it back in the queue; a running session still reaches it if it
            // lies at or after DownloadIndex.
            myFlashVideo.IsSelected = true;
        }

        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
                return;

            if ((listViewDownload.SelectedIndex < 0) || (listViewDownload.SelectedIndex >= listViewDownload.Items.Count))
                return;

            if (listViewDownload.Items.Count == 0)
                return;

            int nIndex = listViewDownload.SelectedIndex;

            ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
            FlashVideo myFlashVideo = videoList[nIndex];
            // Unchecking a row the running session has not reached yet makes DownloadVideo skip
            // it; the active transfer is not affected.
            myFlashVideo.IsSelected = false;
        }

        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int nCount = listViewDownload.Items.Count;
            if (nCount == 0)
                return;

            // Applies to every row, including the one being downloaded; that transfer continues,
            // and on success its row is unchecked again.
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                FlashVideo myFlashVideo = videoList[nIndex];
                myFlashVideo.IsSelected = true;
            }
        }

        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int nCount = listViewDownload.Items.Count;
            if (nCount == 0)
                return;

            // The active transfer keeps running; when it completes, DownloadVideo finds no checked
            // row and ends the session.
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                FlashVideo myFlashVideo = videoList[nIndex];
                myFlashVideo.IsSelected = false;
            }
        }

        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
                return;

            if ((listViewDownload.SelectedIndex < 0) || (listViewDownload.SelectedIndex >= listViewDownload.Items.Count))
                return;

            if (listViewDownload.Items.Count == 0)
                return;

            int nIndex = listViewDownload.SelectedIndex;

            // While a download runs, the active item is at DownloadIndex - 1, so removing it here
            // is refused when a client exists. Removing an item before it moves it up one place.
            if (DownloadIndex != nIndex + 1 || VideoDownloadClient == null)
            {
                ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                videoList.RemoveAt(nIndex);
                // Example: with DownloadIndex 3 the active row is 2. Deleting row 0 moves the
                // active row to 1, and DownloadIndex drops to 2, so DownloadIndex - 1 still names
                // it.
                if (nIndex < DownloadIndex)
                    DownloadIndex--;
            }

            // Refreshes the default view so the list view redraws, whether or not a row was
            // removed.
            ICollectionView view = CollectionViewSource.GetDefaultView(listViewDownload.ItemsSource);
            view.Refresh();
        }

        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count == 0)
                return;

            // A running transfer is cancelled before the list is cleared; the client of a finished
            // session is left alone.
            if (VideoDownloadClient != null && bDownloading)
            {
                try
                {
                    VideoDownloadClient.CancelAsync();
                    bDownloadCanceled = true;
                    // DownloadIndex keeps the old count while the list becomes empty. The
                    // cancelled transfer's completion callback then calls DownloadVideo, which
                    // takes its ending branch, deletes the partial file and restores the buttons.
                    DownloadIndex = listViewDownload.Items.Count;

                    ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                    videoList.Clear();
                }
                catch
                {
                }
            }
            else
            {
                // No session is running, so the rows are simply removed; DownloadIndex is reset by
                // the next start.
                ObservableCollection<FlashVideo> videoList = listViewDownload.ItemsSource as ObservableCollection<FlashVideo>;
                videoList.Clear();
            }
        }
    }
}
