/*
 * Main window that hosts the converter tabs and the player buttons. On load it first builds the
 * licence object. If that throws, a message is shown and the window closes before any tab is
 * initialized. Otherwise it shows the licence state, calls InitControl on every tab, marks them
 * initialized and starts the video portal check. On closing, CloseControl runs only if that mark
 * was set, so a window closed early saves no tab settings. The player buttons forward to
 * ucConvertVideo, and message texts come from aConverter.xml through GetXmlText.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using HDX4VideoSitesWatcher;
using Ralbevel.Common;

namespace aConverter
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// The outcome of the update check, handed to wndUpdate. NoVersionFound also covers a fetch
        /// or parse failure.
        /// </summary>
        public enum UpdateState
        {
            NoVersionFound,
            NoNewVersionFound,
            NewVersionFound
        };

        // Set before InitializeComponent, because the tabs' constructors already read them.
        public string g_sAppCompany = AppHelper.Instance.Company;
        public string g_sAppRegKey = AppHelper.Instance.RegistryPath;
        public string sAPPINSTALL_VERSION = AppHelper.Instance.InstallerVersion;
        /// <summary>
        /// Created with the window, but only started at the end of Window_Loaded, after every tab
        /// is initialized.
        /// </summary>
        public CVideoSitesWatcher PortalChecker = new CVideoSitesWatcher();

        /// <summary>
        /// Set in Window_Loaded; if its construction throws, the window closes instead.
        /// </summary>
        private RegSys regSys;
        /// <summary>
        /// Becomes true only after all six InitControl calls have returned. If one throws, it stays
        /// false and Window_Closing skips CloseControl, which on the audio tab writes its settings
        /// to the registry.
        /// </summary>
        private bool bControlsInitialized = false;

        public Window1()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the licence system the program does not run.
            try
            {
                regSys = new RegSys();
            }
            catch
            {
                new wndMessage(GetXmlText("/aConverter/Register/@TXT_NO_REGSYS")).ShowDialog();
                Close();
                return;
            }
            // This runs before the tabs load, so an expired demo shows its message and disables
            // the tabs first.
            ShowRegState();

            ucConvertVideo.InitControl();
            ucConvertAudio.InitControl();
            ucConvertPhoto.InitControl();
            ucDownload.InitControl();
            ucSearch.InitControl();
            ucSettings.InitControl();
            bControlsInitialized = true;

            PortalChecker.CheckVideoPortals(g_sAppCompany, AppHelper.Instance.Title);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!bControlsInitialized) return;
            ucConvertVideo.CloseControl();
            ucConvertAudio.CloseControl();
            ucConvertPhoto.CloseControl();
            ucDownload.CloseControl();
            ucSearch.CloseControl();
            ucSettings.CloseControl();
        }

        /// <summary>
        /// Reads a text attribute of aConverter.xml beside the program.
        /// </summary>
        public string GetXmlText(string sXPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(AppDomain.CurrentDomain.BaseDirectory + "aConverter.xml");
            // sXPath must select an existing node, because SelectSingleNode returns null for no
            // match and the Value access then throws. The file is loaded again on every call, from
            // the program's folder rather than the working directory.
            return doc.DocumentElement.SelectSingleNode(sXPath).Value;
        }

        /// <summary>
        /// Demo states show the days left and the serial box. An expired demo keeps the window
        /// open for a serial but disables every tab, so nothing converts or downloads.
        /// </summary>
        private void ShowRegState()
        {
            RegSys.RegStates regState = regSys.RegState;
            // The register panel is hidden only for REGISTERED. For example, REGISTEREDDEMO keeps
            // the tabs enabled but still shows the panel and the demo days.
            stackRegister.Visibility = (regState == RegSys.RegStates.REGISTERED) ? Visibility.Collapsed : Visibility.Visible;
            txtDemoDays.Text = regSys.RemainingDemoDays.ToString() + " / " + regSys.OverallDemoDays.ToString();
            tabMain.IsEnabled = (regState == RegSys.RegStates.REGISTERED || regState == RegSys.RegStates.FREEDEMO || regState == RegSys.RegStates.REGISTEREDDEMO);
            if (!tabMain.IsEnabled)
                new wndMessage(GetXmlText("/aConverter/Register/@TXT_EXPIRED")).ShowDialog();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The key type is shown appended to the message text. The ShowRegState call after it
            // then collapses the panel and enables the tabs if the new state allows it.
            RegSys.KeyType keyType = regSys.registerKey(txtSerial.Text);
            new wndMessage(GetXmlText("/aConverter/Register/@TXT_KEYTYPE") + keyType.ToString()).ShowDialog();
            ShowRegState();
        }

        /// <summary>
        /// The update file names the newest version and its download link:
        /// &lt;Update&gt;&lt;Version Value="1.2.0.0" Link="http://..."/&gt;&lt;/Update&gt;. A file that
        /// cannot be fetched or read leaves NoVersionFound.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateState updateState = UpdateState.NoVersionFound;
            string sDownloadUrl = null;
            try
            {
                XmlDocument docUpdate = new XmlDocument();
                // Any missing node or attribute, or a bad version string, throws here and falls
                // into the empty catch, leaving NoVersionFound with a null link.
                docUpdate.LoadXml(new WebClient().DownloadString(GetXmlText("/aConverter/Update/@UPDATE_FILE_URL")));
                XmlNode nodeVersion = docUpdate.DocumentElement.SelectSingleNode("/Update/Version");
                Version newestVersion = new Version(nodeVersion.Attributes["Value"].Value);
                sDownloadUrl = nodeVersion.Attributes["Link"].Value;
                updateState = (newestVersion > Assembly.GetExecutingAssembly().GetName().Version) ? UpdateState.NewVersionFound : UpdateState.NoNewVersionFound;
            }
            catch
            {
            }
            wndUpdate dlgUpdate = new wndUpdate(sDownloadUrl, regSys.GetRemainingUpdateDays(), updateState);
            // True only after the installer was downloaded: it is started and the program ends.
            if (dlgUpdate.ShowDialog() == true)
            {
                Process.Start(dlgUpdate.m_sTempUpdatePath);
                Close();
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            new wndAbout().ShowDialog();
        }

        private void btnPlayer_Play_Click(object sender, RoutedEventArgs e)
        {
            // Playback is stopped before it is started again. If PlayerPlay returns false, the
            // buttons keep their current state.
            ucConvertVideo.PlayerStop();
            if (ucConvertVideo.PlayerPlay())
            {
                btnPlayer_Play.Visibility = Visibility.Hidden;
                btnPlayer_Stop.Visibility = Visibility.Visible;
            }
        }

        private void btnPlayer_Stop_Click(object sender, RoutedEventArgs e)
        {
            ucConvertVideo.PlayerStop();
            // The buttons are swapped without checking what PlayerStop did.
            btnPlayer_Stop.Visibility = Visibility.Hidden;
            btnPlayer_Play.Visibility = Visibility.Visible;
        }

        private void btnPlayer_Back_Click(object sender, RoutedEventArgs e)
        {
            ucConvertVideo.PlayerBack();
        }

        private void btnPlayer_Next_Click(object sender, RoutedEventArgs e)
        {
            ucConvertVideo.PlayerNext();
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ucConvertVideo.PlayerSetVolume();
        }

        private void playerPosSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This runs on press and is paired with PlayerPositionSet on release; this window
            // forwards nothing from the slider between the two.
            ucConvertVideo.PlayerPositionInit();
        }

        private void playerPosSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ucConvertVideo.PlayerPositionSet();
        }
    }
}
