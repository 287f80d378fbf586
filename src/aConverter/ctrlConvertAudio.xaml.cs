using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using AudioFileListData;
using Ralbevel.Common;

namespace aConverter
{
	/// <summary>
	/// Audio counterpart of ctrlConvertVideo: a list of audio files and audio CD tracks, converted
	/// one checked row after another through AudioEncoder.
	/// </summary>
	public partial class ctrlConvertAudio : UserControl
	{
		/// <summary>
		/// Two filter pairs, description|pattern: the audio types, then all files.
		/// </summary>
		private String stdFileFilter = "*.mp3, *.wma, *.wav, *.ogg, *.aac, *.m4a, *.flac, *.ac3|*.mp3;*.wma;*.wav;*.ogg;*.aac;*.m4a;*.flac;*.ac3|*.*|*.*";
		private Window1 mainWindow;

		private bool bAppInitialized = false;
		private MediaReveal cMedia;
		private CFreedb freedb;
		private AudioEncoder cEncoder;
		private AudioRecorder cRecorder;

		// For converting...
		private String g_sExtension;
		private String g_sProfile;
		private String stdUserFolder;
		private String stdProfilePath;

		private bool bConverting;
		private bool bConvertCanceled;
		private String sCurConvertPath;
		private int iCurConvertIndex;
		private int iSelectedAll;
		private int iSelectedCur;

		private String[] AddToITunesList = null;

		public ctrlConvertAudio()
		{
			this.InitializeComponent();

			mainWindow = Application.Current.MainWindow as Window1;

			// The same folders as the video tab: output in My Documents (ending in one backslash),
			// profiles in the per-user application data, else in the all-users one.
			stdUserFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (!stdUserFolder.EndsWith(@"\")) stdUserFolder += @"\";
			TextboxConvertPath.Text = stdUserFolder;
			btnTargetPath.ToolTip = stdUserFolder;

			stdProfilePath = AppHelper.Instance.GetUserProgramDataFolder(@"Profiles\");
			if (!Directory.Exists(stdProfilePath))
			{
				stdProfilePath = AppHelper.Instance.GetCommonProgramDataFolder(@"Profiles\");
			}
		}

		private ObservableCollection<AudioFileListItem> AudioItems
		{
			get { return listViewAudioFiles.ItemsSource as ObservableCollection<AudioFileListItem>; }
		}

		public void InitControl()
		{
			// Set first, so selecting the format below already syncs the profile.
			bAppInitialized = true;
			cMedia = new MediaReveal();
			freedb = new CFreedb();
			cEncoder = new AudioEncoder();
			cRecorder = new AudioRecorder();

			comboFormat.Items.Clear();
			// Each profile's root element carries an sName attribute. Tag keeps the full path.
			foreach (FileInfo profilefile in new DirectoryInfo(stdProfilePath + @"Audio\").GetFiles("*.xml"))
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.Load(profilefile.FullName);
				ComboBoxItem item = new ComboBoxItem();
				item.Content = xmlDoc.DocumentElement.SelectSingleNode("@sName").Value;
				item.Tag = profilefile.FullName;
				comboFormat.Items.Add(item);
			}
			comboFormat.SelectedIndex = 0;

			LoadSettings();
		}

		public void CloseControl()
		{
			SaveSettings();
		}

		/// <summary>
		/// A missing key or value lands in the catch block, which stores the current choices.
		/// </summary>
		private void LoadSettings()
		{
			try
			{
				using (RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(mainWindow.g_sAppRegKey + "\\Audio"))
				{
					comboFormat.SelectedIndex = Math.Max(0, (int)myKey.GetValue("Format"));
					comboAudioBitrate.SelectedIndex = (int)myKey.GetValue("Quality");
					TextboxConvertPath.Text = (String)myKey.GetValue("Path");
				}
			}
			catch
			{
				SaveSettings();
			}
		}

		private void SaveSettings()
		{
			using (RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(mainWindow.g_sAppRegKey + "\\Audio"))
			{
				myKey.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
				myKey.SetValue("Quality", comboAudioBitrate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
				myKey.SetValue("Path", TextboxConvertPath.Text);
			}
		}

		#region "Sync Profile..."
		private System.Xml.XmlDocument LoadAudioProfile()
		{
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			xmlDoc.Load((String)(comboFormat.SelectedItem as ComboBoxItem).Tag);
			return xmlDoc;
		}

		/// <summary>
		/// Fills the bitrate box from the selected profile's vBitrate list ("128;192") and selects its
		/// lUserChoice. A profile without the list leaves the box empty.
		/// </summary>
		private void SyncAudioProfile()
		{
			comboAudioBitrate.Items.Clear();
			if (comboFormat.SelectedIndex < 0) return;

			System.Xml.XmlNode node = LoadAudioProfile().DocumentElement.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders").FirstChild;
			System.Xml.XmlNode values = node.SelectSingleNode("vBitrate/@vlValues");
			if (values == null) return;
			foreach (Match match in Regex.Matches(values.Value, @"(\w)([^;]*)"))
			{
				comboAudioBitrate.Items.Add(Convert.ToInt32(match.Value, 10));
			}
			comboAudioBitrate.SelectedIndex = Convert.ToInt32(node.SelectSingleNode("vBitrate/@lUserChoice").Value, 10);
		}

		/// <summary>
		/// Fills g_sProfile with the profile text carrying the chosen bitrate index as lUserChoice,
		/// and g_sExtension with the profile's file extension. The file itself is not changed.
		/// </summary>
		private void SetXMLAudioProfile()
		{
			System.Xml.XmlDocument xmlDoc = LoadAudioProfile();
			System.Xml.XmlElement ne = xmlDoc.DocumentElement;

			System.Xml.XmlNode node = ne.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders").FirstChild.SelectSingleNode("vBitrate/@lUserChoice");
			if (node != null) node.Value = comboAudioBitrate.SelectedIndex.ToString();

			g_sProfile = xmlDoc.InnerXml;
			g_sExtension = ne.SelectSingleNode("m_CmFile/sFileExt/@defValue").Value;
		}

		private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!bAppInitialized) return;
			this.SyncAudioProfile();
		}
		#endregion

		private void btnOpenAudioFile_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.Multiselect = true;
			dialog.Filter = stdFileFilter;
			if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

			foreach (String sInputFile in dialog.FileNames)
			{
				addAudioFile(sInputFile);
			}
		}

		private void listViewAudioFiles_Drop(object sender, DragEventArgs de)
		{
			if (!de.Data.GetDataPresent(DataFormats.FileDrop)) return;
			foreach (String stdFile in (String[])de.Data.GetData(DataFormats.FileDrop))
			{
				// As on the video tab, a file is taken when its extension occurs in the filter text.
				if (stdFileFilter.Contains(stdFile.Remove(0, stdFile.LastIndexOf(".") + 1).ToLower()))
				{
					addAudioFile(stdFile);
				}
			}
		}

		/// <summary>
		/// Adds a checked row for a file. cMedia's analysis fills duration, format details and tags.
		/// </summary>
		private void addAudioFile(String sInputFile)
		{
			AudioFileListItem ai = new AudioFileListItem();
			String stdFileName = sInputFile.Remove(0, sInputFile.LastIndexOf(@"\") + 1);
			ai.FileName = stdFileName.Remove(stdFileName.LastIndexOf("."));
			ai.FileFormat = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1).ToUpper();
			ai.FileLink = sInputFile;
			ai.IsSelected = true;

			cMedia.AnalyzeFile(sInputFile);
			ai.FileDuration = cMedia.sFileDuration;
			ai.FileBitrate = cMedia.sFileBitrate;
			ai.FileSamplerate = cMedia.sSamplerate;
			ai.FileChannels = cMedia.sChannels;
			ai.MetaTitle = cMedia.sMetaTitle;
			ai.MetaArtist = cMedia.sMetaArtist;
			ai.MetaAlbum = cMedia.sMetaAlbum;
			ai.MetaComment = cMedia.sMetaComment;
			AudioItems.Add(ai);
		}

		/// <summary>
		/// Adds the TrackNN.cda files of the chosen CD drive. When the freedb lookup succeeds, each
		/// row is named after its track title and gets the disc's artist, album, genre and cover.
		/// </summary>
		private void btnOpenAudioCD_Click(object sender, RoutedEventArgs e)
		{
			using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
			{
				if (folderBrowserDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

				String stdCDPath = Path.GetPathRoot(folderBrowserDialog1.SelectedPath);
				String[] stdTracks = Directory.GetFiles(stdCDPath, "Track*.cda");
				if (stdTracks.Length <= 0)
				{
					wndMessage dlgmsg = new wndMessage(mainWindow.GetXmlText("/aConverter/Messages/@TXT_NO_AUDIOCD"));
					dlgmsg.ShowDialog();
					return;
				}
				// Track01 ... TrackNN in name order, so a row's counter is its zero-based track index.
				Array.Sort(stdTracks);

				wndMessage dlgmsg2 = new wndMessage(mainWindow.GetXmlText("/aConverter/Messages/@TXT_LOADING_AUDIOCD"));
				dlgmsg2.HideButtons();
				dlgmsg2.Show();
				freedb.retrieveFreedbInfo(stdCDPath);

				for (int counter = 0; counter < stdTracks.Length; counter++)
				{
					AudioFileListItem ai = new AudioFileListItem();
					ai.FileName = Path.GetFileNameWithoutExtension(stdTracks[counter]);
					ai.FileFormat = "CDA";
					ai.FileLink = stdTracks[counter];
					ai.IsSelected = true;
					if (freedb.setTagFromCdEntry(counter))
					{
						ai.FileName = freedb.Title;
						ai.MetaTitle = freedb.Title;
						ai.MetaArtist = freedb.Artist;
						ai.MetaAlbum = freedb.Album;
						ai.MetaComment = freedb.Comment;
						// No cover found leaves CoverLink unset.
						try
						{
							ai.CoverLink = freedb.CoverLink[0];
						}
						catch
						{
						}
					}
					AudioItems.Add(ai);
				}
				dlgmsg2.Close();
			}
		}

		private void menuInformation_Click(object sender, RoutedEventArgs e)
		{
			AudioFileListItem ai = listViewAudioFiles.SelectedItem as AudioFileListItem;
			if (ai == null) return;

			wndAudioInformation fileInfo = new wndAudioInformation(ai);
			fileInfo.ShowDialog();
		}

		private void menuOpenPath_Click(object sender, RoutedEventArgs e)
		{
			AudioFileListItem ai = listViewAudioFiles.SelectedItem as AudioFileListItem;
			if (ai == null) return;

			System.Diagnostics.Process.Start(Path.GetDirectoryName(ai.FileLink));
		}

		private void menuCheckItem_Click(object sender, RoutedEventArgs e)
		{
			AudioFileListItem ai = listViewAudioFiles.SelectedItem as AudioFileListItem;
			if (ai != null) ai.IsSelected = true;
		}

		private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
		{
			AudioFileListItem ai = listViewAudioFiles.SelectedItem as AudioFileListItem;
			if (ai != null) ai.IsSelected = false;
		}

		private void menuCheckAll_Click(object sender, RoutedEventArgs e)
		{
			foreach (AudioFileListItem ai in AudioItems) ai.IsSelected = true;
		}

		private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
		{
			foreach (AudioFileListItem ai in AudioItems) ai.IsSelected = false;
		}

		private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
		{
			AudioFileListItem ai = listViewAudioFiles.SelectedItem as AudioFileListItem;
			if (ai != null) AudioItems.Remove(ai);
		}

		private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
		{
			AudioItems.Clear();
		}

		private void btnStartAudioConvert_Click(object sender, RoutedEventArgs e)
		{
			// A second click while a batch runs is ignored.
			if (bConverting) return;

			String stdEntryText = null;
			iSelectedAll = 0;
			foreach (AudioFileListItem ai in AudioItems)
			{
				if (ai.IsSelected) iSelectedAll++;
			}
			if (!Directory.Exists(TextboxConvertPath.Text)) stdEntryText = mainWindow.GetXmlText("/aConverter/Messages/@TXT_INVALID_PATH");
			else if (AudioItems.Count <= 0) stdEntryText = mainWindow.GetXmlText("/aConverter/Messages/@TXT_NO_ENTRYS");
			else if (iSelectedAll <= 0) stdEntryText = mainWindow.GetXmlText("/aConverter/Messages/@TXT_NO_ENTRYS_SEL");
			if (stdEntryText != null)
			{
				wndMessage dlgmsg = new wndMessage(stdEntryText);
				dlgmsg.ShowDialog();
				return;
			}

			btnDone.Visibility = Visibility.Hidden;
			btnCancel.Visibility = Visibility.Visible;
			txtConvertFile.Text = "";
			txtConvertFormat.Text = "";
			txtConvertAll.Text = "0%";
			progConvertCur.Value = 0;
			progConvertAll.Value = 0;
			txtConvertStatus.Text = mainWindow.GetXmlText("/aConverter/Convert/Progress/@TXT_INFO_WORKING");

			iSelectedCur = 0;
			iCurConvertIndex = 0;
			bConverting = true;
			bConvertCanceled = false;
			// Indexed by row position. Slots of unchecked rows and of canceled or failed jobs stay
			// null.
			AddToITunesList = new String[AudioItems.Count];

			ConvertFileList();

			gridConvert.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Queues and runs the next checked row from iCurConvertIndex on. OnConvertStop calls back in
		/// for the row after it, so a batch is a chain of one-row jobs. With no checked row left, or
		/// after a cancel, it ends the batch.
		/// </summary>
		private void ConvertFileList()
		{
			while (iCurConvertIndex < AudioItems.Count && !AudioItems[iCurConvertIndex].IsSelected) iCurConvertIndex++;

			if (iCurConvertIndex < AudioItems.Count && !bConvertCanceled)
			// Let's continue conversion...
			{
				AudioFileListItem ai = AudioItems[iCurConvertIndex];

				SetXMLAudioProfile();
				// Set again by the job's first progress report.
				sCurConvertPath = null;
				cEncoder.AddAudioFile(this, ai.FileLink, ai.FileName, TextboxConvertPath.Text, g_sExtension, g_sProfile, ai.MetaTitle, ai.MetaArtist, ai.MetaAlbum, ai.MetaComment);

				iSelectedCur++;
				cEncoder.Run();
				return;
			}

			// Done...
			iCurConvertIndex = 0;
			iSelectedAll = 0;
			iSelectedCur = 0;
			progConvertCur.Value = 0;
			progConvertAll.Value = 0;

			txtConvertStatus.Text = mainWindow.GetXmlText("/aConverter/Convert/Progress/@TXT_INFO_DONE");
			txtConvertFile.Text = "";
			txtConvertFormat.Text = "";
			txtConvertAll.Text = "100%";
			btnDone.Visibility = Visibility.Visible;
			btnCancel.Visibility = Visibility.Hidden;

			// After a cancel, sCurConvertPath is the partly written output of the aborted job.
			if (bConvertCanceled && sCurConvertPath != null) File.Delete(sCurConvertPath);
			bConvertCanceled = false;
			sCurConvertPath = null;
			bConverting = false;

			if (mainWindow.ucSettings.checkBoxAddToiTunes.IsChecked == true)
			{
				try
				{
					cRecorder.AddToItunesLib(AddToITunesList);
				}
				catch { }
			}
			AddToITunesList = null;
		}

		public void OnConvertProgress(int iProgressValue, String outputfile)
		{
			// The encoder's own output path, which may carry a " 1" style suffix.
			sCurConvertPath = outputfile;
			AudioItems[iCurConvertIndex].ProgressValue = iProgressValue;

			// iSelectedCur already counts the row in progress, for example "2 / 5, song.mp3".
			txtConvertFile.Text = iSelectedCur + " / " + iSelectedAll + ", " + outputfile.Remove(0, outputfile.LastIndexOf(@"\") + 1);
			txtConvertFormat.Text = comboFormat.Text + ", " + comboAudioBitrate.Text + " kbps";

			progConvertCur.Value = iProgressValue;
			// Each checked row counts as 100 steps.
			progConvertAll.Maximum = iSelectedAll * 100;
			progConvertAll.Value = (iSelectedCur - 1) * 100 + iProgressValue;
			txtConvertAll.Text = (int)(progConvertAll.Value / iSelectedAll) + "%";
		}

		/// <summary>
		/// Records the finished row (not after a cancel or an encoder error) and goes on with the next.
		/// </summary>
		public void OnConvertStop()
		{
			progConvertCur.Value = 0;

			if (!bConvertCanceled && !cEncoder.bErrorConvert)
			{
				AudioItems[iCurConvertIndex].IsConverted = true;
				AddToITunesList[iCurConvertIndex] = sCurConvertPath; // Store Path for iTunes...
			}

			// Convert next file...
			iCurConvertIndex++;
			ConvertFileList();
		}

		private void btnTargetPath_Click(object sender, RoutedEventArgs e)
		{
			using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
			{
				folderBrowserDialog1.SelectedPath = stdUserFolder;
				if (folderBrowserDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

				String stdUserPath = folderBrowserDialog1.SelectedPath;
				if (!stdUserPath.EndsWith(@"\")) stdUserPath += @"\";
				TextboxConvertPath.Text = stdUserPath;
				btnTargetPath.ToolTip = stdUserPath;
			}
		}

		private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start(TextboxConvertPath.Text);
		}

		private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
		{
			// Set before Abort, so the stop that follows records nothing and ends the batch.
			bConvertCanceled = true;
			cEncoder.Abort();
			gridConvert.Visibility = Visibility.Hidden;
		}

		private void btnConvertDone_Click(object sender, RoutedEventArgs e)
		{
			gridConvert.Visibility = Visibility.Hidden;
		}
	}
}
