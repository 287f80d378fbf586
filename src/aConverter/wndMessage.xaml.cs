using System.Windows;

namespace aConverter
{
    public partial class wndMessage : Window
    {
        public wndMessage(string sText)
        {
            InitializeComponent();
            Window1 mainWindow = Application.Current.MainWindow as Window1;
            colorRect_Background.Fill = mainWindow.colorRect_Background.Fill;
            colorRect_Text.Fill = mainWindow.colorRect_Text.Fill;

            txtMessage.Text = sText;
        }

        /// <summary>
        /// Used while a disc loads: the caller closes the window itself.
        /// </summary>
        public void HideButtons()
        {
            btnOK.Visibility = Visibility.Collapsed;
        }

        // Close, not DialogResult: the window is also shown without ShowDialog.
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
