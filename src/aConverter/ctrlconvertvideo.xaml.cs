/*
 * Runs the video conversion page. The user gathers video files or DVD titles into one of two list
 * views, picks an XML profile and a quality level, and the rows are converted one after another by
 * a batch encoder. The profile chosen in comboFormat feeds SyncVideoProfile, which fills the
 * bitrate, screen size, frame rate and audio combos with minimum, middle and maximum choices.
 * SetXMLVideoProfile writes the chosen values back into a fresh copy of that XML before each job.
 * Conversion is a chain, not a loop: btnStartVideoConvert_Click starts the first selected row, and
 * each later row starts from OnConvertStop, with iCurConvertIndex, iSelectedCur and
 * bConvertCanceled carrying state between calls. eSourceType decides which list conversion, cut
 * saving and playback read, and settings persist in the registry under the main window's key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using HDX4MediaConverter2;
using HDX4MediaPlayer2;
using System.IO;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Collections.ObjectModel;

namespace aConverter
{
	public partial class ctrlConvertVideo : UserControl
	{
		/// <summary>
		/// FILE is 0 and DVD is 1.
		/// </summary>
		enum eSOURCE_TYPE { 
			/// <summary>
			/// NONE is never assigned in this control. A new control's eSourceType holds the
			/// default value 0, SOURCE_TYPE_FILE, until a file or DVD is opened.
			/// </summary>
			SOURCE_TYPE_NONE = -1,
			SOURCE_TYPE_FILE,
			SOURCE_TYPE_DVD,
		}

        /// <summary>
        /// Pairs of display text and pattern list separated by '|': the first pair covers the video
        /// extensions and the second matches all files. listViewVideoFiles_Drop also tests dropped
        /// extensions against this whole string.
        /// </summary>
        private String stdFileFilter = "*.avi, *.asf, *.flv, *.divx, *.wmv, *.mkv, *.mov, *.mpg, *.mpeg, *.ts, *.mts, *.m2ts, *.mp4, *.3gp, *.3g2, *.rm|*.avi;*.asf;*.flv;*.divx;*.wmv;*.mkv;*.mov;*.mpg;*.mpeg;*.ts;*.mts;*.m2ts;*.mp4;*.3gp;*.3g2;*.rm|*.*|*.*";
        /// <summary>
        /// Main window of the application, cast to Window1. It supplies the registry key, the
        /// fallback company name, the volume slider, the player widgets and the add-to-library
        /// checkbox read at the end of a batch.
        /// </summary>
        private Window1 mainWindow;

        /// <summary>
        /// Set first thing in InitControl. Until then qualitySlider_ValueChanged and
        /// comboFormat_SelectionChanged return at once, because the combos and the profile list are
        /// not filled yet.
        /// </summary>
        private bool bAppInitialized = false;
        /// <summary>
        /// The four helpers below are created in InitControl, not in the constructor, so any use of
        /// them before InitControl meets null. cMedia analyzes files and DVDs, freedb looks up
        /// cover links, cEncoder runs conversion jobs, and cRecorder receives the finished output
        /// paths.
        /// </summary>
        private MediaReveal cMedia;
        private CFreedb freedb;
		private BatchEncoder cEncoder;
        private AudioRecorder cRecorder;

		// For converting...
		private String g_sExtension;
		/// <summary>
		/// g_sProfile and g_sExtension are rewritten by SetXMLVideoProfile before each job and
		/// passed to the encoder. They hold the full profile XML text with the user's choices, and
		/// the profile's default output extension.
		/// </summary>
		private String g_sProfile;
		/// <summary>
		/// Documents folder of the current user, always ending in a backslash. It is the default
		/// output path and the start folder of the target path dialog.
		/// </summary>
		private String stdUserFolder;
        /// <summary>
        /// Folder ending in "Profiles\". InitControl appends "Video\" to find the profile XML
        /// files.
        /// </summary>
        private String stdProfilePath;

		/// <summary>
		/// bConverting blocks a second start until a list method reaches its done branch.
		/// bConvertCanceled is set by the cancel button and read by the list methods and by
		/// OnConvertStop.
		/// </summary>
		private bool bConverting;
		private bool bConvertCanceled;
        /// <summary>
        /// Latest output path reported to OnConvertProgress. When a job stops it is stored in
        /// AddToITunesList, and after a cancel it is deleted.
        /// </summary>
        private String sCurConvertPath;
        /// <summary>
        /// Index of a row in the active list, not a count of selected rows. Each list method skips
        /// forward from here past unchecked rows.
        /// </summary>
        private int iCurConvertIndex;
		/// <summary>
		/// Total row count when conversion starts. It sizes AddToITunesList.
		/// </summary>
		private int iListFileCount;
		private eSOURCE_TYPE eSourceType;

		/// <summary>
		/// iSelectedAll is the number of checked rows counted at start. iSelectedCur is the 1-based
		/// number of the job now running. Together they give progress text such as "2 / 5" and the
		/// overall percentage.
		/// </summary>
		private int iSelectedAll;
		private int iSelectedCur;

		/// <summary>
		/// Video bitrate bounds from the profile's first video encoder. The med value is their
		/// integer midpoint, and the three values are offered in comboVideoBitrate.
		/// </summary>
		private int iVminBitrate;
		private int iVmedBitrate;
		private int iVmaxBitrate;
		/// <summary>
		/// First, middle and last entries of the profile's device screen size list.
		/// </summary>
		private String sScrMinSize;
		private String sScrMedSize;
		private String sScrMaxSize;
		/// <summary>
		/// First, middle and last entries of the profile's frame rate list, each divided by 1000
		/// when read.
		/// </summary>
		private double dMinFps;
		private double dMedFps;
		private double dMaxFps;

		/// <summary>
		/// First, middle and last entries of the first audio encoder's bitrate list, kept as read.
		/// </summary>
		private int iAminBitrate;
		private int iAmedBitrate;
		private int iAmaxBitrate;
		private String sAdefSamplerate;
		private String sAdefChannels;

        /// <summary>
        /// Win32 host control that is added to gridPlayer once and reused. Its window handle
        /// receives the video output of each new player.
        /// </summary>
        private WPF_Hosting_Win32_Control.ControlHost hostplayer;
        /// <summary>
        /// Null whenever no player is open. Every call on it is either null-checked or made inside
        /// a try block, so a missing player ends in a caught exception and not a crash.
        /// </summary>
        private HDX4MediaPlayer2.HDX4MediaPlayer2Impl oPlayer = null;
        /// <summary>
        /// True from the press on the cut slider until PlayerPositionSet seeks the player.
        /// </summary>
        private bool bPositionChanged = false;
        /// <summary>
        /// Cut marks in seconds, taken from sliderCutPlayer. btnSaveCut_Click copies them onto the
        /// selected row, and dCutDuration holds their difference for display.
        /// </summary>
        private double dStartPosition = 0;
        private double dStopPosition = 0;
        private double dCutDuration = 0;

        /// <summary>
        /// Array with one slot per list row, created when conversion starts. OnConvertStop fills it
        /// with each finished job's output path, and the done branch hands it to cRecorder and then
        /// clears it. Rows that were not converted leave their slot null.
        /// </summary>
        private String[] AddToITunesList = null;
        #region "Global Functions..."
        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into a .NET exception and returns the
        /// requested interface as the result. Both GUIDs are marshaled as pointers to the
        /// structure.
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
            [MarshalAs(UnmanagedType.LPStruct)] [In] Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [MarshalAs(UnmanagedType.LPStruct)] [In] Guid riid);

        /// <summary>
        /// The members are bit flags combined with '|'. For example, CLSCTX_ALL is 0x1 | 0x4 | 0x10
        /// | 0x2 = 0x17.
        /// </summary>
        [Flags()]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// For a ComImport interface derived from IUnknown, the methods are bound to the COM vtable
        /// by their position. Their declaration order must therefore stay as it is.
        /// </summary>
        [ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
                [MarshalAs(UnmanagedType.Interface)] [In] object unused,
                [MarshalAs(UnmanagedType.LPStruct)] [In] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            /// <summary>
            /// The key comes back as a BSTR and is marshaled to a managed string.
            /// </summary>
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([MarshalAs(UnmanagedType.U4)] [In] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [MarshalAs(UnmanagedType.Interface)] [In] Object pUnkOuter,
                [MarshalAs(UnmanagedType.Interface)] [In] Object pUnkReserved,
                [MarshalAs(UnmanagedType.LPStruct)] [In] Guid iid,
                [MarshalAs(UnmanagedType.BStr)] [In] string bstrKey);
        }
        #endregion

		/// <summary>
		/// Runs before InitControl, so it only resolves folders and the main window and touches
		/// none of the helper objects.
		/// </summary>
		public ctrlConvertVideo()
		{
			this.InitializeComponent();

			mainWindow = Application.Current.MainWindow as Window1;

			stdUserFolder = System.Environment.GetFolderPath( Environment.SpecialFolder.Personal );
            // Remove(0, Length - 1) keeps only the last character. The path gets a trailing
            // backslash only when it lacks one, so "C:\Docs" becomes "C:\Docs\".
            String sLastChar = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (sLastChar == @"\")
            {
                stdUserFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                stdUserFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\";
            }

			TextboxConvertPath.Text = stdUserFolder;
			btnTargetPath.ToolTip = stdUserFolder;
            // The per-user location is tried first: ApplicationData\<company>\<title>\Profiles\,
            // with company and title read from the assembly attributes.
            stdProfilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            String sAppName = titleAttribute.Title;
            AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
            this.stdProfilePath += @"\" + companyAttribute.Company + @"\" + sAppName + @"\Profiles\";
            DirectoryInfo dir = new DirectoryInfo( stdProfilePath );
            // When the per-user folder does not exist, the shared CommonApplicationData location
            // is used. There the company name comes from mainWindow.g_sAppCompany, and this folder
            // is not checked for existence.
            if (!dir.Exists)
            {
                stdProfilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                this.stdProfilePath += @"\" + mainWindow.g_sAppCompany + @"\" + sAppName + @"\Profiles\";
            }
        }


		/// <summary>
		/// Must run before the page is used. Order matters: the flag is set, the helpers are
		/// created, the profile list is filled and synced, and then LoadSettings may replace
		/// format, quality and path and sync again.
		/// </summary>
		public void InitControl()
		{
			bAppInitialized = true;
            cMedia = new MediaReveal();
			freedb = new CFreedb();
			cEncoder = new BatchEncoder();
            cRecorder = new AudioRecorder();

            comboFormat.Items.Clear();
            String stdXMLProfilePath = stdProfilePath + @"Video\";
            DirectoryInfo dir = new DirectoryInfo(stdXMLProfilePath);
            // Each XML file in Profiles\Video becomes one combo item. It shows the root's sName
            // attribute and keeps the full file path in Tag for SyncVideoProfile and
            // SetXMLVideoProfile. A profile without that attribute makes SelectSingleNode return
            // null, and reading Value throws.
            foreach (FileInfo profilefile in dir.GetFiles("*.xml"))
            {
                String stdProfileLink = stdXMLProfilePath + profilefile.Name;
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(stdProfileLink);
                System.Xml.XmlElement ne = xmlDoc.DocumentElement;
                System.Xml.XmlNode node;
                node = ne.SelectSingleNode("@sName");
                String nodename = node.Value;
                ComboBoxItem item = new ComboBoxItem();
                item.Content = nodename;
                item.Tag = stdProfileLink;
                comboFormat.Items.Add(item);
            }
			comboFormat.SelectedIndex = 0;

			// The slider value is used as an index into the three-entry combos, so 1 picks the
			// middle choice.
			qualitySlider.Value = 1;
			SyncVideoProfile();

			LoadSettings();
		}

		/// <summary>
		/// Persists format, quality and output path through SaveSettings.
		/// </summary>
		public void CloseControl()
		{
			SaveSettings();
		}

		/// <summary>
		/// Reads Format and Quality as DWORDs and Path as a string from the "Video" subkey. Any
		/// failure lands in the catch: OpenSubKey returns null for a missing key, and a missing
		/// value makes the int cast throw. The catch then creates the key and writes the current
		/// control values as defaults. Values applied before the failure stay in the controls.
		/// </summary>
		private void LoadSettings()
		{
			String sRegLink = mainWindow.g_sAppRegKey + "\\Video";
			try
			{
				using (RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( sRegLink ))
				{
					comboFormat.SelectedIndex = (int)myKey.GetValue("Format");
					// Clamps a stored -1, which is saved when no format was selected, back to the
					// first profile.
					comboFormat.SelectedIndex = Math.Max(0, comboFormat.SelectedIndex);
					qualitySlider.Value = (int)myKey.GetValue("Quality");
					this.SyncVideoProfile();

					// The stored path is taken as it is, without adding a trailing backslash.
					TextboxConvertPath.Text = (String)myKey.GetValue("Path");
				}
			}
			catch
			{
				using (RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sRegLink))
				{
					myKey.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
					myKey.SetValue("Quality", (int)qualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
					this.SyncVideoProfile();

					myKey.SetValue("Path", TextboxConvertPath.Text);
				}
			}
		}

		/// <summary>
		/// CreateSubKey opens the key or creates it, so saving works on the first run too.
		/// </summary>
		private void SaveSettings()
		{
			String sRegLink = mainWindow.g_sAppRegKey + "\\Video";
			using (RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sRegLink))
			{
				myKey.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
				myKey.SetValue("Quality", (int)qualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
				myKey.SetValue("Path", TextboxConvertPath.Text);
			}
		}

		#region "Sync Profile..."
		/// <summary>
		/// Rebuilds the bitrate, screen size, frame rate and audio bitrate combos from the selected
		/// profile and preselects entries by the quality slider. It runs on every slider or format
		/// change and when the advanced dialog is canceled, so manual combo picks are replaced each
		/// time.
		/// </summary>
		private void SyncVideoProfile()
		{
			if (comboFormat.Items.Count <= 0) return;

			String sProflePath = null;
            // The Tag holds the profile file path stored by InitControl.
            sProflePath = (String)((comboFormat.Items[comboFormat.SelectedIndex] as ComboBoxItem).Tag);
			if (sProflePath == null) return;

			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			xmlDoc.Load(sProflePath);
			System.Xml.XmlElement ne = xmlDoc.DocumentElement;
			System.Xml.XmlNode node = null;

			// Get Bitrates...
			node = ne.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
			// Only the first child of vEncoders is read, for its iBitrate minValue and maxValue
			// attributes.
			node = node.FirstChild;
			String sbitrateMax = node.SelectSingleNode("iBitrate/@maxValue").Value;
			int bitrateMax = Convert.ToInt32(sbitrateMax, 10);
			String sbitrateMin = node.SelectSingleNode("iBitrate/@minValue").Value;
			int bitrateMin = Convert.ToInt32(sbitrateMin, 10);

			// Equal bounds give a single entry that is selected whatever the slider says.
			if (bitrateMax == bitrateMin)
			{
				iVminBitrate = bitrateMin;
				iVmaxBitrate = bitrateMax;
				iVmedBitrate = bitrateMax;
				comboVideoBitrate.Items.Clear();
				comboVideoBitrate.Items.Add(iVmedBitrate);
				comboVideoBitrate.SelectedIndex = 0;
			}
			else
			{
				// Integer midpoint: min 500 and max 1500 give 1000, and min 500 and max 1501 also
				// give 1000.
				int bitrateMid = bitrateMin + (bitrateMax - bitrateMin) / 2;
				iVminBitrate = bitrateMin;
				iVmaxBitrate = bitrateMax;
				iVmedBitrate = bitrateMid;
				comboVideoBitrate.Items.Clear();
				comboVideoBitrate.Items.Add(iVminBitrate);
				comboVideoBitrate.Items.Add(iVmedBitrate);
				comboVideoBitrate.Items.Add(iVmaxBitrate);
				// The slider value, cast to int, picks entry 0, 1 or 2: minimum, middle or
				// maximum.
				comboVideoBitrate.SelectedIndex = (int)qualitySlider.Value;
			}


			// Get Device Resolutions...
			node = ne.SelectSingleNode("m_CmDevice/vDeviceScreenSizes");
			// Each child's sName attribute becomes one screen size string, in file order.
			int len = node.ChildNodes.Count;
            String[] ScreenSizeItems = new String[len];
			for (int counter = 0; counter < len; counter++)
			{
				System.Xml.XmlNode subnode = node.ChildNodes[counter];
				String subnodename = subnode.SelectSingleNode("@sName").Value;
				ScreenSizeItems[counter] = subnodename;
			}
			// A list with no children throws at index 0. With four sizes, mid = 4 / 2 = 2, so the
			// third entry is the middle one.
			sScrMinSize = ScreenSizeItems[0];
			sScrMaxSize = ScreenSizeItems[len - 1];
			int mid = len / 2;
			sScrMedSize = ScreenSizeItems[mid];

			if (len == 1)
			{
				comboScreensize.Items.Clear();
				comboScreensize.Items.Add(sScrMinSize);
				comboScreensize.SelectedIndex = 0;
			}
			else if (len == 2)
			{
				comboScreensize.Items.Clear();
				comboScreensize.Items.Add(sScrMinSize);
				comboScreensize.Items.Add(sScrMaxSize);
				// With two sizes, slider values 0 and 1 select the smaller one and only 2 selects
				// the larger.
				if (qualitySlider.Value <= 1)
					comboScreensize.SelectedIndex = 0;
				else comboScreensize.SelectedIndex = 1;
			}
			else
			{
				comboScreensize.Items.Clear();
				comboScreensize.Items.Add(sScrMinSize);
				comboScreensize.Items.Add(sScrMedSize);
				comboScreensize.Items.Add(sScrMaxSize);
				comboScreensize.SelectedIndex = (int)qualitySlider.Value;
			}

			// Get Device Framerates...
			String vlFramerates = ne.SelectSingleNode("m_CmDevice/vDeviceFrameRate/@vlValues").Value;
			// Each match starts at a word character and runs up to the next ';', so "25000;30000"
			// yields two tokens. Each token is then parsed as a base-10 integer.
			MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(vlFramerates, @"(\w)([^;]*)");

			double[] dValue = new double[matches.Count];
			for (int counter = 0; counter < matches.Count; counter++)
			{
				double value = Convert.ToInt32(matches[counter].Value, 10);
				// Division as a double keeps the fraction: 25000 becomes 25 and 29970 becomes
				// 29.97.
				value /= 1000;
				dValue[counter] = value;
			}
			dMinFps = dValue[0];
			dMaxFps = dValue[matches.Count - 1];
			int midd = matches.Count / 2;
			dMedFps = dValue[midd];
			if (matches.Count == 1)
			{
				comboFramerate.Items.Clear();
				comboFramerate.Items.Add(dMinFps);
				comboFramerate.SelectedIndex = 0;
			}
			else if (matches.Count == 2)
			{
				comboFramerate.Items.Clear();
				comboFramerate.Items.Add(dMinFps);
				comboFramerate.Items.Add(dMaxFps);
				// With two frame rates, only slider value 0 selects the lower one; values 1 and 2
				// select the higher.
				if (qualitySlider.Value < 1)
					comboFramerate.SelectedIndex = 0;
				else comboFramerate.SelectedIndex = 1;
			}
			else
			{
				comboFramerate.Items.Clear();
				comboFramerate.Items.Add(dMinFps);
				comboFramerate.Items.Add(dMedFps);
				comboFramerate.Items.Add(dMaxFps);
				comboFramerate.SelectedIndex = (int)qualitySlider.Value;
			}

			// Get Audio bitrates...
			node = ne.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
			// The first audio encoder's vBitrate vlValues attribute is read. A missing node makes
			// SelectSingleNode return null, and reading Value throws into the empty catch, so
			// vlAbitrates stays null.
			node = node.FirstChild;
			String vlAbitrates = null;
			try
			{
				vlAbitrates = node.SelectSingleNode("vBitrate/@vlValues").Value;
			}
			catch
			{
			}
			// A profile without an audio bitrate list hides the audio bitrate row. Since this is
			// the last section, the early return skips nothing else.
			if (vlAbitrates == null)
			{
				comboAudioBitrate.Items.Clear();
				stack_AudioBitrate.Visibility = Visibility.Collapsed;
				return;
			}
			else
			{
				stack_AudioBitrate.Visibility = Visibility.Visible;
			}

			// Same tokenizing as the frame rates, but the values are kept unscaled.
			MatchCollection matches2 = System.Text.RegularExpressions.Regex.Matches(vlAbitrates, @"(\w)([^;]*)");

			int[] iValue = new int[matches2.Count];
			for (int counter = 0; counter < matches2.Count; counter++)
			{
				iValue[counter] = Convert.ToInt32(matches2[counter].Value, 10);
			}
			iAminBitrate = iValue[0];
			iAmaxBitrate = iValue[matches2.Count - 1];
			int midd2 = matches2.Count / 2;
			iAmedBitrate = iValue[midd2];
			if (matches2.Count == 1)
			{
				comboAudioBitrate.Items.Clear();
				comboAudioBitrate.Items.Add(iAminBitrate);
				comboAudioBitrate.SelectedIndex = 0;
			}
			else if (matches2.Count == 2)
			{
				comboAudioBitrate.Items.Clear();
				comboAudioBitrate.Items.Add(iAminBitrate);
				comboAudioBitrate.Items.Add(iAmaxBitrate);
				// Same two-entry rule as the frame rates: only slider value 0 picks the lower
				// bitrate.
				if (qualitySlider.Value < 1)
					comboAudioBitrate.SelectedIndex = 0;
				else comboAudioBitrate.SelectedIndex = 1;
			}
			else
			{
				comboAudioBitrate.Items.Clear();
				comboAudioBitrate.Items.Add(iAminBitrate);
				comboAudioBitrate.Items.Add(iAmedBitrate);
				comboAudioBitrate.Items.Add(iAmaxBitrate);
				comboAudioBitrate.SelectedIndex = (int)qualitySlider.Value;
			}

		}

		/// <summary>
		/// Loads a fresh copy of the selected profile, writes the current combo choices into it and
		/// keeps the result as text in g_sProfile. The profile file on disk is never saved, so it
		/// is unchanged. The list methods call this before every job, so combo changes made during
		/// a batch reach later jobs.
		/// </summary>
		private void SetXMLVideoProfile()
		{

			g_sProfile = "";
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

			String sProflePath = (String)((comboFormat.Items[comboFormat.SelectedIndex] as ComboBoxItem).Tag);
			xmlDoc.Load(sProflePath);

			System.Xml.XmlElement ne = xmlDoc.DocumentElement;
			System.Xml.XmlNode node;
            
			// Set Bitrates...
			node = ne.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
			node = node.FirstChild;
			// The combo text is written as the bitrate value, whether it was picked from the list
			// or typed.
			node.SelectSingleNode("iBitrate/@value").Value = comboVideoBitrate.Text;

			// Set Device Resolutions...
			String stdVideoSize = comboScreensize.Text;
			// Width is the text before the first space and height the text after the last space,
			// so "640 x 480" gives width 640 and height 480. A size without a space throws here.
			String stdVideoWidth = stdVideoSize.Remove(stdVideoSize.IndexOf(" "));
			int iVideoWidth = Convert.ToInt32(stdVideoWidth, 10);
			String stdVideoHeight = stdVideoSize.Remove(0, stdVideoSize.LastIndexOf(" ") + 1);
			int iVideoHeight = Convert.ToInt32(stdVideoHeight, 10);
			node.SelectSingleNode("iResize_height/@value").Value = iVideoHeight.ToString();
			node.SelectSingleNode("iResize_width/@value").Value = iVideoWidth.ToString();

			// Set Device Framerate...
            System.Xml.XmlNode nodeFrameRate = ne.SelectSingleNode("m_CmFile/dFrameRate/@value");
			// A double formatted under a culture that uses a comma as decimal separator shows as
			// "29,97", so it is turned into "29.97" for the XML.
			nodeFrameRate.Value = comboFramerate.Text.Replace(",", ".");

			// Device Resize Mode...
            System.Xml.XmlNode nodeResizeMode = ne.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            // If the profile has no eResizeMode node, nodeResizeMode is null and the exception is swallowed,
            // so the profile keeps its own value.
            try
			{
				int value = 2;
                nodeResizeMode.Value = value.ToString();
			}
			catch
			{
			}

			// Set Audio bitrates...
			node = ne.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
			node = node.FirstChild;
			// lUserChoice is written only when the profile lists audio bitrates. It receives
			// comboAudioBitrate's selected index, which is a position among the up to three
			// entries SyncVideoProfile offered.
			System.Xml.XmlNode nodeBitrates = node.SelectSingleNode("vBitrate/@vlValues");
			System.Xml.XmlNode nodeUserChoice = null;
			if (nodeBitrates != null) nodeUserChoice = node.SelectSingleNode("vBitrate/@lUserChoice");
			if (nodeBitrates != null) nodeUserChoice.Value = comboAudioBitrate.SelectedIndex.ToString();

			// Get file extension...
			String stdFileExt = null;
            // The profile's default extension becomes the output file extension passed to the
            // encoder.
            stdFileExt = ne.SelectSingleNode("m_CmFile/sFileExt/@defValue").Value;

			g_sProfile = xmlDoc.InnerXml;
			g_sExtension = stdFileExt;
		}
		#endregion

		/// <summary>
		/// Adds the chosen files to the file list without clearing earlier rows. It switches the
		/// page to file mode and hides the DVD list, whose rows stay in place. Each file is
		/// analyzed in addVideoFile before its row is appended.
		/// </summary>
		private void btnOpenVideoFile_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.Multiselect = true;
            dialog.Filter = stdFileFilter;
			if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

			eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;
            listViewVideoFiles.Visibility = Visibility.Visible;
            listViewVideoDVD.Visibility = Visibility.Hidden;

			for (int counter = 0; counter < dialog.FileNames.Length; counter++)
			{
				String sInputFile = dialog.FileNames[counter];

                VideoFileListData.VideoFileListItem vi = this.addVideoFile(sInputFile);
                ObservableCollection<VideoFileListData.VideoFileListItem> IVideoInputItems = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>;
                IVideoInputItems.Add(vi);
            }
		}

        private void listViewVideoFiles_Drop(object sender, DragEventArgs de)
        {
            if (de.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] stdOpenFiles = (String[])de.Data.GetData(DataFormats.FileDrop);
                foreach (String stdFile in stdOpenFiles)
                {
                    String stdInputFile = stdFile;
                    // Everything after the last dot is the extension, so "clip.MP4" gives "MP4".
                    // It is accepted when its lowercase form occurs anywhere in stdFileFilter as
                    // text.
                    int idx = stdInputFile.LastIndexOf(".");
                    stdInputFile = stdInputFile.Remove(0, idx + 1);
                    if( stdFileFilter.Contains( stdInputFile.ToLower() ) )
                    {
                        VideoFileListData.VideoFileListItem vi = this.addVideoFile(stdFile);
                        ObservableCollection<VideoFileListData.VideoFileListItem> IVideoInputItems = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>;
                        IVideoInputItems.Add(vi);
                    }
                }
            }
        }

		/// <summary>
		/// Builds one file row but does not add it; the callers append it to the list. The name is
		/// the text between the last backslash and the last dot, so "C:\v\clip.part.mkv" gives
		/// "clip.part" and the format "MKV". New rows start checked for conversion.
		/// </summary>
		private VideoFileListData.VideoFileListItem addVideoFile( String sInputFile )
		{
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

            VideoFileListData.VideoFileListItem vi = new VideoFileListData.VideoFileListItem();
            {
				String stdFileName = sInputFile.Remove(0, sInputFile.LastIndexOf(@"\") + 1);
                stdFileName = stdFileName.Remove(stdFileName.LastIndexOf("."));
                vi.FileName = stdFileName;
				String stdExtension = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);
				vi.FileFormat = stdExtension.ToUpper();
				vi.FileLink = sInputFile;
				vi.IsSelected = true;

				// cMedia is shared, so its properties describe the last analyzed file. They must
				// be read right after AnalyzeFile, as done here.
				cMedia.AnalyzeFile(sInputFile);

				vi.FileDuration = cMedia.sFileDuration;
				vi.FileScreensize = cMedia.sScreenSize;
				vi.FileFramerate = cMedia.sFramerate;
				vi.FileBitrate = cMedia.sFileBitrate;
                // Metadata is copied for every extension except ".xyz".
                if (!sInputFile.ToLower().EndsWith(".xyz"))
                {
                    vi.MetaArtist = cMedia.sMetaArtist;
                    vi.MetaTitle = cMedia.sMetaTitle;
                    vi.MetaAlbum = cMedia.sMetaAlbum;
                    vi.MetaComment = cMedia.sMetaComment;
                }

                try
				{
					// The cover is looked up by "DVD " plus the file name. Any exception,
					// including an empty result at index 0, leaves CoverLink unset.
					String stdSource = "DVD " + vi.FileName;
					vi.CoverLink = freedb.searchCoverLink(stdSource, 0.7)[0];
				}
				catch
				{
				}
			}
            return (vi);
		}

		/// <summary>
		/// Shows the information dialog for the selected row. With nothing selected SelectedIndex
		/// is -1, and the guard returns.
		/// </summary>
		private void menuInformation_Click(object sender, RoutedEventArgs e)
		{
			if (listViewVideoFiles.Items.Count <= 0) return;
			if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

			int itemCount = listViewVideoFiles.Items.Count;
            if (itemCount == 0) return;

            int iSelectedIndex = listViewVideoFiles.SelectedIndex;
			VideoFileListData.VideoFileListItem viinfo = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];

			wndVideoInformation fileInfo = new wndVideoInformation(viinfo);
            fileInfo.ShowDialog();
		}

		private void menuOpenPath_Click(object sender, RoutedEventArgs e)
		{
            if (listViewVideoFiles.Items.Count <= 0) return;
			if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;
            
            int itemCount = listViewVideoFiles.Items.Count;
			if (itemCount == 0) return;

            int iSelectedIndex = listViewVideoFiles.SelectedIndex;
			VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];

			// The folder is the text before the last backslash. Process.Start with a folder path
			// opens that folder in the shell.
			String stdSourcePath = ii.FileLink.Remove(ii.FileLink.LastIndexOf(@"\"));

			System.Diagnostics.Process.Start(stdSourcePath);
		}

		/// <summary>
		/// IsSelected is the check mark that conversion uses to pick rows. This and the following
		/// handlers set it for one row or for all rows.
		/// </summary>
		private void menuCheckItem_Click(object sender, RoutedEventArgs e)
		{
            if (listViewVideoFiles.Items.Count <= 0) return;
			if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

			int itemCount = listViewVideoFiles.Items.Count;
			if (itemCount == 0) return;

			int iSelectedIndex = listViewVideoFiles.SelectedIndex;
			VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
			ii.IsSelected = true;
		}

		private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
		{
            if (listViewVideoFiles.Items.Count <= 0) return;
			if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

			int itemCount = listViewVideoFiles.Items.Count;
			if (itemCount == 0) return;

			int iSelectedIndex = listViewVideoFiles.SelectedIndex;
			VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
			ii.IsSelected = false;
		}

		private void menuCheckAll_Click(object sender, RoutedEventArgs e)
		{
			int itemCount = listViewVideoFiles.Items.Count;
			if (itemCount == 0) return;

			for (int counter = 0; counter < itemCount; counter++)
			{
				VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[counter];
				ii.IsSelected = true;
			}
		}

		private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
		{
			int itemCount = listViewVideoFiles.Items.Count;
			if (itemCount == 0) return;

			for (int counter = 0; counter < itemCount; counter++)
			{
				VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[counter];
				ii.IsSelected = false;
			}
		}

		/// <summary>
		/// Removes the selected row from the bound collection, then refreshes the default view so
		/// the list redraws.
		/// </summary>
		private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
		{
            if (listViewVideoFiles.Items.Count <= 0) return;
			if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

            int itemCount = listViewVideoFiles.Items.Count;
			if (itemCount == 0) return;

            int iSelectedIndex = listViewVideoFiles.SelectedIndex;
			(listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).RemoveAt(iSelectedIndex);
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(listViewVideoFiles.ItemsSource);
            view.Refresh();
		}

		/// <summary>
		/// Clears the bound collection. Cut marks and other state held in this control are not
		/// touched.
		/// </summary>
		private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
		{
			int itemCount = listViewVideoFiles.Items.Count;
            if (itemCount == 0) return;

            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Clear();
		}

		/// <summary>
		/// Only opens the cut panel. The cut is stored later on whichever row is selected when it
		/// is saved.
		/// </summary>
		private void menuCutItem_Click(object sender, RoutedEventArgs e)
		{
            if (listViewVideoFiles.Items.Count <= 0) return;
			if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

			int itemCount = listViewVideoFiles.Items.Count;
			if (itemCount == 0) return;

            gridCut.Visibility = Visibility.Visible;
		}

        /// <summary>
        /// Loads a DVD folder into the DVD list. It checks for VIDEO_TS.IFO and copy protection,
        /// analyzes the disc, looks up covers, then selects and expands the title with the longest
        /// duration. Earlier DVD rows are cleared first, while file rows are kept but hidden.
        /// </summary>
        private void btnOpenVideoDVD_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast gives null when ItemsSource is not this collection type. The resulting
            // exception is ignored.
            try
            {
                (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>).Clear();
            }
            catch { }

            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK) return;


                eSourceType = eSOURCE_TYPE.SOURCE_TYPE_DVD;
                listViewVideoFiles.Visibility = Visibility.Hidden;
                listViewVideoDVD.Visibility = Visibility.Visible;


                // Message texts come from aConverter.xml in the program folder, read as attributes
                // under /aConverter/Messages.
                String stdXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                stdXMLPath += "aConverter.xml";
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(stdXMLPath);
                System.Xml.XmlElement ne = xmlDoc.DocumentElement;


                String stdDVDPath = folderBrowserDialog1.SelectedPath;
                // A trailing backslash is ensured before the IFO path is appended: "D:\" gives
                // "D:\VIDEO_TS\VIDEO_TS.IFO" and "E:\Movie" gives
                // "E:\Movie\VIDEO_TS\VIDEO_TS.IFO".
                String sLastChar = stdDVDPath.Remove(0, stdDVDPath.Length - 1);
                if (sLastChar != @"\") stdDVDPath += @"\";
                stdDVDPath += "VIDEO_TS\\VIDEO_TS.IFO";

                FileInfo video_dvd = new FileInfo(stdDVDPath);
                if (!video_dvd.Exists)
                {
                    System.Xml.XmlNode node;
                    node = ne.SelectSingleNode("/aConverter/Messages/@TXT_NO_DISC");
                    String stdEntryText = node.Value;

                    wndMessage dlgmsg = new wndMessage(stdEntryText);
                    dlgmsg.ShowDialog();
                    return;
                }

                // A disc that cMedia.IsCSS reports as protected stops loading with a message.
                if (cMedia.IsCSS(stdDVDPath))
                {
                    System.Xml.XmlNode node;
                    node = ne.SelectSingleNode("/aConverter/Messages/@TXT_CSS");
                    String stdEntryText = node.Value;

                    wndMessage dlgmsg = new wndMessage(stdEntryText);
                    dlgmsg.ShowDialog();
                    return;

                }

                System.Xml.XmlNode node2;
                node2 = ne.SelectSingleNode("/aConverter/Messages/@TXT_LOADING_DISC");
                String stdEntryText2 = node2.Value;

                // Show is non-modal and the buttons are hidden, so the method continues while the
                // message is visible. The message is closed on both exits below.
                wndMessage dlgmsg2 = new wndMessage(stdEntryText2);
                dlgmsg2.HideButtons();
                dlgmsg2.Show();

                // This control is passed to the analysis. The list is read right afterwards; with
                // no rows the loading message closes and nothing is selected.
                cMedia.AnalyzeVideoDVD(this, stdDVDPath);

                int itemCount = listViewVideoDVD.Items.Count;
                if (itemCount <= 0)
                {
                    dlgmsg2.Close();
                    return;
                }

                // Only rows with chapters count as titles. Because of '>=', the last of several
                // equally long titles wins, and when no row qualifies, row 0 is used.
                long lLongestDuration = 0;
                int iLongestVideoChapter = 0;
                for (int counter = 0; counter < itemCount; counter++)
                {
                    VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[counter];
                    try
                    {
                        String stdSource = "DVD " + vi.MetaTitle;
                        vi.CoverLink = freedb.searchCoverLink(stdSource, 0.7)[0];
                    }
                    catch
                    {
                    }

                    if (vi.iNumberOfChapters > 0 && vi.lDuration >= lLongestDuration)
                    {
                        lLongestDuration = vi.lDuration;
                        iLongestVideoChapter = counter;
                    }
                }

                VideoDVDListData.VideoDVDListItem SelectedItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iLongestVideoChapter];
                SelectedItem.IsSelected = true;
                // A title's chapter rows follow it directly in the list. Toggling their visibility
                // expands the chosen title.
                for (int counter = 0; counter < SelectedItem.iNumberOfChapters; counter++)
                {
                    VideoDVDListData.VideoDVDListItem vii = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iLongestVideoChapter + counter + 1];
                    if (vii.Visibility == Visibility.Visible) vii.Visibility = Visibility.Collapsed;
                    else vii.Visibility = Visibility.Visible;
                }

                dlgmsg2.Close();
            }
    }

        /// <summary>
        /// Clicking a title row toggles the visibility of its chapter rows. Chapter rows have no
        /// chapters of their own and return early. The view is refreshed so the list redraws the
        /// changed rows.
        /// </summary>
        private void listViewVideoDVD_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount <= 0) return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= itemCount) return;

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem SelectedItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
            if (SelectedItem.iNumberOfChapters <= 0) return;

            for (int counter = 0; counter < SelectedItem.iNumberOfChapters; counter++)
            {
                VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex + counter + 1];
                if (vi.Visibility == Visibility.Visible) vi.Visibility = Visibility.Collapsed;
                else vi.Visibility = Visibility.Visible;
            }
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(listViewVideoDVD.ItemsSource);
            view.Refresh();
        }

        /// <summary>
        /// Copies the DVD row into a file row so the same information dialog can show it. The
        /// bitrate is shown as "-" and the format as "DVD".
        /// </summary>
        private void menuDVDInformation_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0) return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem dvditem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

            VideoFileListData.VideoFileListItem viinfo = new VideoFileListData.VideoFileListItem();
            viinfo.FileName = dvditem.FileName;
            viinfo.MetaTitle = dvditem.FileName;
            viinfo.FileLink = dvditem.FileLink;
            viinfo.FileDuration = dvditem.FileDuration;
            viinfo.FileScreensize = dvditem.FileScreensize;
            viinfo.FileFramerate = dvditem.FileFramerate;
            viinfo.FileBitrate = "-";
            viinfo.FileFormat = "DVD";
            viinfo.CoverLink = dvditem.CoverLink;

            wndVideoInformation fileInfo = new wndVideoInformation(viinfo);
            fileInfo.ShowDialog();
        }

        /// <summary>
        /// Opens the folder that holds the row's source file.
        /// </summary>
        private void menuDVDOpenPath_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0) return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];

            String stdSourcePath = vi.FileLink.Remove(vi.FileLink.LastIndexOf(@"\"));

            System.Diagnostics.Process.Start(stdSourcePath);

        }

        /// <summary>
        /// IsSelected marks the DVD rows that conversion picks. These handlers set it for one row
        /// or for all rows.
        /// </summary>
        private void menuDVDCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0) return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
            vi.IsSelected = true;
        }

        private void menuDVDUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0) return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            int iSelectedIndex = listViewVideoDVD.SelectedIndex;
            VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
            vi.IsSelected = false;
        }

        private void menuDVDCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            for (int counter = 0; counter < itemCount; counter++)
            {
                VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[counter];
                vi.IsSelected = true;
            }
        }

        private void menuDVDUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            for (int counter = 0; counter < itemCount; counter++)
            {
                VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[counter];
                vi.IsSelected = false;
            }
        }

        /// <summary>
        /// Empties the DVD list collection.
        /// </summary>
        private void menuDVDDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>).Clear();
        }

        /// <summary>
        /// Opens the cut panel for the selected DVD row, like menuCutItem_Click.
        /// </summary>
        private void menuCutDVDItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0) return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

            int itemCount = listViewVideoDVD.Items.Count;
            if (itemCount == 0) return;

            gridCut.Visibility = Visibility.Visible;
        }


		/// <summary>
		/// Validates the output folder and the selection, resets the progress panel and counters,
		/// then starts the first job. bConverting is set before the selection check and cleared
		/// again on the no-selection path, so a failed start does not block the next one.
		/// </summary>
		private void btnStartVideoConvert_Click(object sender, RoutedEventArgs e)
		{
			if (bConverting) return;

            String stdXMLPath = AppDomain.CurrentDomain.BaseDirectory;
            stdXMLPath += "aConverter.xml";
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(stdXMLPath);
            System.Xml.XmlElement ne = xmlDoc.DocumentElement;


            DirectoryInfo dir = new DirectoryInfo( TextboxConvertPath.Text );
            if (!dir.Exists)
            {
                System.Xml.XmlNode node;
                node = ne.SelectSingleNode("/aConverter/Messages/@TXT_INVALID_PATH");
                String stdEntryText = node.Value;

                wndMessage dlgmsg = new wndMessage(stdEntryText);
                dlgmsg.ShowDialog();
                return;
            }
			btnDone.Visibility = Visibility.Hidden;
			btnCancel.Visibility = Visibility.Visible;
            txtConvertFile.Text = "";
            txtConvertFormat.Text = "";
            txtConvertSettings.Text = "";
			txtConvertAll.Text = "0%";
			progConvertCur.Value = 0;
			progConvertAll.Value = 0;

            int itemCount = 0;
            // The list to count follows eSourceType. Any other value leaves the count at 0 and
            // shows the no-entries message.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE) itemCount = listViewVideoFiles.Items.Count;
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD) itemCount = listViewVideoDVD.Items.Count;
            if (itemCount <= 0)
            {
                System.Xml.XmlNode node;
                node = ne.SelectSingleNode("/aConverter/Messages/@TXT_NO_ENTRYS");
                String stdEntryText = node.Value;

                wndMessage dlgmsg = new wndMessage(stdEntryText);
                dlgmsg.ShowDialog();
                return;
            }

            txtConvertStatus.Text = ne.SelectSingleNode("/aConverter/Convert/Progress/@TXT_INFO_WORKING").Value;
            
			iSelectedAll = 0;
			iSelectedCur = 0;
			bConverting = true;
			bConvertCanceled = false;
            sCurConvertPath = null;
			iListFileCount = itemCount;
			iCurConvertIndex = 0;
            // Sized by all rows, not only checked ones, because OnConvertStop indexes it by row
            // index.
            AddToITunesList = new String[iListFileCount];

			if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
			{
				for (int counter = 0; counter < listViewVideoFiles.Items.Count; counter++)
				{
					VideoFileListData.VideoFileListItem vi = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[counter];
					if (vi.IsSelected) iSelectedAll++;
				}
                if (iSelectedAll <= 0)
                {
                    bConverting = false;
                    System.Xml.XmlNode node;
                    node = ne.SelectSingleNode("/aConverter/Messages/@TXT_NO_ENTRYS_SEL");
                    String stdEntryText = node.Value;

                    wndMessage dlgmsg = new wndMessage(stdEntryText);
                    dlgmsg.ShowDialog();
                    return;
                }
				// Only the first job starts here. Each following one starts from OnConvertStop.
				ConvertFileList();
			}

			if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
			{
				for (int counter = 0; counter < listViewVideoDVD.Items.Count; counter++)
				{
					VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[counter];
					if (vi.IsSelected) iSelectedAll++;
				}
                if (iSelectedAll <= 0)
                {
                    bConverting = false;
                    System.Xml.XmlNode node;
                    node = ne.SelectSingleNode("/aConverter/Messages/@TXT_NO_ENTRYS_SEL");
                    String stdEntryText = node.Value;

                    wndMessage dlgmsg = new wndMessage(stdEntryText);
                    dlgmsg.ShowDialog();
                    return;
                }
				ConvertDVDList();
			}

			gridConvert.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// One step of the file conversion chain. It queues and runs the next checked row, or, when
		/// none remain or the batch was canceled, it finishes the batch.
		/// </summary>
		private void ConvertFileList()
		{
			// Select Input Video Chapter
			bool bDone = false;
			// The loop leaves only through its breaks: at the first checked row at or after
			// iCurConvertIndex, or when the index reaches the row count.
			while (!bDone)
			{
                if (listViewVideoFiles.Items.Count <= iCurConvertIndex) break;
				VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iCurConvertIndex];
				if (ii.IsSelected) break;
				else iCurConvertIndex++;
			}

			if (listViewVideoFiles.Items.Count > iCurConvertIndex && !bConvertCanceled)
			// Let's continue conversion...
			{
				VideoFileListData.VideoFileListItem viinfo = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iCurConvertIndex];

				// The profile is rebuilt from the combos for every job.
				SetXMLVideoProfile();

				bConvertCanceled = false;
				String stdSourceFilename = viinfo.FileLink;
				String stdInputFilename = viinfo.FileName;

				// Output goes to the folder in TextboxConvertPath under the row's file name and
				// the profile extension. The row's cut marks bound the converted range.
				cEncoder.AddVideoFile(this, stdSourceFilename, stdInputFilename, TextboxConvertPath.Text, g_sExtension, g_sProfile, viinfo.dCutStartPosition, viinfo.dCutStopPosition);

				// Counted before Run, so progress reads "1 / n" during the first job.
				iSelectedCur++;
                // Exceptions from Run are ignored. Nothing here moves to the next row; that
                // happens only in OnConvertStop.
                try
                {
                    cEncoder.Run();
                }
                catch
                {
                }
			}
			else
			// Done...
			{
				// Done branch: resets the counters and progress and shows the done text from
				// aConverter.xml.
				iCurConvertIndex = 0;
				iSelectedAll = 0;
				iSelectedCur = 0;
				progConvertCur.Value = 0;
				progConvertAll.Value = 0;

                String stdXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                stdXMLPath += "aConverter.xml";
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(stdXMLPath);
                System.Xml.XmlElement ne = xmlDoc.DocumentElement;
                System.Xml.XmlNode node;
                node = ne.SelectSingleNode("/aConverter/Convert/Progress/@TXT_INFO_DONE");
                String stdEntryText = node.Value;

                txtConvertStatus.Text = stdEntryText;
				txtConvertFile.Text = "";
				txtConvertFormat.Text = "";
				txtConvertSettings.Text = "";
				txtConvertAll.Text = "100%";
				btnDone.Visibility = Visibility.Visible;
				btnCancel.Visibility = Visibility.Hidden;

                // sCurConvertPath is the last output file reported to OnConvertProgress, so after
                // a cancel this removes the partly written output of the aborted job. A job
                // canceled before its first report has left no path.
                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    if (sCurConvertPath != null) File.Delete(sCurConvertPath);
                }
                sCurConvertPath = null; 
				bConverting = false;

                // When the main window's settings checkbox is checked, the collected output paths,
                // including null slots for rows not converted, go to cRecorder. Any exception
                // there is ignored.
                bool? bAddtoiTunes = mainWindow.ucSettings.checkBoxAddToiTunes.IsChecked;
                if (bAddtoiTunes == true)
                {
                    try
                    {
                        cRecorder.AddToItunesLib(AddToITunesList);
                    }
                    catch { }
                }
                AddToITunesList = null;
			}
		}

		/// <summary>
		/// DVD form of ConvertFileList. A missing source file shows a message and ends the batch
		/// through the done branch.
		/// </summary>
		private void ConvertDVDList()
		{
			// Select Input Video Chapter
            bool bDone = false;
            while (!bDone)
			{
                if (listViewVideoDVD.Items.Count <= iCurConvertIndex) break;
                VideoDVDListData.VideoDVDListItem ii = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iCurConvertIndex];
				if (ii.IsSelected) break;
				else iCurConvertIndex++;
			}

			if (listViewVideoDVD.Items.Count > iCurConvertIndex && !bConvertCanceled)
			// Let's continue conversion...
			{
				VideoDVDListData.VideoDVDListItem viinfo = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iCurConvertIndex];
                // A source file that no longer exists, such as a removed disc, ends the whole
                // batch.
                FileInfo video_dvd = new FileInfo(viinfo.FileLink);
                if (!video_dvd.Exists)
                {

                    String stdXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                    stdXMLPath += "aConverter.xml";
                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.Load(stdXMLPath);
                    System.Xml.XmlElement ne = xmlDoc.DocumentElement;

                    System.Xml.XmlNode node;
                    node = ne.SelectSingleNode("/aConverter/Messages/@TXT_DVD_NOT_FOUND");
                    String stdEntryText = node.Value;

                    wndMessage dlgmsg = new wndMessage(stdEntryText);
                    dlgmsg.ShowDialog();
                    // Setting the index to the row count makes the recursive call take the done
                    // branch.
                    iCurConvertIndex = listViewVideoDVD.Items.Count;
                    ConvertDVDList();
                    return;
                }

				SetXMLVideoProfile();

				bConvertCanceled = false;
				String stdSourceFilename = viinfo.FileLink;
				String stdInputFilename = viinfo.FileName;
				int iInputChapter = viinfo.iTitle;
				double dStartTime = 0;
				double dEndTime = 0;

				// A row without chapters is a chapter row and converts only its time range. A
				// title row passes start 0 and end -1 instead.
				if (viinfo.iNumberOfChapters == 0)
				{
                    // Positions are divided by 10,000,000 to get seconds, keeping the fraction, so
                    // 15,500,000 becomes 1.55 s.
                    dStartTime = (viinfo.lStartTime / 10000000.0);
                    dEndTime = (viinfo.lStartTime + viinfo.lDuration) / 10000000.0;
				}
				else
				{
					dStartTime = 0;
					dEndTime = -1;
				}
                // The stream IDs are looked up through the row's selected language and subpicture
                // positions and cast to int.
                int iAudioStreamID = (int)viinfo.ColLanguageIDs[viinfo.iSelectedLanguage];
                int iSubpictureStreamID = (int)viinfo.ColSubpictureIDs[viinfo.iSelectedSubpicture];

				cEncoder.AddVideoDVD(this, stdSourceFilename, iInputChapter, TextboxConvertPath.Text, dStartTime, dEndTime, iAudioStreamID, iSubpictureStreamID, stdInputFilename, g_sExtension, g_sProfile, viinfo.dCutStartPosition, viinfo.dCutStopPosition);

				// Same counting and error handling as in ConvertFileList.
				iSelectedCur++;
                try
                {
                    cEncoder.Run();
                }
                catch
                {
                }
			}
			else
			// Done...
			{
				// Same done branch as ConvertFileList, including deleting the partial output after
				// a cancel.
				iCurConvertIndex = 0;
				iSelectedAll = 0;
				iSelectedCur = 0;
				progConvertCur.Value = 0;
				progConvertAll.Value = 0;

                String stdXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                stdXMLPath += "aConverter.xml";
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(stdXMLPath);
                System.Xml.XmlElement ne = xmlDoc.DocumentElement;
                System.Xml.XmlNode node;
                node = ne.SelectSingleNode("/aConverter/Convert/Progress/@TXT_INFO_DONE");
                String stdEntryText = node.Value;

                txtConvertStatus.Text = stdEntryText;
				txtConvertFile.Text = "";
				txtConvertFormat.Text = "";
				txtConvertSettings.Text = "";
				txtConvertAll.Text = "100%";
				btnDone.Visibility = Visibility.Visible;
				btnCancel.Visibility = Visibility.Hidden;

                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    if (sCurConvertPath != null) File.Delete(sCurConvertPath);
                }
                sCurConvertPath = null; 
				bConverting = false;

                bool? bAddtoiTunes = mainWindow.ucSettings.checkBoxAddToiTunes.IsChecked;
                if (bAddtoiTunes == true)
                {
                    try
                    {
                        cRecorder.AddToItunesLib(AddToITunesList);
                    }
                    catch { }
                }
                AddToITunesList = null;
			}
		}

		/// <summary>
		/// Updates the progress panel for the running job and records its output path. It reloads
		/// aConverter.xml on every call. The settings line shows the combos' current text.
		/// </summary>
		public void OnConvertProgress(int iProgressValue, String outputfile)
		{
            sCurConvertPath = outputfile;

            String stdXMLPath = AppDomain.CurrentDomain.BaseDirectory;
            stdXMLPath += "aConverter.xml";
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(stdXMLPath);
            System.Xml.XmlElement ne = xmlDoc.DocumentElement;
            System.Xml.XmlNode node = null;

			// Only the part after the last backslash is shown, so "C:\out\clip.mp4" shows
			// "clip.mp4".
			String stdOutputFilename = outputfile.Remove( 0, outputfile.LastIndexOf(@"\")+1 );
			txtConvertFile.Text = iSelectedCur + " / " + iSelectedAll + ", " + stdOutputFilename;

			txtConvertFormat.Text = comboFormat.Text;
			String stdStereoText = "";
			node = ne.SelectSingleNode("/aConverter/Globals/@TXT_STEREO");
            stdStereoText = node.Value;

            node = ne.SelectSingleNode("/aConverter/Convert/Information/@TXT_BITRATE");
            String stdBitrateText = node.Value; 
            node = ne.SelectSingleNode("/aConverter/Convert/Information/@TXT_SAMPLERATE");
            String stdSamplerateText = node.Value; 
            txtConvertSettings.Text = "Video: " + comboScreensize.Text + ", " + comboVideoBitrate.Text + " kbps, " + comboFramerate.Text + " fps; " + "Audio: " + stdStereoText + ", " + comboAudioBitrate.Text + " kbps, " + "44100" + " Hz";
			
			progConvertCur.Value = iProgressValue;

			progConvertAll.Minimum = 0;
			// The overall bar spans 100 per selected job. With 3 jobs and the second at 40, the
			// maximum is 300, the value is 100 + 40 = 140, and the text shows 140 / 3 = 46%.
			progConvertAll.Maximum = iSelectedAll * 100;
			progConvertAll.Value = (iSelectedCur-1)*100 + iProgressValue;
			txtConvertAll.Text = (int)(progConvertAll.Value / iSelectedAll) + "%";
		}

		/// <summary>
		/// Records the finished job and moves to the next row by calling the list method for the
		/// current source type. The list method then starts the next job or finishes the batch.
		/// </summary>
		public void OnConvertStop()
		{
			progConvertCur.Value = 0;

            // A canceled job's path is not kept. The bounds test keeps an index past the array
            // from throwing.
            if (!bConvertCanceled && iCurConvertIndex < AddToITunesList.Length)
            {
                AddToITunesList[iCurConvertIndex] = sCurConvertPath; // Store Path for iTunes...
            }

			// Convert next file...
			iCurConvertIndex++;
			if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
			{
				ConvertFileList();
			}
			if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
			{
				ConvertDVDList();
			}
		}

		/// <summary>
		/// Starts the dialog in the Documents folder and stores the choice with a trailing
		/// backslash in both the text box and the tooltip.
		/// </summary>
		private void btnTargetPath_Click(object sender, RoutedEventArgs e)
		{
			using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
			{
				folderBrowserDialog1.SelectedPath = stdUserFolder;

				System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
				if( result != System.Windows.Forms.DialogResult.OK ) return;

                String stdUserPath = folderBrowserDialog1.SelectedPath;
                String sLastChar = stdUserPath.Remove(0, stdUserPath.Length - 1);
                if (sLastChar != @"\") stdUserPath += @"\";
				TextboxConvertPath.Text = stdUserPath;
				btnTargetPath.ToolTip = stdUserPath;
			}
		}

        /// <summary>
        /// Process.Start with the output folder opens it in the shell.
        /// </summary>
        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(TextboxConvertPath.Text);
        }


		/// <summary>
		/// The flag is set before Abort, so the next list step takes the done branch and deletes
		/// the partial output.
		/// </summary>
		private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
		{
			bConvertCanceled = true;
            cEncoder.Abort();
			gridConvert.Visibility = Visibility.Hidden;
		}

		private void btnConvertDone_Click(object sender, RoutedEventArgs e)
		{
			gridConvert.Visibility = Visibility.Hidden;
		}

		private void btnAdvanced_Click(object sender, RoutedEventArgs e)
		{
			gridAdvanced.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Keeps the combo picks made in the advanced panel and only hides it.
		/// </summary>
		private void btnSettingsSet_Click(object sender, RoutedEventArgs e)
		{
			gridAdvanced.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Resyncs from the profile, which throws away the picks made in the advanced panel.
		/// </summary>
		private void btnSettingsCancel_Click(object sender, RoutedEventArgs e)
		{
			gridAdvanced.Visibility = Visibility.Hidden;
			this.SyncVideoProfile();
		}

		/// <summary>
		/// Both handlers resync the combos only after InitControl has run.
		/// </summary>
		private void qualitySlider_ValueChanged(object sender, RoutedEventArgs e)
		{
			if (!bAppInitialized) return;
			this.SyncVideoProfile();
		}
		private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (!bAppInitialized) return;
			this.SyncVideoProfile();
		}

        #region "Video Player Functions..."
        /// <summary>
        /// Opens and plays the selected row of the active list and returns true on success. Any
        /// player exception gives false. It shows the row's title and duration in the main window
        /// and sets the slider range before opening.
        /// </summary>
        public bool PlayerPlay()
        {
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                if (listViewVideoFiles.Items.Count <= 0) return false;
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return false;

                int itemCount = listViewVideoFiles.Items.Count;
                if (itemCount == 0) return false;

                int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                VideoFileListData.VideoFileListItem vi = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
                mainWindow.playerInfoTitle.Text = vi.FileName;
                mainWindow.playerInfoDuration.Text = vi.FileDuration;
                PlayerSetRange(vi.FileDuration);


                try
                {
                    CreatePlayerWindow();
                    oPlayer.Open(vi.FileLink);
                    oPlayer.Play();
                }
                catch (Exception)
                {
                    return (false);
                }
            }
            else if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                if (listViewVideoDVD.Items.Count <= 0) return false;
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return false;

                int itemCount = listViewVideoDVD.Items.Count;
                if (itemCount == 0) return false;

                int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
                mainWindow.playerInfoTitle.Text = vi.FileName;
                mainWindow.playerInfoDuration.Text = vi.FileDuration;
                // The long values divide as integers, so the fraction is dropped: 0 + 15,500,000
                // gives a range of 1 second.
                PlayerSetRange((vi.lStartTime + vi.lDuration) / 10000000);

                try
                {
                    CreatePlayerWindow();
                    String stdSourcePath = vi.FileLink;
                    int iTitle = vi.iTitle;
                    int iAudioStreamIndex = (int)vi.ColLanguageIDs[vi.iSelectedLanguage];
                    int iSubpictureStreamIndex = (int)vi.ColSubpictureIDs[vi.iSelectedSubpicture];
                    double dPlayStart = vi.lStartTime / 10000000.0;
                    // The order matters: the title is opened, then an audio stream is chosen only
                    // when its ID is at least 0, and a seek is done only when the start is after 0
                    // seconds. Play comes last.
                    oPlayer.OpenDVD(stdSourcePath, iTitle);
                    if (iAudioStreamIndex >= 0) oPlayer.SelectAudioStream(iAudioStreamIndex);
                    if (dPlayStart > 0) oPlayer.SetPlayPosition(dPlayStart);
                    oPlayer.Play();
                }
                catch (Exception)
                {
                    return (false);
                }
            }
            else return (false);

            return (true);
        }

        /// <summary>
        /// Stops and releases the player. With no player, oPlayer.Stop throws and the exception is
        /// ignored.
        /// </summary>
        public void PlayerStop()
        {
            try
            {
                oPlayer.Stop();
                ClosePlayerWindow();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Moves the selection one row up and plays that row in the existing player. On the first
        /// row it does nothing. With no player, Stop throws and the method returns before moving
        /// the selection.
        /// </summary>
        public void PlayerBack()
        {
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                if (listViewVideoFiles.Items.Count <= 0) return;
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

                int itemCount = listViewVideoFiles.Items.Count;
                if (itemCount == 0) return;

                int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                if (iSelectedIndex - 1 < 0) return;
                try
                {
                    oPlayer.Stop();
                }
                catch { return; }

                listViewVideoFiles.SelectedIndex = iSelectedIndex - 1;


                iSelectedIndex = listViewVideoFiles.SelectedIndex;
                VideoFileListData.VideoFileListItem vi = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
                mainWindow.playerInfoTitle.Text = vi.FileName;
                mainWindow.playerInfoDuration.Text = vi.FileDuration;
                PlayerSetRange(vi.FileDuration);
                try
                {
                    oPlayer.Open(vi.FileLink);
                    oPlayer.Play();
                }
                catch
                {
                    return;
                }
            }

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                if (listViewVideoDVD.Items.Count <= 0) return;
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

                int itemCount = listViewVideoDVD.Items.Count;
                if (itemCount == 0) return;

                int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                if (iSelectedIndex - 1 < 0) return;
                try
                {
                    oPlayer.Stop();
                }
                catch { return; }

                listViewVideoDVD.SelectedIndex = iSelectedIndex - 1;


                iSelectedIndex = listViewVideoDVD.SelectedIndex;
                VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
                mainWindow.playerInfoTitle.Text = vi.FileName;
                mainWindow.playerInfoDuration.Text = vi.FileDuration;
                PlayerSetRange((vi.lStartTime + vi.lDuration) / 10000000);
                try
                {
                    String stdSourcePath = vi.FileLink;
                    int iTitle = vi.iTitle;
                    int iAudioStreamIndex = (int)vi.ColLanguageIDs[vi.iSelectedLanguage];
                    int iSubpictureStreamIndex = (int)vi.ColSubpictureIDs[vi.iSelectedSubpicture];
                    double dPlayStart = vi.lStartTime / 10000000.0;
                    oPlayer.OpenDVD(stdSourcePath, iTitle);
                    if (iAudioStreamIndex >= 0) oPlayer.SelectAudioStream(iAudioStreamIndex);
                    if (dPlayStart > 0) oPlayer.SetPlayPosition(dPlayStart);
                    oPlayer.Play();
                }
                catch 
                { 
                    return; 
                }
            }
        }

        /// <summary>
        /// Moves the selection one row down and plays it, with the same rules as PlayerBack. On the
        /// last row it does nothing.
        /// </summary>
        public void PlayerNext()
        {
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                if (listViewVideoFiles.Items.Count <= 0) return;
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

                int itemCount = listViewVideoFiles.Items.Count;
                if (itemCount == 0) return;

                int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                if (iSelectedIndex + 1 >= itemCount) return;
                try
                {
                    oPlayer.Stop();
                }
                catch { return; }

                listViewVideoFiles.SelectedIndex = iSelectedIndex+1;


                iSelectedIndex = listViewVideoFiles.SelectedIndex;
                VideoFileListData.VideoFileListItem vi = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
                mainWindow.playerInfoTitle.Text = vi.FileName;
                mainWindow.playerInfoDuration.Text = vi.FileDuration;
                PlayerSetRange(vi.FileDuration);
                try
                {
                    oPlayer.Open(vi.FileLink);
                    oPlayer.Play();
                }
                catch
                {
                    return;
                }
            }

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                if (listViewVideoDVD.Items.Count <= 0) return;
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

                int itemCount = listViewVideoDVD.Items.Count;
                if (itemCount == 0) return;

                int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                if (iSelectedIndex + 1 >= itemCount) return;
                try
                {
                    oPlayer.Stop();
                }
                catch { return; }

                listViewVideoDVD.SelectedIndex = iSelectedIndex + 1;


                iSelectedIndex = listViewVideoDVD.SelectedIndex;
                VideoDVDListData.VideoDVDListItem vi = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
                mainWindow.playerInfoTitle.Text = vi.FileName;
                mainWindow.playerInfoDuration.Text = vi.FileDuration;
                PlayerSetRange((vi.lStartTime + vi.lDuration) / 10000000);
                try
                {
                    String stdSourcePath = vi.FileLink;
                    int iTitle = vi.iTitle;
                    int iAudioStreamIndex = (int)vi.ColLanguageIDs[vi.iSelectedLanguage];
                    int iSubpictureStreamIndex = (int)vi.ColSubpictureIDs[vi.iSelectedSubpicture];
                    double dPlayStart = vi.lStartTime / 10000000.0;
                    oPlayer.OpenDVD(stdSourcePath, iTitle);
                    if (iAudioStreamIndex >= 0) oPlayer.SelectAudioStream(iAudioStreamIndex);
                    if (dPlayStart > 0) oPlayer.SetPlayPosition(dPlayStart);
                    oPlayer.Play();
                }
                catch
                {
                    return;
                }
            }
        }

        private void RefreshPlayerWindow()
        {
        }

        /// <summary>
        /// Creates the player unless one is open. The hosted child window is made once and kept in
        /// gridPlayer; ClosePlayerWindow only releases the player and hides the grid.
        /// </summary>
        private void CreatePlayerWindow()
        {
            if (oPlayer != null) return;
            gridPlayer.Visibility = Visibility.Visible;
            if (hostplayer == null)
            {
                hostplayer = new WPF_Hosting_Win32_Control.ControlHost();
                gridPlayer.Children.Add(hostplayer);
            }
            oPlayer = new HDX4MediaPlayer2Impl();
            // The host's window handle is passed to the player as an int.
            oPlayer.SetVideoWindow(hostplayer.Handle.ToInt32());
            // A new player starts at the main window's volume.
            PlayerSetVolume();
        }

        /// <summary>
        /// Gives both position sliders the played row's end in seconds. A file row's duration is
        /// "hh:mm:ss" as MediaReveal writes it; an empty one leaves the range as it is.
        /// </summary>
        private void PlayerSetRange(String sDuration)
        {
            String[] sParts = sDuration.Split(':');
            // For example, "01:02:05" gives 1 * 3600 + 2 * 60 + 5 = 3725 seconds. Any other number
            // of ':'-separated parts leaves both sliders unchanged.
            if (sParts.Length == 3) PlayerSetRange(Int32.Parse(sParts[0]) * 3600 + Int32.Parse(sParts[1]) * 60 + Int32.Parse(sParts[2]));
        }

        private void PlayerSetRange(double dEnd)
        {
            // The cut slider and the main position slider always get the same maximum.
            sliderCutPlayer.Maximum = dEnd;
            mainWindow.playerPosSlider.Maximum = dEnd;
        }

        /// <summary>
        /// Acts only while a player exists. The host control stays in gridPlayer for the next
        /// player.
        /// </summary>
        private void ClosePlayerWindow()
        {
            if (oPlayer != null)
            {
                oPlayer.Close();
                oPlayer = null;
                gridPlayer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Converts the 0 to 100 slider value to a logarithmic level using the natural log. At 50,
        /// 10 * ln(0.5) = -6.93, which is sent as -693. At 100 it gives 0, and at 0 the log is
        /// negative infinity, clamped to -100 and sent as -10000.
        /// </summary>
        public void PlayerSetVolume()
        {
            int iVol = (int)mainWindow.slider.Value;
            double dVol = 10 * Math.Log(iVol / 100.0);
            if (dVol < -100) dVol = -100;
            try
            {
                oPlayer.SetVolume((int)(dVol * 100.0));
            }
            catch (Exception)
            {
            }
        }

        public void PlayerPositionInit()
        {
            // Marks the start of a drag on the cut slider. PlayerPositionSet clears the mark after
            // seeking.
            bPositionChanged = true;
        }

        public void PlayerPositionSet()
        {
            // The open cut panel decides which slider gives the seek position: the cut slider when
            // it is shown, otherwise the main position slider.
            if (gridCut.Visibility == Visibility.Visible)
            {
                try
                {
                    oPlayer.SetPlayPosition(sliderCutPlayer.Value);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    oPlayer.SetPlayPosition(mainWindow.playerPosSlider.Value);
                }
                catch (Exception)
                {
                }
            }
            bPositionChanged = false;
        }

        /// <summary>
        /// Swaps the cut panel's play and pause buttons even when PlayerPlay fails.
        /// </summary>
        private void btnCutPlayer_Play_Click(object sender, RoutedEventArgs e)
        {
            PlayerPlay();
            btnCutPlayer_Pause.Visibility = Visibility.Visible;
            btnCutPlayer_Play.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// When Pause throws, for example with no player open, the buttons stay as they are.
        /// </summary>
        private void btnCutPlayer_Pause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Pause();
            }
            catch { return; }

            btnCutPlayer_Pause.Visibility = Visibility.Hidden;
            btnCutPlayer_Play.Visibility = Visibility.Visible;
        }

        private void btnCutPlayer_Stop_Click(object sender, RoutedEventArgs e)
        {
            PlayerStop();
            btnCutPlayer_Pause.Visibility = Visibility.Hidden;
            btnCutPlayer_Play.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Takes the cut slider's value as a mark and refreshes the time texts.
        /// </summary>
        private void btnSetStart_Click(object sender, RoutedEventArgs e)
        {
            dStartPosition = sliderCutPlayer.Value;
            CalculateValues();
        }

        private void btnSetEnd_Click(object sender, RoutedEventArgs e)
        {
            dStopPosition = sliderCutPlayer.Value;
            CalculateValues();
        }

        /// <summary>
        /// Copies both cut marks onto the selected row of the active list. With no selection the
        /// index is -1 and the exception is ignored. Afterwards the player is stopped and the cut
        /// panel is hidden.
        /// </summary>
        private void btnSaveCut_Click(object sender, RoutedEventArgs e)
        {
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                try
                {
                    int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                    VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
                    ii.dCutStartPosition = dStartPosition;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                    VideoDVDListData.VideoDVDListItem ii = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
                    ii.dCutStartPosition = dStartPosition;
                }
                catch
                {
                }
            }

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                try
                {
                    int iSelectedIndex = listViewVideoFiles.SelectedIndex;
                    VideoFileListData.VideoFileListItem ii = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>)[iSelectedIndex];
                    ii.dCutStopPosition = dStopPosition;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    int iSelectedIndex = listViewVideoDVD.SelectedIndex;
                    VideoDVDListData.VideoDVDListItem ii = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iSelectedIndex];
                    ii.dCutStopPosition = dStopPosition;
                }
                catch
                {
                }
            }

            btnCutPlayer_Stop_Click(null, null);
            gridCut.Visibility = Visibility.Hidden;
        }

        private void btnCancelCut_Click(object sender, RoutedEventArgs e)
        {
            btnCutPlayer_Stop_Click(null, null);
            gridCut.Visibility = Visibility.Hidden;
        }

        private void sliderCutPlayer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PlayerPositionInit();
        }

        private void sliderCutPlayer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PlayerPositionSet();
        }

        /// <summary>
        /// Shows the marks and their difference as hh:mm:ss, dropping the fraction. For example,
        /// 3725.9 s gives 3725 s, which is 62 minutes and 5 seconds, then 1 hour and 2 minutes, so
        /// "01:02:05". A mark of 0 leaves its text unchanged.
        /// </summary>
        private void CalculateValues()
        {
            if (dStartPosition > 0)
            {
                int iTime = (int)dStartPosition;
                int iMinutes = iTime / 60;
                iTime %= 60;
                int iHours = iMinutes / 60;
                iMinutes %= 60;

                String sHours = String.Format("{0:D2}", iHours);
                String sMinutes = String.Format("{0:D2}", iMinutes);
                String sSeconds = String.Format("{0:D2}", iTime);
                String sCalculatedTime = sHours + ":" + sMinutes + ":" + sSeconds;
                txtStartPos.Text = sCalculatedTime;
            }

            if (dStopPosition > 0)
            {
                int iTime = (int)dStopPosition;
                int iMinutes = iTime / 60;
                iTime %= 60;
                int iHours = iMinutes / 60;
                iMinutes %= 60;

                String sHours = String.Format("{0:D2}", iHours);
                String sMinutes = String.Format("{0:D2}", iMinutes);
                String sSeconds = String.Format("{0:D2}", iTime);
                String sCalculatedTime = sHours + ":" + sMinutes + ":" + sSeconds;
                txtEndPos.Text = sCalculatedTime;
            }

            if (dStartPosition > 0 || dStopPosition > 0)
            {
                // An end not after the start gives a duration of 0 or less, which is shown as
                // "00:00:00".
                dCutDuration = dStopPosition - dStartPosition;
                if (dCutDuration > 0)
                {
                    int iTime = (int)dCutDuration;
                    int iMinutes = iTime / 60;
                    iTime %= 60;
                    int iHours = iMinutes / 60;
                    iMinutes %= 60;

                    String sHours = String.Format("{0:D2}", iHours);
                    String sMinutes = String.Format("{0:D2}", iMinutes);
                    String sSeconds = String.Format("{0:D2}", iTime);
                    String sCalculatedTime = sHours + ":" + sMinutes + ":" + sSeconds;
                    txtCutDuration.Text = sCalculatedTime;
                }
                else txtCutDuration.Text = "00:00:00";
            }
            else txtCutDuration.Text = "00:00:00";
        }

        #endregion

        /// <summary>
        /// Stops any playback, then plays the double-clicked row. Only on success does the main
        /// window switch from its logo to the player view and swap its play and stop buttons.
        /// </summary>
        private void listViewVideoFiles_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PlayerStop();
            if (PlayerPlay())
            {
                mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
                mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
                mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
                mainWindow.mainGridPlayer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same as the file list handler, for the selected DVD row.
        /// </summary>
        private void listViewVideoDVD_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PlayerStop();
            if (PlayerPlay())
            {
                mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
                mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
                mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
                mainWindow.mainGridPlayer.Visibility = Visibility.Visible;
            }
        }

	}
}
