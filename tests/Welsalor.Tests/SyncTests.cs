// Tests of the background sync (issue 6): the periodic worker against the sync server stand-in,
// started in-process on a free port, on a phone set up by its own screens (QR code, Common, folders
// All); `work` runs the enqueued periodic work now.
using System;
using System.IO;
using de.norrilin.welsalor;
using StandIn.Device;
using SyncServerStub;
using Xunit;

namespace Welsalor.Tests
{
    /// <summary>Server with project Demo (a.txt, docs/b.txt, pics/c.jpg) and a phone synced to it.</summary>
    public abstract class SyncSetup : IDisposable
    {
        /// <summary>
        /// Old is a fixed time that differs from the time of a.txt, so the tests can tell whether a
        /// file kept its server time.
        /// </summary>
        protected static readonly DateTime Old = new DateTime(2024, 2, 5, 8, 0, 0);
        /// <summary>
        /// Root holds the server folder and the phone home side by side, and one Dispose removes
        /// both.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "synctest-" + Guid.NewGuid().ToString("N"));
        protected SyncServer Server;
        protected Device Phone;

        protected SyncSetup()
        {
            OnServer("a.txt", "a", new DateTime(2024, 3, 25, 10, 11, 12));
            OnServer("docs/b.txt", "bb", Old);
            OnServer("pics/c.jpg", "ccc", Old);
            // K and the Demo credentials are the values that AddProject later scans as QR code
            // text and that the second client in LowBatteryOtherPhoneAndStoppedServer logs in
            // with.
            Server = new SyncServer(Path.Combine(Root, "server"), "K", new[] { "Demo:anna:pw", "Other:anna:pw" }, null);
            // Port 0 lets the server take a free port, which the tests then read from Server.Port.
            Server.Start(0);
        }

        public void Dispose()
        {
            Server.Stop();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        protected string Home => Path.Combine(Root, "phone");
        protected string Media => Path.Combine(Home, "Android", "media", "de.norrilin.welsalor");
        protected string OnPhone(string rel) => Path.Combine(Media, "projects", "Demo", rel);
        protected string ServerPath(string rel) => Path.Combine(Root, "server", "Demo", rel);

        protected void OnServer(string rel, string text, DateTime time)
        {
            // Server files are written straight into the server's folder and their times are set
            // afterwards, because the sync compares modification times.
            Directory.CreateDirectory(Path.GetDirectoryName(ServerPath(rel)));
            File.WriteAllText(ServerPath(rel), text);
            File.SetLastWriteTime(ServerPath(rel), time);
        }

        protected string Start(bool boot = false)
        {
            // boot selects a start as after a device restart, which
            // AfterRebootTheWorkSyncsWithoutTheMainScreen uses.
            Phone = new Device(new DeviceOptions { Home = Home, Boot = boot }, TextWriter.Null);
            return Phone.Start();
        }

        protected string Do(params string[] commands)
        {
            string screen = "";
            // Only the screen of the last command is returned, and the earlier ones are dropped.
            foreach (string c in commands) screen = Phone.Execute(c);
            return screen;
        }

        /// <summary>First start, QR code, Common (client Pixel, no relay, localhost and the port), then
        /// on the project's folder screen Refresh and All; back to the main screen and `work`.</summary>
        protected string SetUp()
        {
            Start();
            string screen = Do("dialog OK");
            while (screen.Contains("system dialog: Allow access")) screen = Do("dialog Allow");
            Do("dialog Allow");
            return BackToMainAndWork(AddProject("Demo", 0));
        }

        /// <summary>Back (keeping de-selected folders) until the main screen shows, then `work`.</summary>
        protected string BackToMainAndWork(string screen)
        {
            // At most five steps are taken, with #9003 taken as the sign of the main screen;
            // Cancel on the delete question keeps the de-selected folders locally.
            for (int i = 0; i < 5 && !screen.Contains("#9003"); i++)
                screen = Do(screen.Contains("dialog: Delete de-selected folder locally?") ? "dialog Cancel" : "back");
            // work runs the enqueued periodic sync at once, and its screen is what SetUp returns.
            return Do("work");
        }

        /// <summary>From the menu: QR code for the project, Common as in SetUp, the folder screen of
        /// project row `row`: Refresh and All.</summary>
        protected string AddProject(string project, int row)
        {
            // row picks which project's folder icon is tapped, so a second project would use row
            // 1.
            string screen = Do("tap QR code", "camera K;R;" + project + ";anna;pw;", "dialog OK", "back", "tap Common", "type #9203 Pixel",
                "check #9211", "type #9213 localhost", "type #9215 " + Server.Port, "tap Save", "tap Projects",
                "tap menu_projekte_button_icon_projektordner_idle " + row, "tap round_update_24");
            // Refresh finishes asynchronously, so the screen is polled up to 50 times at 0.1 s,
            // about 5 s, before All is tapped whatever it shows.
            for (int i = 0; i < 50 && !screen.Contains("Available folders"); i++) screen = Do("wait 0.1");
            return Do("tap All");
        }
    }

    public class SyncTests : SyncSetup
    {
        [Fact]
        public void FirstSyncBringsTheServerFilesWithTheirTimes()
        {
            string screen = SetUp();

            Assert.Contains("Sync successful - Demo", screen);
            foreach (string f in new[] { "a.txt", "docs/b.txt", "pics/c.jpg" })
                Assert.Equal(File.GetLastWriteTime(ServerPath(f)), File.GetLastWriteTime(OnPhone(f)));
            Assert.Equal("bb", File.ReadAllText(OnPhone("docs/b.txt")));
        }

        [Fact]
        public void UploadThenServerChangeThenNoChangeMovesNothing()
        {
            SetUp();
            File.WriteAllText(OnPhone("docs/new.txt"), "new");
            // The new phone file gets a time of its own, and after the upload the server copy must
            // have that same time.
            File.SetLastWriteTime(OnPhone("docs/new.txt"), new DateTime(2024, 6, 1, 12, 0, 0));
            Do("work");
            Assert.Equal(new DateTime(2024, 6, 1, 12, 0, 0), File.GetLastWriteTime(ServerPath("docs/new.txt")));

            // The server copy is made one minute old, newer than the phone copy, so the next work
            // downloads it.
            OnServer("docs/b.txt", "changed", DateTime.Now.AddMinutes(-1));
            Do("work");
            Assert.Equal("changed", File.ReadAllText(OnPhone("docs/b.txt")));

            TextWriter console = Console.Out;
            var serverLog = new StringWriter();
            // The server writes its log to Console, so Console is redirected for one work and
            // always put back in finally.
            Console.SetOut(serverLog);
            try { Do("work"); } finally { Console.SetOut(console); }
            Assert.Contains("login Demo/anna from Pixel", serverLog.ToString());
            // A third work with nothing changed may log only the login; any send, receive or
            // delete line fails the test.
            foreach (string moved in new[] { "sent ", "received ", "deleted " })
                Assert.DoesNotContain(moved, serverLog.ToString());
        }

        [Fact]
        public void DeletionsReachTheOtherSide()
        {
            SetUp();
            File.Delete(OnPhone("a.txt"));
            File.Delete(ServerPath("pics/c.jpg"));
            Do("work");

            Assert.False(File.Exists(ServerPath("a.txt")));
            // Deleting c.jpg on the server removes it on the phone, and the pics folder goes with
            // it once it is empty.
            Assert.False(Directory.Exists(OnPhone("pics")));
            Assert.True(File.Exists(ServerPath("docs/b.txt")) && File.Exists(OnPhone("docs/b.txt")));
        }

        [Fact]
        public void LowBatteryOtherPhoneAndStoppedServer()
        {
            SetUp();
            OnServer("docs/late.txt", "late", Old);
            // At battery 20, below the 30% limit, work skips the sync, so the new server file is
            // not fetched.
            Assert.Contains("No sync below 30% battery", Do("battery 20", "work"));
            Assert.False(File.Exists(OnPhone("docs/late.txt")));

            // Another phone syncing the project refuses the login: no failure.
            CNetwork otherPhone = new CNetwork();
            bool parallel = false, noMoreClients = false;
            string hash = "";
            Assert.True(otherPhone.Init(Server.Port));
            // A second client named Tab logs into Demo and stays logged in during the phone's next
            // work.
            Assert.True(otherPhone.Login("Demo", "anna", "pw", "Tab", "", ref parallel, ref noMoreClients, ref hash, false));
            string screen = Do("battery 100", "work");
            otherPhone.Logout();
            // With the project busy, the refused login counts neither as a failure nor as a reason
            // to notify.
            Assert.DoesNotContain("Sync failed", screen);
            Assert.DoesNotContain("* notification:", screen);

            Server.Stop();
            screen = Do("work");
            // With the server stopped, the first failing work shows the error and posts a
            // notification.
            Assert.Contains("Sync failed: Demo", screen);
            Assert.Contains("* notification: Just a simple cloud: Sync failed: Demo", screen);
            // A second failing work in a row posts no further notification.
            Assert.DoesNotContain("* notification:", Do("work"));
            // The failure is also written to the first file in the logs folder.
            Assert.Contains("Sync failed: Demo", File.ReadAllText(Directory.GetFiles(Path.Combine(Media, "logs"))[0]));
        }

        [Fact]
        public void WrongPasswordFailsTheLogin()
        {
            SetUp();
            // #9270 opens the project's settings, a wrong value is saved in #9307, and two Backs
            // return to the main screen.
            Do("tap Menu", "tap Projects", "tap #9270", "type #9307 nope", "tap Save", "back", "back");

            Assert.Contains("Failed to log in on server: Demo", Do("work"));
        }

        [Fact]
        public void ServiceIconStopsAndStartsTheSync()
        {
            SetUp();
            Assert.Contains("[ic_do_not_disturb_on_black_24dp]", Do("tap #9003"));
            bool shown = false, hidden = false;
            // Six samples 0.4 s apart have to catch the stopped text both shown and hidden.
            for (int i = 0; i < 6; i++)
            {
                if (Do("wait 0.4").Contains("#9002 Service stopped!")) shown = true; else hidden = true;
            }
            Assert.True(shown && hidden, "the stopped text blinks");
            Assert.Contains("] - Service stopped!", Do("screen"));
            OnServer("docs/late.txt", "late", Old);
            Do("work");
            // While the service is stopped, work does not fetch the new server file.
            Assert.False(File.Exists(OnPhone("docs/late.txt")));

            Do("tap #9003");
            // User.Until keeps the device running until the given text appears and returns that
            // screen.
            string screen = User.Until(Phone, "#9002 Service running!");
            Assert.Contains("[ic_done_black_24dp]", screen);
            Do("work");
            Assert.True(File.Exists(OnPhone("docs/late.txt")));
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(Media, "logs"))[0]);
            Assert.Contains("] - Service stopped!", log);
            // The search for "Service started" begins at the stopped entry, so a start logged
            // before the stop does not count.
            Assert.Contains("] - Service started", log.Substring(log.IndexOf("] - Service stopped!")));
        }

        [Fact]
        public void AfterRebootTheWorkSyncsWithoutTheMainScreen()
        {
            SetUp();
            Phone.Quit();
            // The running flag is left set, as if a sync had been cut off, and the boot start must
            // still sync.
            Konfiguration.SetRunningData(true);   // a sync cut off by the restart
            OnServer("docs/boot.txt", "boot", Old);

            string screen = Start(boot: true);

            Assert.Contains("* started: MainActivityAfterReboot", screen);
            Assert.Contains("* moved to back: MainActivityAfterReboot", screen);
            // The main screen never shows: the reboot activity is started and moved to the back.
            Assert.DoesNotContain("#9001", screen);
            Assert.Contains("* work ended: PeriodicWorkManager Success", Do("work"));
            Assert.True(File.Exists(OnPhone("docs/boot.txt")));
        }

        [Fact]
        public void EmptiedFolderAfterAnUnselectedOneDeletesOnlyItsOwnFile()
        {
            // Scan order is MD5 of the names: pics (not selected), Fotos (emptied), Musik.
            OnServer("Fotos/e1.txt", "e", Old);
            OnServer("Musik/f1.txt", "f", Old);
            SetUp();
            // Of the folders, only pics is tapped and so de-selected, while Fotos and Musik stay
            // in the sync.
            Do("tap Menu", "tap Projects", "tap menu_projekte_button_icon_projektordner_idle", "tap Select", "tap pics");
            BackToMainAndWork(Do("back"));
            // The file of the de-selected folder stays on the phone because the delete question is
            // cancelled.
            Assert.True(File.Exists(OnPhone("pics/c.jpg")));
            File.Delete(OnPhone("Fotos/e1.txt"));
            OnServer("Musik/f2.txt", "f2", Old);
            Do("work");

            // The file deleted in the emptied folder is removed on the server, while the next
            // folder keeps its file and gets the new one.
            Assert.False(File.Exists(ServerPath("Fotos/e1.txt")));
            Assert.True(File.Exists(ServerPath("Musik/f1.txt")));
            Assert.True(File.Exists(OnPhone("Musik/f2.txt")));
        }

        [Fact]
        public void FolderSelectionWithoutAServerRootEntryListsEveryFolder()
        {
            // Removing a.txt leaves the project with no file at its root, so the folder list has
            // no root entry.
            File.Delete(ServerPath("a.txt"));
            SetUp();
            Do("tap Menu", "tap Projects", "tap menu_projekte_button_icon_projektordner_idle", "tap Select");

            string screen = User.Until(Phone, "#FolderName pics");
            Assert.Contains("#FolderName docs", screen);
            // Without a root entry, every folder is still listed and no RootFolder row appears.
            Assert.DoesNotContain("RootFolder", screen);
        }

        [Fact]
        public void ServerDeletionRemovesEmptiedParentsOfOneLetterFolders()
        {
            OnServer("x/g.txt", "g", Old);
            OnServer("p/q/f.txt", "f", Old);
            SetUp();
            File.Delete(ServerPath("x/g.txt"));
            File.Delete(ServerPath("p/q/f.txt"));

            // Both deletions happen on the server only, so this work has to remove them on the
            // phone.
            string screen = Do("work");

            Assert.Contains("File deleted: x/g.txt", screen);
            Assert.Contains("File deleted: p/q/f.txt", screen);
            // The emptied folders x and p, the latter with its emptied child q, are removed as
            // well, not only the files.
            Assert.False(Directory.Exists(OnPhone("x")));
            Assert.False(Directory.Exists(OnPhone("p")));
        }
    }
}
