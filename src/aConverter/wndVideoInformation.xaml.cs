/*
 * Shows a read-only information window for one video list item, using the colours of the main
 * window. The constructor copies the item's metadata, format details and source path into text
 * fields and loads the cover image when a link is present. The close and cancel buttons both end
 * the dialog with a false result. Open Folder starts Explorer on the folder part of the source
 * path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VideoFileListData;
using System.Diagnostics;

namespace aConverter
{
    public partial class wndVideoInformation : Window
    {
        public wndVideoInformation(VideoFileListData.VideoFileListItem videoitem)
        {
            // Assumes the application's main window is a Window1. Its colour rectangles are read
            // below.
            Window1 mainWindow = Application.Current.MainWindow as Window1;
            InitializeComponent();

            // take over the colors of the main window
            colorRect_Background.Fill = mainWindow.colorRect_Background.Fill;
            colorRect_Foreground.Fill = mainWindow.colorRect_Foreground.Fill;
            colorRect_Text.Fill = mainWindow.colorRect_Text.Fill;

            // A link that is not a valid URI or cannot be loaded is ignored, and the cover stays
            // empty.
            if ( videoitem.CoverLink != null && videoitem.CoverLink.Length > 0 )
            {
                try
                {
                    imgCover.Source = new BitmapImage(new Uri(videoitem.CoverLink));
                }
                catch
                {

                }
            }
            txtInfoTitle.Text       = videoitem.FileName;
            txtInfoArtist.Text      = videoitem.MetaArtist;
            txtInfoAlbum.Text       = videoitem.MetaAlbum;
            txtInfoDuration.Text    = videoitem.FileDuration;

            txtFormatType.Text          = videoitem.FileFormat;
            txtFormatScreenSize.Text    = videoitem.FileScreensize;
            txtFormatFramerate.Text     = videoitem.FileFramerate;
            txtFormatBitrate.Text       = videoitem.FileBitrate;

            // The DRM field is always shown as "-", whatever the item holds.
            txtFormatDRM.Text = "-";
            
            txtSourcePath.Text = videoitem.FileLink;
        }

        private void btnClose_Click ( object sender, RoutedEventArgs e )
        {
            this.DialogResult = false;
        }

        private void Window_MouseLeftButtonDown ( object sender, MouseButtonEventArgs e )
        {
            // Lets the user move the window by dragging with the left mouse button.
            this.DragMove();
        }

        private void btnCancel_Click ( object sender, RoutedEventArgs e )
        {
            this.DialogResult = false;
        }

        private void btnOpenFolder_Click ( object sender, RoutedEventArgs e )
        {
            string sPath = txtSourcePath.Text ?? "";
            // Everything from the last backslash on is cut off, so "C:\Videos\a.mp4" opens
            // "C:\Videos". With no backslash, or one only at position 0, nothing is started.
            int nIndex = sPath.LastIndexOf("\\");
            if ( nIndex > 0 )
                Process.Start("explorer", "\"" + sPath.Remove(nIndex) + "\"");
        }
    }
}
