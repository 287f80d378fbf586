/*
 * Lists the freedb query results with the first one preselected, in the main window's colors. OK
 * sets DialogResult true only while an item is selected, and Cancel sets it false. Either of these
 * closes the window, which works only when it was opened with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace aConverter
{
    /// <summary>
    /// Lets the user pick one of several freedb matches; the pick is listboxCDEntries.SelectedItem.
    /// </summary>
    public partial class wndSelectCD : Window
    {
        public wndSelectCD(Freedb2.QueryResultCollection queryResults)
        {
            Window1 mainWindow = Application.Current.MainWindow as Window1;
            InitializeComponent();

            // take over the colors of the main window
            colorRect_Background.Fill = mainWindow.colorRect_Background.Fill;
            colorRect_Foreground.Fill = mainWindow.colorRect_Foreground.Fill;
            colorRect_Text.Fill = mainWindow.colorRect_Text.Fill;

            listboxCDEntries.ItemsSource = queryResults;
            listboxCDEntries.SelectedIndex = 0;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, and that exception is
                // ignored here.
                this.DragMove();
            }
            catch { }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK leaves the window open.
            if (listboxCDEntries.SelectedItem != null)
                this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
