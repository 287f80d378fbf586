/*
 * Gives the program one shared source for its identity, its per-user and machine-wide data
 * folders, and its typed per-user registry settings. The single instance reads company, title and
 * description from the executing assembly's attributes. It also reads an optional installer
 * version from install.xml beside the executable, and opens
 * HKEY_CURRENT_USER\Software\<company>\<title> for writing. Folder paths and registry keys are
 * both built from company and title. Registry reads and writes go through two private helpers that
 * catch every exception, so callers get the default value or a silent no-op instead of an error.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Ralbevel.Common
{
    internal class AppHelper
    {
        /// <summary>
        /// The private constructor means every caller shares this one instance and its open
        /// registry key.
        /// </summary>
        public static readonly AppHelper Instance = new AppHelper();

        string company;
        string title;
        string productID;
        string registryPath;
        string installerVersion;
        /// <summary>
        /// Opened once in the constructor and kept for the life of the instance; the helpers close
        /// only subkeys they open themselves, never this key.
        /// </summary>
        RegistryKey currentUserRegistryKey;

        #region Constuctor/Destructor

        // Destructor
        ~AppHelper()
        {
            // Nothing else in the class closes this key, so it stays open until the instance is
            // finalized.
            if (currentUserRegistryKey != null)
            {
                currentUserRegistryKey.Close();
            }
        }

        private AppHelper()
        {
            // Each attribute is optional; a missing one leaves its field null, which string.Format
            // later turns into an empty segment of the registry path.
            AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
            if (companyAttribute != null)
            {
                company = companyAttribute.Company;
            }

            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            if (titleAttribute != null)
            {
                title = titleAttribute.Title;
            }

            AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
            if (descriptionAttribute != null)
            {
                productID = descriptionAttribute.Description;
            }

            // If install.xml is absent, cannot be parsed or lacks the attribute, InstallerVersion
            // stays null.
            string installFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml");
            if (File.Exists(installFile))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(installFile);
                    XmlElement elementMain = doc.DocumentElement;

                    if (elementMain != null)
                    {
                        try
                        {
                            // The XPath is absolute, so the root element must be named
                            // InstallData; when nothing matches, nodeVersion is null and the next
                            // line throws into the empty catch.
                            XmlNode nodeVersion = elementMain.SelectSingleNode("/InstallData/Version/@Value");
                            installerVersion = nodeVersion.Value;
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                { }
            }
            
            // Example: company X and title Y give Software\X\Y under HKEY_CURRENT_USER.
            registryPath = string.Format("Software\\{0}\\{1}", company, title);

            // Opens the key writable, and makes it on the first run.
            currentUserRegistryKey = Registry.CurrentUser.CreateSubKey(registryPath);
        }
        #endregion

        #region Properties
        public string Company
        {
            get { return company; }
        }

        public string Title
        {
            get { return title; }
        }

        public string RegistryPath
        {
            get { return registryPath; }
        }

        public string InstallerVersion
        {
            get { return installerVersion; }
        }
        #endregion

        #region Folders and Paths
        public string GetUserProgramDataFolder(string subfolder = null, bool create = false)
        {
            return GetFolderPath(Environment.SpecialFolder.ApplicationData, subfolder, create);
        }

        public string GetCommonProgramDataFolder(string subfolder = null, bool create = false)
        {
            return GetFolderPath(Environment.SpecialFolder.CommonApplicationData, subfolder, create);
        }

        // Gett the path to some special folders. The special folders will be appended by company and product name.
        // An optional sub folder can be provided. 
        // An optional create flag can be provided, in that case the final folder will be created if it does not exist
        private string GetFolderPath(Environment.SpecialFolder folder, string subfolder = null, bool create = false)
        {
            // Example: ApplicationData with company X, title Y and subfolder Logs gives
            // <AppData>\X\Y\Logs. A null or empty subfolder stops at the title folder. The folder
            // is made only when create is true, and CreateDirectory also makes any missing parent
            // folders.
            string path = Path.Combine(Environment.GetFolderPath(folder), company);
            path = Path.Combine(path, title);

            if (!string.IsNullOrEmpty(subfolder))
            {
                path = Path.Combine(path, subfolder);
            }
            if (create && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
        #endregion

        #region Registry
        private object GetRegistyValue(string section, string key, RegistryValueKind registryValueKind, object defaultValue = null)
        {
            try
            {
                // A null section reads the main key; any other section names a subkey that
                // CreateSubKey opens, creating it if absent, even on a read.
                RegistryKey rk = section == null ? currentUserRegistryKey : currentUserRegistryKey.CreateSubKey(section);
                try
                {
                    // GetValueKind throws when the value does not exist, which lands in the outer
                    // catch; a value of another kind falls through. Both cases end by returning
                    // defaultValue.
                    if (rk.GetValueKind(key) == registryValueKind)
                    {
                        return rk.GetValue(key, defaultValue);
                    }
                }
                finally
                {
                    // Only subkeys opened here are closed, because closing the shared key would
                    // break every later call.
                    if (rk != null && rk != currentUserRegistryKey)
                    {
                        rk.Close();
                    }
                }
            }
            catch (Exception)
            { }
            return defaultValue;
        }

        private void SetRegistyValue(string section, string key, RegistryValueKind registryValueKind, object value)
        {
            try
            {
                RegistryKey rk = section == null ? currentUserRegistryKey : currentUserRegistryKey.CreateSubKey(section);
                try
                {
                    rk.SetValue(key, value, registryValueKind);
                }
                finally
                {
                    if (rk != null && rk != currentUserRegistryKey)
                    {
                        rk.Close();
                    }
                }
            }
            catch (Exception)
            { }
        }

        public string[] GetRegistyMultiString(string section, string key, string[] defaultValue = null)
        {
            return GetRegistyValue(section, key, RegistryValueKind.MultiString, defaultValue) as string[];
        }

        public bool ExistsInRegistyMultiString(string section, string key, string value)
        {
            string[] currentValue = GetRegistyMultiString(section, key, null);
            if (currentValue == null)
            {
                return false;
            }

            // BinarySearch needs sorted data, so the array is sorted first; the default string
            // comparer is used, so matching is case-sensitive.
            Array.Sort<string>(currentValue);
            if (Array.BinarySearch<string>(currentValue, value) >= 0)
            {
                return true;
            }
            return false;
        }

        public void AddRegistyMultiString(string section, string key, string value)
        {
            string[] currentValue = GetRegistyMultiString(section, key, null);
            if (currentValue != null)
            {
                // After this sort, the existing entries are written back in sorted order with the
                // new value last. Later searches sort again before they look, so that order does
                // not matter to them.
                Array.Sort<string>(currentValue);
                if (Array.BinarySearch<string>(currentValue, value) >= 0)
                {
                    // we already have the value
                    return;
                }
                // add entry (no sorting)
                Array.Resize<string>(ref currentValue, currentValue.Length + 1);
                currentValue[currentValue.Length - 1] = value;
            }
            else 
            {
                // A missing value, or one of another kind, starts a new one-entry list, and that
                // list replaces whatever was stored under the name.
                currentValue = new string[1];
                currentValue[0] = value;
            }

            SetRegistyValue(section, key, RegistryValueKind.MultiString, currentValue);
        }

        public string GetRegistyString(string section, string key, string defaultValue = null)
        {
            return GetRegistyValue(section, key, RegistryValueKind.String, defaultValue) as string;
        }

        public void SetRegistyString(string section, string key, string value)
        {
            SetRegistyValue(section, key, RegistryValueKind.String, value);
        }

        public int GetRegistyInt(string section, string key, int defaultValue = 0)
        {
            // DWord values come back as int. A missing value, or one of another kind, yields
            // defaultValue; for example, a stored string gives 0 when no default is passed.
            object value = GetRegistyValue(section, key, RegistryValueKind.DWord, defaultValue);
            if (value is int)
            {
                return (int)value;
            }
            return defaultValue;
        }

        public void SetRegistyInt(string section, string key, int value)
        {
            SetRegistyValue(section, key, RegistryValueKind.DWord, value);
        }
        #endregion
    }
}
