// Tests of the file screens (CCheckout modes 0 to 3 with CDocumentHandler) on the stand-in phone,
// driven as a user does: check out to Downloads, check in after a restart, import a picked file,
// delete. The phone is set up by QR code and holds project Demo with a.txt and docs/b.txt.
using System;
using System.IO;
using de.norrilin.welsalor;
using StandIn.Device;
using Xunit;

namespace Welsalor.Tests
{
    /// <summary>
    /// Drives checkout, checkin, import and delete on a device controlled through text commands,
    /// and checks both the screens it returns and the files left on disk. Each test builds the
    /// device with Phone, which reaches the main screen and writes the project files. It then uses
    /// Open to tap a main-screen button and walk into folders, and every later command acts on the
    /// screen the previous one left. Home is unique per test instance, so the project folder under
    /// the media tree and the copy under Downloads never clash between tests, and Dispose removes
    /// the whole tree.
    /// </summary>
    public class FileTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, and xUnit creates a new instance for
        /// each test, so every test gets its own home folder.
        /// </summary>
        private readonly string Home = Path.Combine(Path.GetTempPath(), "filetest-" + Guid.NewGuid().ToString("N"));
        private string Project => Path.Combine(Home, "Android", "media", "de.norrilin.welsalor", "projects", "Demo");
        /// <summary>
        /// The checked-out copy keeps the project name and the folder path below it, so docs/b.txt
        /// of project Demo lands under Download, in the Demo/docs branch of the subfolder named
        /// here.
        /// </summary>
        private string Copy => Path.Combine(Home, "Download", "JASC", "Demo", "docs", "b.txt");

        public void Dispose()
        {
            // Only an IOException is swallowed, so a leftover file that cannot be removed does not
            // fail the test, while other errors still surface.
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }

        /// <summary>First start with every permission, the QR code of project Demo, and its files.</summary>
        private Device Phone()
        {
            Device device = User.Install(Home);
            User.ScanQR(device, "K1;R9;Demo;anna;pw;");
            // The first Back leaves the project list that the scan ends on, and the second must
            // land on the main screen, which is recognised by its Checkout button.
            device.Execute("tap Back");
            Assert.Contains("Checkout", device.Execute("tap Back"));
            // The scan has already created the project folder, and the files are then written
            // straight to disk, so the file screens list whatever is there when they are opened.
            Directory.CreateDirectory(Path.Combine(Project, "docs"));
            File.WriteAllText(Path.Combine(Project, "a.txt"), "a");
            File.WriteAllText(Path.Combine(Project, "docs", "b.txt"), "bb");
            return device;
        }

        /// <summary>Opens a file screen from the main screen and walks into the folders.</summary>
        private static string Open(Device device, string button, params string[] folders)
        {
            string screen = device.Execute("tap " + button);
            // Each tap acts on the screen left by the tap before it, so folders must be given from
            // the outside in, and ".." goes one level up.
            foreach (string folder in folders)
                screen = device.Execute("tap " + folder);
            return screen;
        }

        [Fact]
        public void CheckoutCopiesToDownloadsMarksTheRowAndAsksBeforeDoingItAgain()
        {
            Device device = Phone();
            Open(device, "Checkout", "Demo", "docs");

            // In checkout mode, tapping a file copies it at once and reports the copy in a dialog.
            Assert.Contains("dialog: File checked out: b.txt", device.Execute("tap b.txt"));
            Assert.Equal("bb", File.ReadAllText(Copy));
            // After OK the list is shown again, with the checked-out row coloured.
            Assert.Contains("#list_item_text b.txt {#FFAA00}", device.Execute("dialog OK"));

            // A second tap on a marked row asks first, and OK overwrites the existing copy instead
            // of adding a second file, as the single-file check below proves.
            Assert.Contains("dialog: File already checked out, overwrite?", device.Execute("tap b.txt"));
            Assert.Contains("dialog: File checked out: b.txt", device.Execute("dialog OK"));
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(Copy)));
        }

        [Fact]
        public void CheckoutOfAFileBesideTheProjectsCopiesItIntoJASC()
        {
            Device device = Phone();
            // Project/.. is the projects folder, so root.txt sits beside the project folders and
            // appears in the first list of the checkout screen.
            File.WriteAllText(Path.Combine(Project, "..", "root.txt"), "root");

            // No folder is opened here; the file is tapped directly in the top list.
            Assert.Contains("dialog: File checked out: root.txt", Open(device, "Checkout", "root.txt"));
            // A file from the top level is copied straight into the Downloads subfolder, with no
            // project folder in between.
            Assert.Equal("root", File.ReadAllText(Path.Combine(Home, "Download", "JASC", "root.txt")));
        }

        [Fact]
        public void CheckinAfterARestartWritesTheCopyBackAndRefusesAFileNotCheckedOut()
        {
            Device device = Phone();
            Open(device, "Checkout", "Demo", "docs");
            // The checkout dialog is never confirmed before Quit, so the record of the checkout
            // must already be stored by the tap itself to survive the restart.
            device.Execute("tap b.txt");
            device.Quit();
            // The copy is edited while the app is not running, and the checkin must write this
            // content back.
            File.WriteAllText(Copy, "changed");

            device = User.Restart(Home);
            // a.txt was never checked out, so checkin refuses it with a dialog and leaves every
            // file untouched.
            Assert.Contains("dialog: File currently not checked out!", Open(device, "Checkin", "Demo", "a.txt"));
            device.Execute("dialog OK");
            // After the dialog the Demo folder is still open, so docs is tapped from there.
            device.Execute("tap docs");

            Assert.Contains("dialog: File checked in: b.txt", device.Execute("tap b.txt"));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(Project, "docs", "b.txt")));
            // A successful checkin removes the Downloads copy, and after OK the row loses its
            // colour.
            Assert.False(File.Exists(Copy));
            Assert.DoesNotContain("{#FFAA00}", device.Execute("dialog OK"));
        }

        [Fact]
        public void AddImportsThePickedFileIntoTheOpenedFolderAndShowsTheMainScreen()
        {
            string source = Path.Combine(Home, "some", "dir", "report.txt");
            Device device = Phone();
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllText(source, "report");

            // Tapping Add on the main screen only opens the picker; the picked file is held until
            // a folder is chosen.
            Assert.Contains("file picker open", device.Execute("tap Add"));
            device.Execute("pick " + source);
            // Holding a picked file must not restart the background service.
            Assert.False(Konfiguration.OperationalData.ServiceAktiv, "no service restart on a file screen");
            // Open is called here without a main-screen button: Demo and docs are tapped on the
            // file screen that the pick opened.
            Open(device, "Demo", "docs");
            // The import runs only on this tap, into the folder open at that moment, and then
            // returns to the main screen, as the Delete button and menu page 0 show.
            string screen = device.Execute("tap Add 1");

            Assert.Contains("dialog: File imported", screen);
            Assert.Contains("[trans]  Delete", screen);
            Assert.Equal(0, Konfiguration.OperationalData.MenuSeite);
            Assert.Equal("report", File.ReadAllText(Path.Combine(Project, "docs", "report.txt")));
        }

        [Fact]
        public void AddAfterTheBackEntryImportsIntoTheFolderShown()
        {
            string source = Path.Combine(Home, "report.txt");
            Device device = Phone();
            File.WriteAllText(source, "report");

            device.Execute("tap Add");
            device.Execute("pick " + source);
            // Going into docs and back up with ".." leaves Demo shown, so the file must land in
            // Demo and not in docs.
            Open(device, "Demo", "docs", "..");
            Assert.Contains("dialog: File imported", device.Execute("tap Add 1"));
            Assert.True(File.Exists(Path.Combine(Project, "report.txt")));
        }

        [Fact]
        public void AddWithTheCancelledPickerOrOntoAnExistingFileImportsNothing()
        {
            string source = Path.Combine(Home, "a.txt");
            Device device = Phone();
            File.WriteAllText(source, "other");

            device.Execute("tap Add");
            // Back cancels the picker, so Add 1 has nothing to import.
            device.Execute("back");
            Assert.DoesNotContain("File imported", device.Execute("tap Add 1"));
            device.Execute("back");
            device.Execute("tap Add");
            // The picked file has the same name as Demo/a.txt.
            device.Execute("pick " + source);
            Open(device, "Demo");
            // An import onto an existing name is refused: nothing is reported, the app keeps
            // running with exit code 0, and the project file keeps its content "a".
            Assert.DoesNotContain("File imported", device.Execute("tap Add 1"));
            Assert.Equal(0, device.ExitCode);
            Assert.Equal("a", File.ReadAllText(Path.Combine(Project, "a.txt")));
        }

        [Fact]
        public void DeleteAsksThenRemovesTheFileAndTheDownloadCopyOfACheckedOutFile()
        {
            Device device = Phone();
            Open(device, "Checkout", "Demo", "docs");
            device.Execute("tap b.txt");
            // b.txt is checked out first, so that deleting it later also has a Downloads copy to
            // remove.
            device.Execute("dialog OK");
            device.Execute("back");

            Assert.Contains("dialog: Are you sure to delete file?", Open(device, "Delete", "Demo", "a.txt"));
            // After OK the list is redrawn without the deleted file.
            Assert.DoesNotContain("a.txt", device.Execute("dialog OK"));
            Assert.False(File.Exists(Path.Combine(Project, "a.txt")));

            device.Execute("tap docs");
            device.Execute("tap b.txt");
            // Deleting a checked-out file removes the project file and its Downloads copy
            // together.
            Assert.DoesNotContain("b.txt", device.Execute("dialog OK"));
            Assert.False(File.Exists(Path.Combine(Project, "docs", "b.txt")));
            Assert.False(File.Exists(Copy));
        }
    }
}
