/*
 * Shows one audio item's title, artist, album, duration, format details and source path in a
 * dialog that takes the main window's three color fills. The constructor does all the filling. The
 * handlers let the user drag the window, close it with a false dialog result, or open the file's
 * folder in Explorer.
 */
namespace aConverter
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;

    public partial class wndAudioInformation : Window
    {
        public wndAudioInformation(AudioFileListData.AudioFileListItem audioitem)
        {
            InitializeComponent();
            // The main window must be a Window1, or mw is null and the next line throws.
            Window1 mw = Application.Current.MainWindow as Window1;
            this.colorRect_Background.Fill = mw.colorRect_Background.Fill;
            this.colorRect_Foreground.Fill = mw.colorRect_Foreground.Fill;
            this.colorRect_Text.Fill = mw.colorRect_Text.Fill;

            if (audioitem.CoverLink != null && audioitem.CoverLink.Length > 0)
            {
                // A cover link that is not a valid URI or fails to load leaves the cover empty
                // instead of failing the dialog.
                try
                {
                    this.imgCover.Source = new BitmapImage(new Uri(audioitem.CoverLink));
                }
                catch { }
            }
            // Only a null title falls back to the file name; an empty title is shown as it is.
            if (audioitem.MetaTitle == null)
            {
                this.txtInfoTitle.Text = audioitem.FileName;
            }
            else
            {
                this.txtInfoTitle.Text = audioitem.MetaTitle;
            }
            this.txtInfoArtist.Text = audioitem.MetaArtist;
            this.txtInfoAlbum.Text = audioitem.MetaAlbum;
            this.txtInfoDuration.Text = audioitem.FileDuration;

            this.txtFormatType.Text = audioitem.FileFormat;
            this.txtFormatChannels.Text = audioitem.FileChannels;
            this.txtFormatBitrate.Text = audioitem.FileBitrate;
            this.txtFormatSamplerate.Text = audioitem.FileSamplerate;
            this.txtFormatDRM.Text = audioitem.FileDRM;

            this.txtSourcePath.Text = audioitem.FileLink;
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cuts the path at its last backslash, so "C:\Music\a.mp3" opens "C:\Music"; with
                // no backslash, LastIndexOf gives -1, Remove throws, and the catch ignores it.
                System.Diagnostics.Process.Start("explorer", this.txtSourcePath.Text.Remove(this.txtSourcePath.Text.LastIndexOf("\\")));
            }
            catch { }
        }
    }
}
