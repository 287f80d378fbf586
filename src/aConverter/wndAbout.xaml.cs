using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace aConverter
{
    public partial class wndAbout : Window
    {
        private Window1 mainWindow; 
        public wndAbout()
        {
            InitializeComponent();

            // The main window must be a Window1, because its fills and logo are read right after
            // this.
            mainWindow = System.Windows.Application.Current.MainWindow as Window1; 


            colorRect_Background.Fill = mainWindow.colorRect_Background.Fill;
            colorRect_Foreground.Fill = mainWindow.colorRect_Foreground.Fill;
            colorRect_Text.Fill = mainWindow.colorRect_Text.Fill;

            imgLogo.Source = mainWindow.imgMainLogo.Source;
            System.Reflection.AssemblyTrademarkAttribute trademarkAttribute = (System.Reflection.AssemblyTrademarkAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTrademarkAttribute));
            // This text also serves as the target that txtLink_MouseLeftButtonDown opens.
            txtLink.Text = trademarkAttribute.Trademark;

            System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            txtProduct.Text = titleAttribute.Title;

            txtVersionNr.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // An install version set on the main window takes precedence over the assembly
            // version.
            if (mainWindow.sAPPINSTALL_VERSION != null)
            {
                txtVersionNr.Text = mainWindow.sAPPINSTALL_VERSION;
            }


            System.Reflection.AssemblyCopyrightAttribute copyrightAttribute = (System.Reflection.AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCopyrightAttribute));
            txtCopyright.Text = copyrightAttribute.Copyright;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed; the catch ignores that
                // case.
                this.DragMove();
            }
            catch { }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was opened with ShowDialog, and ShowDialog
            // returns this value.
            this.DialogResult = false;
        }
        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void txtLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoToWebPage(txtLink.Text);
        }
        /// <summary>
        /// Starts a process whose file name is the given text, leaving it to the shell to open. Any
        /// failure to start is swallowed, so a bad link simply does nothing.
        /// </summary>
        private void GoToWebPage(string WebUrl)
        {
            using (Process oIEProcess = new Process())
            {
                oIEProcess.StartInfo.FileName = WebUrl;
                try
                {
                    oIEProcess.Start();
                }
                catch { }
            }
        }
    }
}
