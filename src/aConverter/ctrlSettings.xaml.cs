/*
 * Loads and saves this panel's settings under a Settings subkey of the main window's g_sAppRegKey
 * in HKEY_CURRENT_USER. InitControl fills the check boxes, e-mail box and password box from the
 * stored values. CloseControl writes the current state back: check boxes as DWORD 1 or 0, text as
 * strings. If any read fails, InitControl calls CloseControl, which creates the key and stores
 * what the controls then show. mainWindow is taken when the control is constructed, so a Window1
 * must already be the application's MainWindow by then.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace aConverter
{
    public partial class ctrlSettings : UserControl
    {
        Window1 mainWindow = System.Windows.Application.Current.MainWindow as Window1;

        public ctrlSettings()
        {
            InitializeComponent();
        }

        public void InitControl()
        {
            string keySettings = mainWindow.g_sAppRegKey + "\\Settings";
            try
            {
                // A missing key or value throws, and the catch stores the current choices.
                using (RegistryKey rkRead = Registry.CurrentUser.OpenSubKey(keySettings))
                {
                    // Values are read in this order, so a failure partway leaves the earlier
                    // controls loaded. The catch then saves those together with the untouched
                    // later controls.
                    checkBoxAddToiTunes.IsChecked = (int)rkRead.GetValue("AddToiTunes") != 0;
                    checkBox_EnableHq.IsChecked = (int)rkRead.GetValue("EnableHq") != 0;
                    checkBoxStartDownload.IsChecked = (int)rkRead.GetValue("StartDownload") != 0;
                    txtBox_NicoEmailAddress.Text = (string)rkRead.GetValue("NicoEmailAddress");
                    pwd_NicoPassword.Password = (string)rkRead.GetValue("NicoPassword");
                }
            }
            catch
            {
                CloseControl();
            }
        }

        public void CloseControl()
        {
            string keySettings = mainWindow.g_sAppRegKey + "\\Settings";
            using (RegistryKey rkWrite = Registry.CurrentUser.CreateSubKey(keySettings))
            {
                // Comparing with true stores an indeterminate (null) check state as 0, the same as
                // unchecked. On reading, any nonzero value gives true.
                rkWrite.SetValue("AddToiTunes", checkBoxAddToiTunes.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
                rkWrite.SetValue("EnableHq", checkBox_EnableHq.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
                rkWrite.SetValue("StartDownload", checkBoxStartDownload.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
                rkWrite.SetValue("NicoEmailAddress", txtBox_NicoEmailAddress.Text);
                rkWrite.SetValue("NicoPassword", pwd_NicoPassword.Password);
            }
        }
    }
}
