// Tests of the photo jobs (issue 8): the camera's photos imported into the project and uploaded, and
// the other phones' photos offered in Downloads through MediaStore and withdrawn, on a phone synced
// to the server stand-in as in SyncTests (client Pixel, user anna, locale en_US).
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Welsalor.Tests
{
    /// <summary>
    /// Checks that camera photos end up in the project and on the server with their last-write
    /// times. It also checks that photos from other phones on the server are offered in Downloads
    /// and registered with MediaStore, then withdrawn once they leave the server. Camera writes
    /// files into the camera folder with a chosen last-write time, and Offered gives the
    /// per-project folder where other phones' photos appear. Set-up and the work commands come from
    /// the shared sync base class, and each assertion reads the files directly.
    /// </summary>
    public class PhotoTests : SyncSetup
    {
        private string Offered(string project) => Path.Combine(Home, "Download", "JASC", project, "Smartphone");

        private void Camera(string name, DateTime taken)
        {
            string path = Path.Combine(Home, "DCIM", "Camera", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, taken);
        }

        /// <summary>
        /// Splitting on the text gives one piece more than it has occurrences: "a X b X c" splits
        /// into three pieces, so the count is two.
        /// </summary>
        private static int Count(string screen, string text) => screen.Split(text).Length - 1;

        [Fact]
        public void ImportKeepsTheTakenTimeUnderEnglishAndUploadsOnce()
        {
            SetUp();
            DateTime on25th = new DateTime(2024, 3, 25, 14, 30, 0), on5th = new DateTime(2024, 4, 5, 9, 15, 0);
            Camera("img1.jpg", on25th);
            Camera("img2.jpg", on5th);

            // The first work run imports both photos into the project.
            Assert.Contains("Imported new photos: Demo", Do("work"));
            foreach (var (name, taken) in new[] { ("img1.jpg", on25th), ("img2.jpg", on5th) })
            {
                // Both the phone copy and the server copy must keep each photo's last-write time
                // exactly.
                Assert.Equal(taken, File.GetLastWriteTime(OnPhone("Smartphone/anna/Pixel/" + name)));
                Assert.Equal(taken, File.GetLastWriteTime(ServerPath("Smartphone/anna/Pixel/" + name)));
            }
            // A second run's output holds the phrase once, and the folder still has only the two
            // files, so nothing is imported twice.
            Assert.Equal(1, Count(Do("work"), "Imported new photos"));
            Assert.Equal(2, Directory.GetFiles(OnPhone("Smartphone/anna/Pixel")).Length);
        }

        [Fact]
        public void OtherPhonesPhotosAreOfferedOnceAndWithdrawn()
        {
            // The device's own photo exists before set-up.
            Camera("own.jpg", Old);
            SetUp();
            foreach (string p in new[] { "p1", "p2", "p3" }) OnServer("Smartphone/bob/Tab/" + p + ".jpg", p, Old);
            Assert.Contains("* work ended: PeriodicWorkManager Success", Do("work"));
            // The server photos are not offered yet, because the folder they sit in is not
            // selected on this device.
            Assert.False(Directory.Exists(Offered("Demo")), "not offered while its folder is not selected here");

            Do("tap Menu", "tap Projects", "tap menu_projekte_button_icon_projektordner_idle", "tap round_update_24");
            // Polls up to 50 times at 0.1 s for the reloaded folder list.
            for (int i = 0; i < 50 && !Do("wait 0.1").Contains("Available folders: 5"); i++) { }
            BackToMainAndWork(Do("tap All"));
            string tab = Path.Combine(Offered("Demo"), "bob", "Tab");
            // All three photos are offered under the other user's and device's folders, while the
            // own photo is uploaded but never offered back.
            Assert.Equal(new[] { "p1.jpg", "p2.jpg", "p3.jpg" }, Directory.GetFiles(tab).Select(Path.GetFileName).OrderBy(n => n));
            Assert.True(File.Exists(ServerPath("Smartphone/anna/Pixel/own.jpg")));
            Assert.False(Directory.Exists(Path.Combine(Offered("Demo"), "anna")));
            var downloads = de.norrilin.welsalor.Konfiguration.OperationalData.context.ContentResolver.Query(Android.Provider.MediaStore.Downloads.ExternalContentUri, null, null, null, null);
            // Each offered file is registered in MediaStore Downloads, three rows in all.
            Assert.Equal(3, downloads.Count);

            Phone.Quit();
            Start();
            Do("work");
            // After a restart the same three files are still there, with no copies added.
            Assert.Equal(3, Directory.GetFiles(tab).Length);

            File.Delete(ServerPath("Smartphone/bob/Tab/p2.jpg"));
            Assert.Contains("* work ended: PeriodicWorkManager Success", Do("work"));
            // Removing a photo on the server withdraws its offered copy on the next work run.
            Assert.Equal(new[] { "p1.jpg", "p3.jpg" }, Directory.GetFiles(tab).Select(Path.GetFileName).OrderBy(n => n));

            File.Delete(ServerPath("Smartphone/bob/Tab/p1.jpg"));
            File.Delete(ServerPath("Smartphone/bob/Tab/p3.jpg"));
            Do("work");
            Assert.Empty(Directory.GetFiles(tab));
        }

        [Fact]
        public void TwoProjectsKeepEachOthersOfferedPhotos()
        {
            OnServer("Smartphone/bob/Tab/p1.jpg", "p1", Old);
            // A second server project, Other, holds one photo of its own.
            Directory.CreateDirectory(Path.Combine(Root, "server", "Other", "Smartphone", "bob", "Tab"));
            File.WriteAllText(Path.Combine(Root, "server", "Other", "Smartphone", "bob", "Tab", "o1.jpg"), "o1");
            SetUp();
            Do("tap Menu");
            BackToMainAndWork(AddProject("Other", 1));

            Do("work");

            Assert.True(File.Exists(Path.Combine(Offered("Demo"), "bob", "Tab", "p1.jpg")));
            Assert.True(File.Exists(Path.Combine(Offered("Other"), "bob", "Tab", "o1.jpg")));
            // Each project's offered folder keeps only its own photo, so the work for one project
            // does not delete the other's.
            Assert.Single(Directory.GetFiles(Path.Combine(Offered("Demo"), "bob", "Tab")));
        }
    }
}
