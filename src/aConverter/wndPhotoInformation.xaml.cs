/*
 * Shows one photo's details in a dialog that takes its colour fills from the main window. The
 * dialog displays a preview loaded from the item's FileLink and copies the item's stored name,
 * format, resolution, size, dates, camera and path into text fields. Open Folder starts Explorer
 * on the folder part of that path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;

namespace aConverter
{
    public partial class wndPhotoInformation : Window
    {
        public wndPhotoInformation(PhotoFileListData.PhotoFileListItem pitem)
        {
            InitializeComponent();

            Window1 mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            colorRect_Background.Fill = mainWindow.colorRect_Background.Fill;
            colorRect_Foreground.Fill = mainWindow.colorRect_Foreground.Fill;
            colorRect_Text.Fill = mainWindow.colorRect_Text.Fill;

            // The preview is set only if FileLink forms a valid URI and GDI+ can open it as an
            // image. Otherwise the catch leaves the preview empty and the rest of the dialog still
            // fills in.
            try
            {
                BitmapImage suppImageSource = new BitmapImage(new Uri(pitem.FileLink));
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(pitem.FileLink))
                    imgCover.Source = suppImageSource;
            }
            catch { }

            txtInfoTitle.Text = pitem.FileName;
            txtInfoFormat.Text = pitem.FileFormat;
            txtInfoResolution.Text = pitem.FileResolution;
            txtInfoFilesize.Text = pitem.FileSize;
            txtInfoCaptureDate.Text = pitem.FileCaptureDate;
            txtInfoLastModified.Text = pitem.FileDateLastChanged;
            txtInfoCamera.Text = pitem.FileCamera;
            // The path text shown here is also what btnOpenFolder_Click derives the folder from.
            txtSourcePath.Text = pitem.FileLink;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Cuts the text from the last backslash onward, removes any quotes, and wraps the
            // folder in quotes so that a path with spaces reaches Explorer as one argument. For
            // example, C:\Photos\a.jpg opens "C:\Photos".
            System.Diagnostics.Process.Start("explorer", "\"" + txtSourcePath.Text.Remove(txtSourcePath.Text.LastIndexOf("\\")).Replace("\"", "") + "\"");
        }
    }
}
