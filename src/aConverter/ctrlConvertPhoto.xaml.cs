using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing;
using Microsoft.Win32;
using LibPPImageProcessor;



namespace aConverter
{
    /// <summary>
    /// Interaction logic for ctrlConvertPhoto.xaml
    /// </summary>
    public partial class ctrlConvertPhoto : UserControl
    {
	    /// <summary>
	    /// COM processor created with a license key in InitControl; it is the factory for the
	    /// enhancer filter and the working image below.
	    /// </summary>
	    private CPPImageProcessor oImgProcessor;
	    /// <summary>
	    /// Enhancement filter obtained from oImgProcessor.CreateFilter; OnConvertStop configures it
	    /// and runs it over each converted file when enhancement is checked.
	    /// </summary>
	    private IPPImageNaturalEnhancer oImgEnhancer;
	    /// <summary>
	    /// Single reusable image object: OnConvertStop loads each converted output into it,
	    /// enhances it and saves it back to the same path.
	    /// </summary>
	    private  IPPImage oImgImage;

        /// <summary>
        /// Taken from the application's main window in the constructor; LoadSettings and
        /// SaveSettings read its g_sAppRegKey, so both fail if the main window is not a Window1.
        /// </summary>
        private Window1 mainWindow = null;
        private int m_nPseudoProgress;              // current progress of image processing 

        /// <summary>
        /// Open-dialog filter string; listViewPhotoFiles_Drop also searches this text for a dropped
        /// file's extension to decide whether to accept it.
        /// </summary>
        private string stdFileFilter;
	    /// <summary>
	    /// The user's documents folder, always ending in a backslash, used as the first target path
	    /// and as the folder browser's start folder.
	    /// </summary>
	    private string stdUserFolder;

        private bool bConverting;                   // true => conversion is running
        private bool bConvertCanceled;              // true => the user interrupts the current conversion
        private string sCurConvertPath;             // the current conversion target path
        /// <summary>
        /// Position in the list of the file being converted; ConvertFileList moves it forward to
        /// the next checked item and OnConvertStop increments it after each file.
        /// </summary>
        private int iCurConvertIndex;
	    private int iListFileCount;
        private int iSelectedAll;                   // number of converted files (all)
        private int iSelectedCur;                   // index of current converted file
        private string[] AddToITunesList;           // array of file links to add to iTunes library

        /// <summary>
        /// EXIF tag ids matched against PropertyItem.Id in ReadExifData; each value is a
        /// null-padded string in the image's metadata.
        /// </summary>
        enum ExifData
        {
            Software = 0x131, //305  software used for image manipulation
            DateTime = 0x132, //306  Date & time of image manipulation
            Camera = 0x110,   //272  model name or model number of the equipment
        }

        // interop definitions for direct com automation object (all in namespace aConverter)
        [Flags]
        private enum CLSCTX : uint
        {
            /// <summary>
            /// COM class-context flags passed to CoGetClassObject; only CLSCTX_INPROC_SERVER is
            /// used here, asking for the server DLL to be loaded into this process.
            /// </summary>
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
        /// COM import of the licensing class factory; with InterfaceIsIUnknown the declaration
        /// order fixes the vtable slots, so the methods must stay in this order.
        /// </summary>
        [ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }
        /// <summary>
        /// With PreserveSig = false a failing HRESULT from CoGetClassObject is thrown as an
        /// exception instead of being returned.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// Builds the UI, defaults the target path to the documents folder and grabs the main
        /// window; COM objects and saved settings are set up later in InitControl.
        /// </summary>
        public ctrlConvertPhoto()
        {
            // Required to initialize variables
            InitializeComponent();
            // First pair is the visible label and pattern list for images, second pair allows all
            // files.
            stdFileFilter = "*.bmp, *.jpg, *.jpeg, *.gif, *.png|*.bmp;*.jpg;*.jpeg;*.gif;*.png|*.*|*.*";
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            // Folder path is read once to test its last character, then read again and a backslash
            // appended if it is missing, because output names are appended directly to this path.
            stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Removing all but the last character leaves just that character for the test.
            string sBackSlash = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (sBackSlash == @"\")
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            else
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\";

            TextboxConvertPath.Text = stdUserFolder;
            btnTargetPath.ToolTip = stdUserFolder;
        }

        /// <summary>
        /// Must be called once before any conversion and before CloseControl: it fetches the
        /// processor's IClassFactory2, creates the licensed processor, the enhancer filter and the
        /// working image, and only then loads the saved settings into the combo boxes and path box.
        /// </summary>
        public void InitControl()
        {
            // create license for CPPImageProcessor automation object
            IClassFactory2 oFact2 = CoGetClassObject(typeof(CPPImageProcessorClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
            // Runtime license key offered by the class factory; it is mixed with the fixed key
            // below to form the key passed to CreateInstanceLic.
            String s1 = oFact2.RequestLicKey(0);
            String s2 = "YOUR_LICENSE_KEY";
            String s;
            int nCnt1 = s2.Length;
            int nCnt2 = s1.Length;
            s = "";
            int j = 0;
            // Interleaves the two keys one character at a time, taking each character of s2
            // followed by the next character of s1, wrapping s1 back to its start when it runs
            // out; for s2 "abc" and s1 "XY" the result is "aXbYcX", so the result is always twice
            // the length of s2.
            for (int nCnt = 0; nCnt < nCnt1; nCnt++)
            {
                s += s2.Substring(nCnt, 1);
                if (j >= nCnt2)
                    j = 0;
                s += s1.Substring(j, 1);
                j++;
            }
            // Creation uses the interleaved key; if the factory rejects it, the failure surfaces
            // as an exception out of InitControl.
            oImgProcessor = (CPPImageProcessor)oFact2.CreateInstanceLic(null, null, typeof(IPPImageProcessor).GUID, s);
            IntPtr pUnk;
            // CreateFilter returns a raw IUnknown pointer, so it is wrapped in a runtime callable
            // wrapper before being cast to the enhancer interface.
            oImgProcessor.CreateFilter(typeof(IPPImageNaturalEnhancer).GUID, out pUnk);
            oImgEnhancer = (IPPImageNaturalEnhancer)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pUnk);
            oImgProcessor.CreateImage(out oImgImage);

            // Loading settings here overrides the constructor's default target path when a saved
            // path exists.
            LoadSettings();
        }

        /// <summary>
        /// Counterpart to InitControl; persists the current format, size and target path so the
        /// next session's LoadSettings restores them.
        /// </summary>
        public void CloseControl()
        {
            // save options
            SaveSettings();
        }
     
        /// <summary>
        /// Reads Format, Quality and Path from the Photo subkey under the application key in
        /// HKEY_CURRENT_USER.
        /// </summary>
        private void LoadSettings()
        {
            string subkey = "";

            subkey = mainWindow.g_sAppRegKey+ @"\Photo";
            try
            {
                // OpenSubKey returns null when the key does not exist, so the first run throws on
                // rk and falls into the catch; a missing value also throws, because casting null
                // to int fails.
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey))
                {
                    comboFormat.SelectedIndex = (int)rk.GetValue("Format");
                    // Clamps a stored -1 (no selection at save time) to the first format.
                    comboFormat.SelectedIndex = Math.Max(0, comboFormat.SelectedIndex);

                    comboSize.SelectedIndex = (int)rk.GetValue("Quality");
                    TextboxConvertPath.Text = (string)rk.GetValue("Path");
                }
            }
            catch
            {
                // On any read failure the current control values are written out, creating the key
                // so later loads find all three values.
                using (Microsoft.Win32.RegistryKey rkCreate = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey))
                {
                    rkCreate.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                    rkCreate.SetValue("Quality", comboSize.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                    rkCreate.SetValue("Path", TextboxConvertPath.Text);
                }
            }
        }

        /// <summary>
        /// Writes the same three values LoadSettings reads; CreateSubKey opens the key if it exists
        /// or creates it, so this works on a first run too.
        /// </summary>
        private void SaveSettings()
        {
            // Save format, size and path in settings 
            string subkey = mainWindow.g_sAppRegKey+ @"\Photo";
            using (Microsoft.Win32.RegistryKey rkCreate = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey))
            {
                rkCreate.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                rkCreate.SetValue("Quality", comboSize.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                rkCreate.SetValue("Path", TextboxConvertPath.Text);
            }
        }

        // read saved properties from an irregular format; characters may be written sometimes on uneven positions
        private string ReadExifData(PropertyItem[] items, int nPropertyId)
        {
            // Returns the first item whose id matches, as text with embedded null characters
            // stripped, or null when the id is absent.
            for (int nCnt1 = 0; nCnt1 < items.Length; nCnt1++)
            {
                if (items[nCnt1].Id == nPropertyId)
                {
                    // Encoding.Default decodes with the system ANSI code page on .NET Framework.
                    return Encoding.Default.GetString(items[nCnt1].Value).Replace("\0", "");
                }
            }
            return null;
        }
        // read saved EXIF properties from images and take them into data object
        private void ReadExifData(PropertyItem[] items, PhotoFileListData.PhotoFileListItem photoItem)
        {
            // Copies the capture date, camera model and software tags into the list item; other
            // tags are ignored, and a repeated tag overwrites the earlier value.
            string[] sArr;
            DateTime dtTm;
            for (int i = 0; i < items.Length; i++)
            {
                switch (items[i].Id)
                {
                    case (int)ExifData.DateTime:
                        try
                        {
                            // An EXIF date of the form YYYY:MM:DD hh:mm:ss splits on colons and
                            // spaces into six parts, of which only the first three (year, month,
                            // day) are used.
                            sArr = Encoding.Default.GetString(items[i].Value).Replace("\0", "").Split(new char[] { ':', ' ' });
                            // Throws on too few parts, non-numeric parts or an out-of-range day or
                            // month, which sends the value to the catch.
                            dtTm = new DateTime(Convert.ToInt32(sArr[0]), Convert.ToInt32(sArr[1]), Convert.ToInt32(sArr[2]));
                            photoItem.FileCaptureDate = dtTm.ToShortDateString();
                        }
                        catch
                        {
                            // Fallback shows the raw tag text unchanged so the information window
                            // still has something to display.
                            photoItem.FileCaptureDate = Encoding.Default.GetString(items[i].Value).Replace("\0", "");
                        }
                        break;
                    case (int)ExifData.Camera:
                        photoItem.FileCamera = Encoding.Default.GetString(items[i].Value).Replace("\0", "");
                        break;
                    case (int)ExifData.Software:
                        photoItem.FileSoftware = Encoding.Default.GetString(items[i].Value).Replace("\0", "");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Lets the user pick several images at once and appends each readable one to the bound
        /// list; unreadable files are dropped without a message.
        /// </summary>
        private void btnOpenPhoto_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog 
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            // Duplicates are not checked, so choosing the same file again adds a second entry.
            dlg.Multiselect = true;
            dlg.Filter = stdFileFilter;

            // Display OpenFileDialog by calling ShowDialog method 
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            // check user entry
            if (result != System.Windows.Forms.DialogResult.OK)
                return;

            for (int i = 0; i < dlg.FileNames.Length; i++)
            {
                string strFilename = dlg.FileNames[i];
                PhotoFileListData.PhotoFileListItem photoItem = addImageFile(strFilename);
                // addImageFile returns null when System.Drawing cannot open the file as an image.
                if (photoItem != null)
                    ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource).Add(photoItem);
            }
        }

        /// <summary>
        /// Builds a checked list item from a file: name without extension, upper-case extension,
        /// size in whole kilobytes, last write date and pixel dimensions read by decoding the image
        /// once.
        /// </summary>
        private PhotoFileListData.PhotoFileListItem addImageFile(string sInputFile)
        {
            // extract name Without Extension
            string strExtensionLess = System.IO.Path.GetFileNameWithoutExtension(sInputFile);
            string strExtension = System.IO.Path.GetExtension(sInputFile);
            // Drops the leading dot; a file without an extension has none.
            if (strExtension.Length > 0)
                strExtension = strExtension.Remove(0, 1);

            // load image info from file
            System.IO.FileInfo fi = new System.IO.FileInfo(sInputFile);
            System.DateTime dtChanged = fi.LastWriteTime;
            // Integer division truncates, so 1536 bytes shows as 1 KB and anything under 1024
            // bytes as 0 KB.
            long nSizeKB = fi.Length / 1024;

            PhotoFileListData.PhotoFileListItem photoItem = new PhotoFileListData.PhotoFileListItem();
            // The base name kept here becomes the output file name in ConvertFileList, with the
            // new format's extension appended.
            photoItem.FileFormat = strExtension.ToUpper();
            photoItem.FileSize = nSizeKB.ToString() + " KB";
            photoItem.FileDateLastChanged = dtChanged.ToShortDateString();
            photoItem.FileName = strExtensionLess;
            photoItem.FileLink = sInputFile;
            // An unreadable image throws out of FromFile; it is not added, so null is returned.
            System.Drawing.Image imgPhoto;
            try
            {
                imgPhoto = System.Drawing.Image.FromFile(sInputFile);
            }
            catch
            {
                return null;
            }
            // Disposed at once, so the source file is not kept open.
            using (imgPhoto)
            {
                photoItem.FileResolution = imgPhoto.Width.ToString() + " x " + imgPhoto.Height.ToString();
                // nWidth and nHeight are what ConvertFileList uses as the output size when the
                // keep-display-size box is checked.
                photoItem.nWidth = imgPhoto.Width;
                photoItem.nHeight = imgPhoto.Height;
            }
            // New items start checked so they take part in the next conversion.
            photoItem.IsSelected = true;
            photoItem.ProgressValue = 0;
            return photoItem;
        }

        /// <summary>
        /// Accepts files dragged from the shell onto the list and adds those whose extension
        /// appears in the dialog filter.
        /// </summary>
        private void listViewPhotoFiles_Drop(object sender, DragEventArgs de)
        {
            // Check for the FileDrop format in the DataObject.
		    if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
		    {
			    string[] stdFiles = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);

			    // add every dropped file with a supported extension to the list
			    for (int i = 0;i < stdFiles.Length; i++)
			    {
				    string sExtension = stdFiles[i];
				    // Keeps only the text after the last dot; a path without a dot keeps the whole
				    // path, because LastIndexOf returns -1 and nothing is removed.
				    sExtension = sExtension.Remove(0, sExtension.LastIndexOf(@".") + 1);
				    // A plain substring search in stdFileFilter, so "JPG" lowercased to "jpg" is
				    // found in the "*.jpg" part of the filter.
				    if (stdFileFilter.Contains(sExtension.ToLower()))
				    {
					    PhotoFileListData.PhotoFileListItem photoItem = addImageFile(stdFiles[i]);
					    if (photoItem != null)
						    ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource).Add(photoItem);
				    }
			    }
		    }

        }

        /// <summary>
        /// Lets the user choose the output folder, starting the browser in the documents folder.
        /// </summary>
        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            // Create FolderBrowserDialog 
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = stdUserFolder;

            // Display FolderBrowserDialog by calling ShowDialog method 
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();

            // check user entry
            if (result != System.Windows.Forms.DialogResult.OK)
                return;

            string stdFolder = dlg.SelectedPath;
            // A trailing backslash is added when missing because ConvertFileList appends the file
            // name straight onto this path.
            string sLastChar = stdFolder.Remove(0, stdFolder.Length - 1);
            if (sLastChar != @"\")
                stdFolder += @"\";

            TextboxConvertPath.Text = stdFolder;
            btnTargetPath.ToolTip = stdFolder;
        }

        private Rect CalculateParameters()
        {
            return new Rect();
        }

        /// <summary>
        /// Validates the list, target folder and check marks, resets the progress display, then
        /// starts the first file; later files are chained from OnConvertStop.
        /// </summary>
        private void btnStartPhotoConvert_Click(object sender, RoutedEventArgs e)
        {
            // Ignores a second click while a run is in progress.
            if (bConverting)
                return;

            int iNumItems = listViewPhoto.Items.Count;

            // check is playlist empty
            if (iNumItems <= 0)
            {
                XmlNode oNodeMessage;
                // Each message text is read from aConverter.xml in the application folder by XPath
                // against an attribute of the Messages element.
                string sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
                sConfigFile += @"aConverter.xml";

                XmlDocument oDoc = new XmlDocument();
                oDoc.Load(sConfigFile);
                XmlElement oElement = oDoc.DocumentElement;
                oNodeMessage = oElement.SelectSingleNode("/aConverter/Messages/@TXT_NO_ENTRYS");
                wndMessage myDlg = new wndMessage(oNodeMessage.Value);
                myDlg.ShowDialog();

                return;
            }

            // check is target path valid
            DirectoryInfo oInfo = new DirectoryInfo(TextboxConvertPath.Text);
            // The target text box is free text, so a typed path is checked to exist before any
            // file is written there.
            if (!oInfo.Exists)
            {
                XmlNode oNodeMessage;
                string sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
                sConfigFile += @"aConverter.xml";

                XmlDocument oDoc = new XmlDocument();
                oDoc.Load(sConfigFile);
                XmlElement oElement = oDoc.DocumentElement;
                oNodeMessage = oElement.SelectSingleNode("/aConverter/Messages/@TXT_INVALID_PATH");
                wndMessage myDlg = new wndMessage(oNodeMessage.Value);
                myDlg.ShowDialog();

                return;
            }


            // Init progress
            btnConvertDone.Visibility = Visibility.Hidden;
            btnCancelConvert.Visibility = Visibility.Visible;
            txtInfoFile.Text = "";
            txtInfoFormat.Text = "";
            txtInfoQuality.Text = "";
            progConvertCurrent.Value = 0;
            progConvertAll.Value = 0;
            txtConvertAll.Text = @"0%";
            // Status text shown while working comes from the Convert/Progress section of the same
            // XML file.
            string sConfigFile3 = System.AppDomain.CurrentDomain.BaseDirectory;
            sConfigFile3 += @"aConverter.xml";

            XmlDocument oDoc3 = new XmlDocument();
            oDoc3.Load(sConfigFile3);
            XmlElement oElement3 = oDoc3.DocumentElement;
            XmlNode oNodeInfo = oElement3.SelectSingleNode("/aConverter/Convert/Progress/@TXT_INFO_WORKING");
            txtConvertStatus.Text = oNodeInfo.Value;


            // Count selected entrys
            iSelectedAll = 0;
            iSelectedCur = 0;
            // Run state is reset before counting: iCurConvertIndex starts at 0 so ConvertFileList
            // searches from the top, and iSelectedCur counts up from 0 as files start.
            bConverting = true;
            bConvertCanceled = false;
            sCurConvertPath = null;
            iListFileCount = iNumItems;
            iCurConvertIndex = 0;
            // iSelectedAll becomes the total used to scale the overall progress bar in
            // OnConvertProgress.
            for (int nCnt = 0; nCnt < listViewPhoto.Items.Count; nCnt++)
            {
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[nCnt];
                if (item.IsSelected == true)
                    iSelectedAll++;
            }
            if (iSelectedAll <= 0)
            {
                // With nothing checked the run is cleared again before the message, so the button
                // works on the next click.
                bConverting = false;

                XmlNode oNodeMessage1;
                string sConfigFile1 = System.AppDomain.CurrentDomain.BaseDirectory;
                sConfigFile1 += @"aConverter.xml";

                XmlDocument oDoc1 = new XmlDocument();
                oDoc1.Load(sConfigFile1);
                XmlElement oElement1 = oDoc1.DocumentElement;
                oNodeMessage1 = oElement1.SelectSingleNode("/aConverter/Messages/@TXT_NO_ENTRYS_SEL");
                wndMessage myDlg = new wndMessage(oNodeMessage1.Value);
                myDlg.ShowDialog();

                return;
            }

            //start the convert process
            gridConvert.Visibility = Visibility.Visible;

            // Converts only the first checked file; the rest follow through OnConvertStop calling
            // ConvertFileList again.
            ConvertFileList();
        }

        // convert the selected file of playlist
        private void ConvertFileList()
        {
            // find the next valid list element ----------------------
            bool bLoop = false;
            // Advances iCurConvertIndex to the next checked item at or after its current value;
            // bLoop never changes, so only the two breaks leave the loop, the first when the index
            // has run past the end.
            while (!bLoop)
            {
                if (listViewPhoto.Items.Count <= iCurConvertIndex)
                    break;

                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[iCurConvertIndex];
                if (item.IsSelected == true)
                    break;
                iCurConvertIndex++;
            }

            // A file is started only when a checked item was found and the run was not canceled;
            // otherwise the else branch ends the run.
            if (listViewPhoto.Items.Count > iCurConvertIndex && bConvertCanceled == false)
            {
                // Start converting -------------------------
                bConvertCanceled = false;
                // One-based number of the file being converted, shown as "n / total" and used for
                // the overall progress.
                iSelectedCur++;

                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[iCurConvertIndex];

                // create output fullname
                string sFormat = comboFormat.Text;
                // Output path is the target folder, the source name without its extension, a dot
                // and the format label in lower case.
                string sOutput = TextboxConvertPath.Text + item.FileName + "." + sFormat.ToLower();

                // get dimension
                string sSize = comboSize.Text;
                // Size labels have the form "W x H": for "640 x 480" the text before " x " gives
                // 640, and the text after the three-character separator gives 480; a label without
                // " x " throws here.
                int nOutWidth = Convert.ToInt32(sSize.Remove(sSize.IndexOf(@" x ")));
                int nOutHeight = Convert.ToInt32(sSize.Remove(0, sSize.IndexOf(@" x ") + 3));

                // get image format
                ImageFormat convFormat = ImageFormat.Jpeg;
                // The image format follows the combo's index, not its text: 0 is JPEG, 1 PNG, 2
                // BMP, and any other index falls back to JPEG.
                switch (comboFormat.SelectedIndex)
                {
                    case 0: // jpeg
                        convFormat = ImageFormat.Jpeg;
                        break;
                    case 1: // png
                        convFormat = ImageFormat.Png;
                        break;
                    case 2: //bmp
                        convFormat = ImageFormat.Bmp;
                        break;
                    default:
                        convFormat = ImageFormat.Jpeg;
                        break;
                }

                // set progress
                switch (m_nPseudoProgress)
                {
                    case 0:
                        m_nPseudoProgress = 50;
                        break;
                    case 50:
                        m_nPseudoProgress = 100;
                        break;
                    default:
                        m_nPseudoProgress = 0;
                        break;
                }

                // With keep-display-size checked, the selected size is replaced by the source
                // dimensions recorded when the item was added, and PicConverter is told so through
                // bOrgSize.
                bool bOrgSize = false;
                if (checkKeepDisplaysize.IsChecked == true)
                {
                    nOutWidth = item.nWidth;
                    nOutHeight = item.nHeight;
                    bOrgSize = true;
                }
                // The three border modes are passed to PicConverter together; the cast throws if a
                // radio button's IsChecked is null.
                bool bStretch = (bool)radioStretchBorder.IsChecked;
                bool bCut = (bool)radioCutBorder.IsChecked;
                bool bBlack = (bool)radioBlackBorder.IsChecked;
                // create new converter instance and try to start it
                PicConverter converter = new PicConverter(this, item.FileLink, sOutput, nOutWidth, nOutHeight, convFormat, m_nPseudoProgress, bOrgSize, bBlack, bCut, bStretch);
                // The next file is started only from OnConvertStop, which advances the index and
                // calls this method again.
                converter.convertFile();
            }
            else
            {
                // Run is over: counters and bars are reset and the done state is shown, whether
                // the list was finished or canceled.
                iCurConvertIndex = 0;
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCurrent.Value = 0;
                progConvertAll.Value = 0;

                // get the done message
                string sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
                sConfigFile += @"aConverter.xml";

                XmlDocument oDoc = new XmlDocument();
                oDoc.Load(sConfigFile);
                XmlElement oElement = oDoc.DocumentElement;
                XmlNode oNodeInfo = oElement.SelectSingleNode("/aConverter/Convert/Progress/@TXT_INFO_DONE");
                txtConvertStatus.Text = oNodeInfo.Value;
                txtInfoFile.Text = "";
                txtInfoFormat.Text = "";
                txtInfoQuality.Text = "";
                txtConvertAll.Text = @"100%";
                btnConvertDone.Visibility = Visibility.Visible;
                btnCancelConvert.Visibility = Visibility.Hidden;

                // Cleared before the cancel cleanup so a new run can be started.
                bConverting = false;

                // remove the last converted file if cancel button was pressed
                if (bConvertCanceled)
                {
                    // On cancel the output of the last file started is deleted; sCurConvertPath
                    // holds the path reported by OnConvertProgress.
                    bConvertCanceled = false;
                    File.Delete(sCurConvertPath);
                }

                sCurConvertPath = null;
            }
        }

        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag and hides the panel; the file in progress is not interrupted, and
            // the flag takes effect in OnConvertStop and ConvertFileList once that file reports it
            // has stopped.
            bConvertCanceled = true;
            gridConvert.Visibility = Visibility.Hidden;
        }

        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            // Opening a folder path with Process.Start shows it in the shell's file browser.
            Process.Start(TextboxConvertPath.Text);
        }

        /// <summary>
        /// Only hides the progress panel; the run state was already reset in ConvertFileList.
        /// </summary>
        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            // hide the work status
            gridConvert.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Called with the current file's progress (0 to 100) and output path; the path is kept for
        /// enhancement in OnConvertStop and for deletion on cancel.
        /// </summary>
        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            sCurConvertPath = outputfile;

            // The XML file is loaded again on every progress call to read the resolution label.
            string sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
            sConfigFile += @"aConverter.xml";

            XmlDocument oDoc = new XmlDocument();
            oDoc.Load(sConfigFile);
            XmlElement oElement = oDoc.DocumentElement;

            // Informations
            string stdFileName = outputfile.Remove(0, outputfile.LastIndexOf(@"\") + 1);
            // Shows "current / total, name", where the name is everything after the last backslash
            // of the output path.
            txtInfoFile.Text = iSelectedCur + " / " + iSelectedAll + ", " + stdFileName;
            txtInfoFormat.Text = comboFormat.Text;
            XmlNode oNodeResolution = oElement.SelectSingleNode("/aConverter/Convert/Information/@TXT_RESOLUTION");
            txtInfoQuality.Text = oNodeResolution.Value + " " + comboSize.Text;

            // progress 
            progConvertCurrent.Value = iProgressValue;
            progConvertAll.Minimum = 0;
            // The overall bar has 100 units per checked file, so three files give a maximum of
            // 300.
            progConvertAll.Maximum = iSelectedAll * 100;
            // Finished files count 100 each plus the current file's progress: the second of three
            // files at 40 gives 140 of 300.
            progConvertAll.Value = ((iSelectedCur - 1) * 100) + iProgressValue;
            // Dividing by the file count turns units into a percentage, truncated: 140 / 3 shows
            // 46%.
            int iPercent = (int)(progConvertAll.Value / iSelectedAll);
            txtConvertAll.Text = iPercent + "%";

        }

        /// <summary>
        /// Finishes one file: unless canceled, it fills the current bar and optionally enhances the
        /// written output in place, then advances the index and asks ConvertFileList for the next
        /// checked file.
        /// </summary>
        public void OnConvertStop()
        {
            // On cancel, enhancement is skipped and ConvertFileList is still called, which then
            // ends the run and deletes this output.
            if (!bConvertCanceled)
            {
                progConvertCurrent.Value = 100;
                EVPLImageFileFormat theFormat;

                // do extra image post processing ...
                if (checkEnhance.IsChecked == true)
                {
                    // Any failure while enhancing is swallowed, leaving the converted file as
                    // written, so one bad file does not stop the chain.
                    try
                    {
                        oImgImage.LoadFromFile(sCurConvertPath, out theFormat);

                        // Two flag bits are set; the color bit is cleared again below when
                        // auto-color is unchecked.
                        uint enhFlags = 0;
                        uint colorFlags = 0;
                        enhFlags |= 0x10;
                        colorFlags |= 0x20;
                        if (checkAutoColor.IsChecked == false)
                            colorFlags = 0;

                        // The quality slider's value is truncated to an unsigned integer as the
                        // first parameter; the remaining four numeric parameters are passed as
                        // zero.
                        oImgEnhancer.SetParams((uint)qualitySlider.Value, enhFlags | colorFlags, 0, 0, 0, 0);

                        oImgEnhancer.Process(oImgImage);

                        // Saved back over the same path in the format detected at load, with 100
                        // as the last argument.
                        oImgImage.SaveToFile(sCurConvertPath, theFormat, 100);
                    }
                    catch { }
                }
            }
            else
            {
                progConvertCurrent.Value = 0;
            }

            // Start the next file in the list, if there's one
            iCurConvertIndex++;
            // Called even after a cancel, so the run always reaches the finishing branch of
            // ConvertFileList.
            ConvertFileList();
        }

        /// <summary>
        /// Shows the details of the selected list item, reading its resolution and EXIF tags from
        /// the file the first time they are needed.
        /// </summary>
        private void menuPhotoInformation_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            // check if any item selected
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            // check is list empty
            if (listViewPhoto.Items.Count == 0)
            {
                return;
            }
            else
            {
                int iSelectedIndex = listViewPhoto.SelectedIndex;
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[iSelectedIndex];

                // EXIF data is read once per item and cached; if reading fails, ExifLoaded stays
                // false and the next request tries again.
                if (item.ExifLoaded == false)
                {
                    try
                    {
                        // The image is disposed at the end of the block, so the source file is not
                        // kept locked while the window is open.
                        using (System.Drawing.Image img = System.Drawing.Image.FromFile(item.FileLink))
                        {
                            item.FileResolution = img.Width.ToString() + " x " + img.Height.ToString();
                            item.nWidth = img.Width;
                            item.nHeight = img.Height;
                            ReadExifData(img.PropertyItems, item);
                            item.ExifLoaded = true;
                        }
                    }
                    catch
                    { }
                }

                // The window is shown even when reading failed, with whatever the item already
                // holds.
                wndPhotoInformation myDlg = new wndPhotoInformation(item);
                myDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the folder containing the selected item's source file in the shell.
        /// </summary>
        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            // check if any item selected
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            // check is list empty
            if (listViewPhoto.Items.Count == 0)
            {
                return;
            }
            else
            {
                int iSelectedIndex = listViewPhoto.SelectedIndex;
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[iSelectedIndex];

                // Cutting at the last backslash leaves the folder path without the trailing
                // separator.
                string path = item.FileLink.Remove(item.FileLink.LastIndexOf(@"\"));
                Process.Start(path);
            }
        }

        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            // check if any item selected
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            // check is list empty
            if (listViewPhoto.Items.Count == 0)
            {
                return;
            }
            else
            {
                int iSelectedIndex = listViewPhoto.SelectedIndex;
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[iSelectedIndex];
                // Only the check mark changes; the item is converted on the next run if this stays
                // set.
                item.IsSelected = true;
            }
        }

        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            // check if any item selected
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            // check is list empty
            if (listViewPhoto.Items.Count == 0)
            {
                return;
            }
            else
            {
                int iSelectedIndex = listViewPhoto.SelectedIndex;
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[iSelectedIndex];
                // Unchecked items are skipped by the search loop in ConvertFileList and not
                // counted in iSelectedAll.
                item.IsSelected = false;
            }
        }

        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            // check is list empty
            int nCnt1 = listViewPhoto.Items.Count;
            if (nCnt1 == 0)
                return;

            // Every item in the list is checked, whatever the current selection.
            for (int nCnt = 0; nCnt < nCnt1; nCnt++)
            {
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[nCnt];
                item.IsSelected = true;
            }
        }

        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            // check is list empty
            int nCnt1 = listViewPhoto.Items.Count;
            if (nCnt1 == 0)
                return;

            for (int nCnt = 0; nCnt < nCnt1; nCnt++)
            {
                // Every item in the list is unchecked, so a run started now stops with the
                // no-selection message.
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[nCnt];
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Removes the selected item from the bound collection; the file on disk is not touched.
        /// </summary>
        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;

            // check if any item selected
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;

            // check is list empty
            if (listViewPhoto.Items.Count == 0)
            {
                return;
            }
            else
            {
                int iSelectedIndex = listViewPhoto.SelectedIndex;
                PhotoFileListData.PhotoFileListItem item = ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource)[iSelectedIndex];
                ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource).RemoveAt(iSelectedIndex);
                // The default view over the collection is refreshed after the removal.
                ICollectionView view = CollectionViewSource.GetDefaultView(listViewPhoto.ItemsSource);
                view.Refresh();
            }
        }

        /// <summary>
        /// Empties the bound collection; files on disk are not touched.
        /// </summary>
        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // check is list empty
            int nCnt1 = listViewPhoto.Items.Count;
            if (nCnt1 == 0)
                return;

            ((ObservableCollection<PhotoFileListData.PhotoFileListItem>)listViewPhoto.ItemsSource).Clear();
        }

        /// <summary>
        /// Checked and Unchecked both run the same test on the current state, so either handler
        /// shows the enhancement options only while the box is checked.
        /// </summary>
        private void checkEnhance_Checked(object sender, RoutedEventArgs e)
        {
            if (checkEnhance.IsChecked == true)
                stackEnhance.Visibility = Visibility.Visible;
            else
                stackEnhance.Visibility = Visibility.Hidden;

        }

        private void checkEnhance_Unchecked(object sender, RoutedEventArgs e)
        {
            if (checkEnhance.IsChecked == true)
                stackEnhance.Visibility = Visibility.Visible;
            else
                stackEnhance.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Size choice and fit options are disabled here because ConvertFileList then takes the
        /// output size from each source image.
        /// </summary>
        private void checkKeepDisplaysize_Checked(object sender, RoutedEventArgs e)
        {
            comboSize.IsEnabled = false;
            stackFitImage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Restores the size choice and fit options used when converting to a fixed size.
        /// </summary>
        private void checkKeepDisplaysize_Unchecked(object sender, RoutedEventArgs e)
        {
            comboSize.IsEnabled = true;
            stackFitImage.Visibility = Visibility.Visible;
        }
    }
}
