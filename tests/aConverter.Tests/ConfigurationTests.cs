/*
 * Checks the configuration the application reads at run time. aConverter.xml must hold a non-empty
 * value for every "/aConverter/..." path written in the sources, and registry settings written
 * through a newly built AppHelper must read back after the application's key has been deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using Ralbevel.Common;
using Xunit;

namespace aConverter.Tests
{
    public class ConfigurationTests
    {
        // Every "/aConverter/..." path written anywhere in src, so a path added later is checked too.
        [Fact]
        public void AConverterXmlHoldsEveryTextPathTheCodeReads()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until an ancestor holds src/aConverter, so the
            // sources are found wherever the build puts its output.
            while (!Directory.Exists(Path.Combine(root, "src", "aConverter")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(root, "src", "aConverter", "aConverter.xml"));

            List<string> paths = new List<string>();
            foreach (string file in Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories))
                foreach (Match m in Regex.Matches(File.ReadAllText(file), "\"(/aConverter/[^\"]+)\""))
                    paths.Add(m.Groups[1].Value);

            // A known path must be among the matches; otherwise a scan that found nothing would
            // leave missing empty and pass.
            Assert.Contains("/aConverter/Messages/@TXT_NO_ENTRYS", paths);
            List<string> missing = paths.FindAll(p => doc.SelectSingleNode(p) == null || doc.SelectSingleNode(p).Value.Length == 0);
            Assert.Empty(missing);
        }

        // On the first run the application's key does not exist yet; the settings must still be kept.
        [Fact]
        public void SettingsAreKeptFromTheFirstRun()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AppHelper.Instance.RegistryPath, false);
            // The true argument lets Activator call a non-public constructor, which gives a new
            // instance instead of the shared Instance.
            AppHelper settings = (AppHelper)Activator.CreateInstance(typeof(AppHelper), true);
            settings.SetRegistyInt("Video", "Format", 2);
            Assert.Equal(2, settings.GetRegistyInt("Video", "Format", 0));
        }
    }
}
