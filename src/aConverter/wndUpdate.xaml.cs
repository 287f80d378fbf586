/*
 * Shows the update dialog: it reports the result of an update check and, on request, downloads the
 * new installer to a fixed temp file. Both constructors read their messages from attributes in
 * aConverter.xml beside the executable, and choose which of OK, Download and Cancel are visible.
 * Download starts an asynchronous WebClient transfer whose callbacks move the progress bar and
 * close the dialog. Cancel and Close set a flag so that a late completion does nothing.
 * DialogResult becomes true only after a download that finished without error.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;

namespace aConverter
{
    public partial class wndUpdate : Window
    {
        /// <summary>
        /// GetTempPath ends in a directory separator, so plain concatenation gives a valid path;
        /// the fixed name means each download overwrites the previous one.
        /// </summary>
        public string m_sTempUpdatePath = System.IO.Path.GetTempPath() + "iConvertUpdate.exe";
        private string m_sUpdateUrl = null;

        private WebClient downloadClient = null;
        private bool bCanceled = false;

        /// <summary>
        /// Needs the main window to be a Window1 and aConverter.xml to hold the new-update text;
        /// otherwise a NullReferenceException or the loader's exception escapes the constructor.
        /// This constructor always shows the new-update state with Download visible. The
        /// remaining-days text is filled in, but its panel stays hidden.
        /// </summary>
        public wndUpdate(string sUpdateUrl, int nRemainingUpdateDays)
        {
            InitializeComponent();
            Window1 mainWindow = Application.Current.MainWindow as Window1;
            colorRect_Background.Fill = mainWindow.colorRect_Background.Fill;
            colorRect_Foreground.Fill = mainWindow.colorRect_Foreground.Fill;
            colorRect_Text.Fill = mainWindow.colorRect_Text.Fill;

            txtUpdateDays.Text = nRemainingUpdateDays.ToString();

            m_sUpdateUrl = sUpdateUrl;
            string sConfigFile;
            sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
            sConfigFile += "aConverter.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sConfigFile);
            XmlElement elementMain = doc.DocumentElement;
            XmlNode nodeValue = elementMain.SelectSingleNode("/aConverter/Update/@UPDATE_TXT_NEWUPDATE");
            txtUpdateInfo.Text = nodeValue.Value;

            btnOK.Visibility = Visibility.Collapsed;
            btnDownload.Visibility = Visibility.Visible;
            btnDownload.Visibility = Visibility.Visible;
            stackUpdateDays.Visibility = Visibility.Hidden;
        }

        public wndUpdate(string sUpdateUrl, int nRemainingUpdateDays, Window1.UpdateState updateState)
        {
            InitializeComponent();
            stackUpdateDays.Visibility = Visibility.Hidden;
            string sConfigFile;
            sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
            sConfigFile += "aConverter.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sConfigFile);
            XmlElement elementMain = doc.DocumentElement;
            XmlNode nodeValue = elementMain.SelectSingleNode("/aConverter/Update/@UPDATE_TXT_CONNECTING");
            txtUpdateInfo.Text = nodeValue.Value;
            txtUpdateDays.Text = nRemainingUpdateDays.ToString();

            // Zero remaining days overrides the check result: days 0 with NewVersionFound still
            // shows the not-found text and only the OK button. Any state not listed in the switch
            // keeps the connecting text and the buttons as the XAML sets them.
            if (nRemainingUpdateDays != 0)
            {
                switch (updateState)
                {
                    case Window1.UpdateState.NoVersionFound:
                        nodeValue = elementMain.SelectSingleNode("/aConverter/Update/@UPDATE_TXT_NOTFOUND");
                        txtUpdateInfo.Text = nodeValue.Value;
                        btnOK.Visibility = Visibility.Visible;
                        btnDownload.Visibility = Visibility.Collapsed;
                        btnCancel.Visibility = Visibility.Collapsed;
                        break;
                    case Window1.UpdateState.NoNewVersionFound:
                        nodeValue = elementMain.SelectSingleNode("/aConverter/Update/@UPDATE_TXT_NOUPDATE");
                        txtUpdateInfo.Text = nodeValue.Value;
                        btnOK.Visibility = Visibility.Visible;
                        btnDownload.Visibility = Visibility.Collapsed;
                        btnCancel.Visibility = Visibility.Collapsed;
                        break;
                    case Window1.UpdateState.NewVersionFound:
                        {
                            // Of these branches, only this one stores the URL and shows Download;
                            // btnDownload_Click needs that URL, because new Uri throws on null.
                            m_sUpdateUrl = sUpdateUrl;
                            nodeValue = elementMain.SelectSingleNode("/aConverter/Update/@UPDATE_TXT_NEWUPDATE");
                            txtUpdateInfo.Text = nodeValue.Value;
                            btnOK.Visibility = Visibility.Collapsed;
                            btnDownload.Visibility = Visibility.Visible;
                            btnCancel.Visibility = Visibility.Visible;
                        }
                        break;
                }
            }
            else
            {
                nodeValue = elementMain.SelectSingleNode("/aConverter/Update/@UPDATE_TXT_NOTFOUND");
                txtUpdateInfo.Text = nodeValue.Value;
                btnOK.Visibility = Visibility.Visible;
                btnDownload.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Begin dragging the window
            this.DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, which must have been shown with ShowDialog;
            // false tells the caller there is no file to use.
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before CancelAsync because cancelling still raises
            // DownloadFileCompleted, and that callback must then return at once.
            bCanceled = true;
            if (downloadClient != null)
            {
                try
                {
                    downloadClient.CancelAsync();
                }
                catch
                {
                }
            }
            DialogResult = false;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            string sConfigFile;
            sConfigFile = AppDomain.CurrentDomain.BaseDirectory;
            sConfigFile += "aConverter.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sConfigFile);
            XmlElement elementMain = doc.DocumentElement;
            XmlNode nodeValue = elementMain.SelectSingleNode("/aConverter/Update/@UPDATE_TXT_UPDATE");
            txtUpdateInfo.Text = nodeValue.Value;

            // new Uri throws on a null or malformed URL, and the exception leaves this handler.
            Uri downloadUri = new Uri(m_sUpdateUrl);
            downloadClient = new WebClient();

            progDownload.Visibility = Visibility.Visible;
            progDownload.Value = 0.0;

            // Both handlers are attached before the transfer starts. A new WebClient is made for
            // each click and disposed in the completion callback.
            downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(updateProductProgressCallback);
            downloadClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(updateProductDownloadCompletedCallback);

            downloadClient.DownloadFileAsync(downloadUri, m_sTempUpdatePath);

            // Disabling the button keeps a second click from starting a parallel download to the
            // same temp file; the completion callback enables it again.
            btnDownload.IsEnabled = false;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing ends a running download as Cancel does.
            btnCancel_Click(sender, e);
        }

        private void updateProductProgressCallback(Object sender, DownloadProgressChangedEventArgs e)
        {
            // Off the UI thread, the handler re-queues itself on the bar's dispatcher with the
            // same arguments, and that second call takes this branch. Example: 42 percent sets the
            // bar's Value to 42.
            if (progDownload.CheckAccess())
            {
                progDownload.Value = (double)e.ProgressPercentage;
            }
            else
            {
                progDownload.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DownloadProgressChangedEventHandler(updateProductProgressCallback), sender, e);
            }
        }

        private void updateProductDownloadCompletedCallback(Object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            downloadClient.Dispose();
            // After Cancel or Close the dialog already has its result, so nothing more is done.
            if (bCanceled)
                return;
            btnDownload.IsEnabled = true;
            // A failed download leaves the dialog open, so the user can try again or cancel.
            if (e.Error != null)
                return;
            // Only a download that finished without error, and was not cancelled, gets here; true
            // closes the dialog and tells the caller the file at m_sTempUpdatePath is ready.
            DialogResult = true;
        }
    }
}
