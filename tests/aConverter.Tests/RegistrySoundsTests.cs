/*
 * Checks that RegistryWrapper's saved sounds survive a mute. A test event is set under the current
 * user's default sound scheme, saved to a temporary file, muted, and then restored by a new
 * wrapper.
 */
using System.IO;
using Microsoft.Win32;
using RegistrySounds;
using Xunit;

namespace aConverter.Tests
{
    public class RegistrySoundsTests
    {
        const string Events = "AppEvents\\Schemes\\Apps\\.Default\\";

        [Fact]
        public void SavesMutesAndRestoresSystemSounds()
        {
            string name = "aConverterTestEvent";
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Events + name + "\\.current"))
                k.SetValue("", "ding.wav");
            string save = Path.GetTempFileName();
            try
            {
                RegistryWrapper sounds = new RegistryWrapper();
                sounds.GetSystemSound();
                sounds.SaveSystemSound(save);
                sounds.MuteSystemSound();
                Assert.Equal("", Current(name));

                // A new instance does the restore, so the sound must come back from the file and
                // not from the first wrapper's memory.
                new RegistryWrapper().RestoreSystemSound(save);
                Assert.Equal("ding.wav", Current(name));
            }
            finally
            {
                // Passing false for throwOnMissingSubKey keeps the cleanup from failing if the key
                // is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(Events + name, false);
                File.Delete(save);
            }
        }

        static string Current(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Events + name + "\\.current"))
                return (string)k.GetValue("");
        }
    }
}
