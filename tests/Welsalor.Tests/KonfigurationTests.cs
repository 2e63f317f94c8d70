/*
 * Saves one project with its password and global key through Konfiguration, clears the password in
 * memory, restores, and checks that all values come back while the saved file holds no plain
 * password. The static state is first reset and rebuilt in a fixed order: device reset and start,
 * language, context data, paths, then defaults.
 */
using System.IO;
using Android.StandIn;
using de.norrilin.welsalor;
using Xunit;

namespace Welsalor.Tests
{
    public class KonfigurationTests
    {
        [Fact]
        public void SaveDataThenRestoreDataKeepsProjectAndPasswordEncrypted()
        {
            string home = Directory.CreateTempSubdirectory().FullName;
            Phone.Reset();
            Phone.Start(home);
            Konfiguration.OperationalData.Sprache = new Language();
            Konfiguration.InitData(new Android.App.Activity().ApplicationContext);
            Konfiguration.SetPath(new Android.App.Activity().ApplicationContext);
            Konfiguration.GeneratePath();
            Konfiguration.SetDefault();
            Konfiguration.KonfigData.NumberProjects = 1;
            Konfiguration.KonfigData.Projekt[0].Projektname = "Demo";
            Konfiguration.KonfigData.Projekt[0].Username = "anna";
            Konfiguration.KonfigData.Projekt[0].Rootpath = home;
            Konfiguration.OperationalData.SecretData.UserPasswort[0] = "geheim";
            Konfiguration.OperationalData.SecretData.GlobalKey = "abc123";

            Konfiguration.SaveData();
            string saved = File.ReadAllText(Konfiguration.OperationalData.StorageDirectoryPath + "Config01.bin");
            // The password is cleared in memory, so the assert after RestoreData can pass only if
            // the value was read back from the saved file.
            Konfiguration.OperationalData.SecretData.UserPasswort[0] = "";
            Konfiguration.RestoreData();

            Assert.DoesNotContain("geheim", saved);
            Assert.Equal(1, Konfiguration.KonfigData.NumberProjects);
            Assert.Equal("Demo", Konfiguration.KonfigData.Projekt[0].Projektname);
            Assert.Equal("geheim", Konfiguration.OperationalData.SecretData.UserPasswort[0]);
            Assert.Equal("abc123", Konfiguration.OperationalData.SecretData.GlobalKey);
        }
    }
}
