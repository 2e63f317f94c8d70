// Tests of starting the app on the stand-in phone (stubs/Device), driven as a user does: the
// permission dialogs of the first start, a refusal, a second start, the language, Back and quit.
using System;
using System.IO;
using de.norrilin.welsalor;
using StandIn.Device;
using Xunit;

namespace Welsalor.Tests
{
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary home with a unique name, so the xUnit
        /// instances, one per test, never share device files; Dispose removes it.
        /// </summary>
        private readonly string Home = Path.Combine(Path.GetTempPath(), "starttest-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The delete is recursive, and an IOException is swallowed so that a failed cleanup
            // never fails a test that has already passed.
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }

        /// <summary>
        /// Device output goes to TextWriter.Null, so the tests check only the screens that Start
        /// and Execute return.
        /// </summary>
        private Device Boot() => new Device(new DeviceOptions { Home = Home }, TextWriter.Null);

        [Fact]
        public void FirstStartAsksForPermissionsThenShowsTheMenu()
        {
            Device device = Boot();
            // The first start shows the app's own dialog before any system prompt, and OK on it
            // brings up the first permission request.
            Assert.Contains("dialog: Needs permissions, see Manual.", device.Start());
            Assert.Contains("system dialog: Allow access: READ_EXTERNAL_STORAGE?", device.Execute("dialog OK"));
            // Each Allow answers the prompt that is showing and returns the next one, in a fixed
            // order: read storage, write storage, camera, then background running.
            Assert.Contains("system dialog: Allow access: WRITE_EXTERNAL_STORAGE?", device.Execute("dialog Allow"));
            Assert.Contains("system dialog: Allow access: CAMERA?", device.Execute("dialog Allow"));
            Assert.Contains("system dialog: Let app always run in background?", device.Execute("dialog Allow"));
            // This Allow answers the background prompt, so the returned screen shows both the
            // opened battery optimization settings and the menu.
            string screen = device.Execute("dialog Allow");

            Assert.Contains("* opened: android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", screen);
            Assert.Contains("[button]  QR code", screen);
            Assert.Contains("[button]  Common", screen);
            Assert.Contains("[button]  Projects", screen);
            Assert.Contains("[button]  Back", screen);
            // The app keeps its files under Android/media/<package> inside the device home.
            string media = Path.Combine(Home, "Android", "media", "de.norrilin.welsalor");
            Assert.True(File.Exists(Path.Combine(media, "Config01.bin")));
            foreach (string folder in new[] { "logs", "config", "projects" })
                Assert.True(Directory.Exists(Path.Combine(media, folder)), folder);
        }

        [Fact]
        public void RefusedPermissionFinishesTheApp()
        {
            Device device = Boot();
            device.Start();
            device.Execute("dialog OK");
            // Denying the first system prompt finishes the app at once, and the exit code is still
            // 0.
            string screen = device.Execute("dialog Deny");

            Assert.Contains("-- the app has finished --", screen);
            Assert.True(device.Ended);
            Assert.Equal(0, device.ExitCode);
        }

        [Fact]
        public void SecondStartAsksNothing()
        {
            // User.Install leaves a configured home, and quitting it means the new Device below
            // starts on existing data.
            User.Install(Home).Quit();

            string screen = Boot().Start();

            // Checking for "dialog:" also rules out "system dialog:", because the one is contained
            // in the other.
            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("QR code", screen);
        }

        [Fact]
        public void BelowApi28NoForegroundServicePermissionIsAskedForOrNeeded()
        {
            User.Install(Home, sdk: 26).Quit();

            // The device has to be started with the same Sdk that the install used.
            string screen = new Device(new DeviceOptions { Home = Home, Sdk = 26 }, TextWriter.Null).Start();

            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("QR code", screen);
        }

        [Theory]
        [InlineData("de_DE", "Menü", "Allgemein", "Projekte", "Zurück")]
        [InlineData("en_US", "Menu", "Common", "Projects", "Back")]
        public void LocalePicksTheLanguage(string locale, string title, string common, string projects, string back)
        {
            string screen = User.Install(Home, locale).Execute("screen");

            // Removing CR makes the check work with either line ending, and the title must stand
            // alone on its line after two spaces.
            Assert.Contains("  " + title + "\n", screen.Replace("\r", ""));
            // "]  " matches the end of a button tag such as "[button]  ".
            Assert.Contains("]  " + common, screen);
            Assert.Contains("]  " + projects, screen);
            Assert.Contains("]  " + back, screen);
        }

        [Fact]
        public void BackOnTheMenuTriesTheMainScreenAndQuitEndsCleanly()
        {
            Device device = User.Install(Home);

            // Back on the menu keeps it on screen: the menu buttons still show and MenuSeite stays
            // 1.
            Assert.Contains("QR code", device.Execute("tap Back"));
            Assert.Equal(1, Konfiguration.OperationalData.MenuSeite);
            // The device back key behaves in the same way as the Back button.
            Assert.Contains("QR code", device.Execute("back"));
            Assert.Equal(1, Konfiguration.OperationalData.MenuSeite);

            // The activity is taken before Quit, so its state after quitting can be checked on the
            // same object.
            Android.App.Activity activity = Android.StandIn.Phone.CurrentActivity;
            string screen = device.Quit();
            Assert.False(activity.IsResumed);
            Assert.True(activity.IsFinishing);
            Assert.Contains("-- the app has ended --", screen);
            Assert.Equal(0, device.ExitCode);
        }
    }
}
