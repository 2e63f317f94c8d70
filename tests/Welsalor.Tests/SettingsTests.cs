// Tests of the settings and project screens (Menu, QR code, Common, Projects, edit, delete) and of the
// main screen, driven on the stand-in phone (stubs/Device) as a user does; no server is needed.
using System;
using System.IO;
using System.Linq;
using System.Text;
using de.norrilin.welsalor;
using StandIn.Device;
using Xunit;

namespace Welsalor.Tests
{
    /// <summary>
    /// Drives the settings screens from a fresh install in each test and checks what each screen
    /// shows, what Konfiguration holds, what lands on disk and what survives a restart. Most tests
    /// start from a QR scan that adds project Demo. The type, check and tap commands address fields
    /// by id, such as #9203 to #9215 on Common and #9303 to #9309 on the project form. Validation
    /// is exercised by saving bad values one at a time and waiting for the status message, then
    /// correcting them until Save returns to the menu.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string Home = Path.Combine(Path.GetTempPath(), "settingstest-" + Guid.NewGuid().ToString("N"));
        private string Media => Path.Combine(Home, "Android", "media", "de.norrilin.welsalor");

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }

        [Fact]
        public void QrCodeSetsUpRelayAndProject()
        {
            Device device = User.Install(Home);
            device.Execute("tap QR code");
            // Leaving the scanner without a scan shows no dialog and turns the scanner off.
            Assert.DoesNotContain("dialog:", device.Execute("back"));
            Assert.False(Konfiguration.OperationalData.QRScannerActive);
            device.Execute("tap QR code");
            // The same fields without the trailing semicolon are refused, and no project is added.
            Assert.Contains("dialog: Failed to scan the QR code", device.Execute("camera K1;R9;Demo;anna;pw"));
            device.Execute("dialog OK");
            Assert.Equal(0, Konfiguration.KonfigData.NumberProjects);

            // With the trailing semicolon the scan adds project Demo and creates its folder.
            string screen = User.ScanQR(device, "K1;R9;Demo;anna;pw;");

            Assert.Contains("#9256 Number projects : 1", screen);
            Assert.Contains("#9260 Demo", screen);
            Assert.True(Directory.Exists(Path.Combine(Media, "projects", "Demo")));
            device.Execute("back");
            screen = device.Execute("tap Common");
            // The first QR field goes to #9205 and the second to #9213, with #9211 checked so that
            // the machine ID is used.
            Assert.Contains("#9205 edit \"K1\"", screen);
            Assert.Contains("#9211 [x]", screen);
            Assert.Contains("#9212 Machine ID", screen);
            Assert.Contains("#9213 edit \"R9\"", screen);
        }

        [Fact]
        public void CommonSettingsAreCheckedSavedAndKeptOverRestart()
        {
            Device device = User.Install(Home);
            device.Execute("tap Common");
            // On a fresh install #9211 is off; checking it shows the Machine ID label and disables
            // the port field #9215, and the second check switches back.
            string screen = device.Execute("check #9211");
            Assert.Contains("#9212 Machine ID", screen);
            Assert.Contains("(disabled)", screen.Split('\n').Single(l => l.Contains("#9215")));
            device.Execute("check #9211");
            foreach (string field in new[] { "#9203 Pixel", "#9205 abc123", "#9207 10", "#9213 localhost", "#9215 50000" })
                device.Execute("type " + field);

            // #9207 is 10 here, below the 15-minute minimum, so Save is refused.
            device.Execute("tap Save");
            User.Until(device, "Scan interv. [min] must be min. 15 min");
            // Port 70000 is above 65535, so both Save and Ping reject the settings.
            device.Execute("type #9215 70000");
            device.Execute("tap Save");
            User.Until(device, "#9216 Invalid configuration");
            device.Execute("tap Ping");
            User.Until(device, "#9216 Unable to initialize network");
            device.Execute("type #9215 50000");
            // #9207 has an upper limit as well, so 70000 minutes is refused.
            device.Execute("type #9207 70000");
            device.Execute("tap Save");
            User.Until(device, "#9216 Invalid configuration");
            device.Execute("type #9207 30");
            // An empty #9203 fails the required-field check.
            device.Execute("type #9203 ");
            device.Execute("tap Save");
            User.Until(device, "Please fill in all fields!");
            device.Execute("type #9203 Pixel");
            Assert.Contains("QR code", device.Execute("tap Save"));
            device.Execute("tap Common");
            device.Execute("type #9203 Other");
            // Cancel discards the edit, so Common shows the saved value again.
            device.Execute("tap Cancel");
            Assert.Contains("#9203 edit \"Pixel\"", device.Execute("tap Common"));
            device.Quit();

            device = User.Restart(Home);
            screen = device.Execute("tap Common");
            Assert.Contains("#9203 edit \"Pixel\"", screen);
            Assert.Contains("#9205 edit \"abc123\"", screen);
            // The edit fields show numbers with a leading space, as the asserts expect.
            Assert.Contains("#9207 edit \" 30\"", screen);
            Assert.Contains("#9211 [ ]", screen);
            Assert.Contains("#9213 edit \"localhost\"", screen);
            Assert.Contains("#9215 edit \" 50000\"", screen);
        }

        [Fact]
        public void ProjectIsCreatedWithTheFolderChooser()
        {
            Device device = User.Install(Home);
            User.ScanQR(device, "K1;R9;Demo;anna;pw;");
            // The folder exists under the media tree, so picking it gives a writable root path.
            string notes = Path.Combine(Media, "projects", "Notes");
            Directory.CreateDirectory(notes);
            device.Execute("tap Create");
            device.Execute("type #9303 Notes");
            device.Execute("type #9305 anna");
            device.Execute("type #9307 pw");
            // GPSIcon opens the folder chooser on this form.
            Assert.Contains("folder chooser open", device.Execute("tap GPSIcon"));
            // A folder that does not exist is refused when it is picked, and Save refuses the form
            // while no valid root path is set.
            Assert.Contains("dialog: No write access rootpath", device.Execute("pick " + Path.Combine(Home, "nowhere")));
            device.Execute("dialog OK");
            Assert.Contains("dialog: No write access rootpath", device.Execute("tap Save"));
            device.Execute("dialog OK");
            device.Execute("tap GPSIcon");
            Assert.Contains("#9309 edit \"" + notes + "\"", device.Execute("pick " + notes));
            device.Execute("type #9303 ");
            device.Execute("tap Save");
            User.Until(device, "Please fill in all fields!");
            device.Execute("type #9303 Demo");
            // A name already used by Demo is refused.
            Assert.Contains("dialog: Project name already in use", device.Execute("tap Save"));
            device.Execute("dialog OK");
            device.Execute("type #9303 Notes");

            string screen = device.Execute("tap Save");

            Assert.Contains("#9256 Number projects : 2", screen);
            Assert.Contains("#9261 Notes", screen);
            // The stored password differs from the plain one and is found in Config01.bin, while
            // SecretData holds the plain value in memory.
            string stored = Konfiguration.KonfigData.Projekt[1].UserPasswort;
            Assert.NotEqual("pw", stored);
            // Latin1 maps every byte to one character, so the stored string can be searched for in
            // the binary file.
            Assert.Contains(stored, File.ReadAllText(Path.Combine(Media, "Config01.bin"), Encoding.Latin1));
            Assert.Equal("pw", Konfiguration.OperationalData.SecretData.UserPasswort[1]);
        }

        [Fact]
        public void EditedUserIsKeptOverRestart()
        {
            Device device = User.Install(Home);
            User.ScanQR(device, "K1;R9;Demo;anna;pw;");
            device.Execute("tap #9270");
            device.Execute("type #9305 bob");
            // Save returns to the project list.
            Assert.Contains("#9260 Demo", device.Execute("tap Save"));
            device.Quit();

            device = User.Restart(Home);
            device.Execute("tap Menu");
            device.Execute("tap Projects");
            // The edited user is read back from the saved configuration after the restart.
            Assert.Contains("#9305 edit \"bob\"", device.Execute("tap #9270"));
        }

        [Fact]
        public void DeleteRemovesTheProjectAndBackReturnsToTheList()
        {
            Device device = User.Install(Home);
            User.ScanQR(device, "K1;R9;Demo;anna;pw;");
            User.ScanQR(device, "K1;R9;Notes;anna;pw;");
            // #9281 opens the delete screen of the second project, Notes.
            Assert.Contains("#9352 Notes", device.Execute("tap #9281"));
            string screen = device.Execute("back");
            Assert.Contains("#9256 Number projects : 2", screen);
            // Back leaves the delete screen without closing the app, so the exit code stays 0.
            Assert.Equal(0, device.ExitCode);

            device.Execute("tap #9281");
            // Delete removes the project from the list and lowers the count.
            screen = device.Execute("tap Delete");

            Assert.Contains("#9256 Number projects : 1", screen);
            Assert.DoesNotContain("Notes", screen);
            Assert.Equal(1, Konfiguration.KonfigData.NumberProjects);
        }

        [Fact]
        public void MainScreenShowsItsButtonsAndHelpOpensTheManual()
        {
            Device device = User.Install(Home);
            User.ScanQR(device, "K1;R9;Demo;anna;pw;");
            device.Execute("back");
            // Two backs lead from the project list through the menu to the main screen.
            string screen = device.Execute("back");
            foreach (string button in new[] { "Checkout", "Checkin", "Add", "Delete", "Menu", "Help" })
                Assert.Matches(@"\]  (#9006 )?" + button + @"\r?\n", screen);
            // Help is tapped only after the service reports that it is running.
            User.Until(device, "Service running!");
            Assert.Matches(@"\* opened: android.intent.action.VIEW https://\S+/Manual_JASC-RasPi.pdf", device.Execute("tap Help"));
            device.Quit();

            // Restarting with a German locale relabels the button and opens the manual under a
            // German file name.
            device = User.Restart(Home, "de_DE");
            Assert.Contains("/Bedienungsanleitung_JASC-RasPi.pdf", device.Execute("tap Hilfe"));
        }
    }
}
