// The user of the stand-in phone, as the device tests share it: first start, restart, QR code, waiting.
using System;
using System.IO;
using StandIn.Device;
using Xunit;

namespace Welsalor.Tests
{
    /// <summary>Steps a user takes on the stand-in phone, shared by the screen tests.</summary>
    internal static class User
    {
        /// <summary>Starts the app on a fresh phone and allows every prompt; the menu is shown.</summary>
        public static Device Install(string home, string locale = "en_US", int sdk = 33)
        {
            Device device = new Device(new DeviceOptions { Home = home, Locale = locale, Sdk = sdk }, TextWriter.Null);
            device.Start();
            string screen = device.Execute("dialog OK");
            while (screen.Contains("system dialog: Allow access"))
                screen = device.Execute("dialog Allow");
            device.Execute("dialog Allow");
            return device;
        }

        /// <summary>Starts the app again on the same phone.</summary>
        public static Device Restart(string home, string locale = "en_US")
        {
            Device device = new Device(new DeviceOptions { Home = home, Locale = locale }, TextWriter.Null);
            device.Start();
            return device;
        }

        /// <summary>Menu → QR code → the camera sees text → OK; returns the Projects list.</summary>
        public static string ScanQR(Device device, string text)
        {
            if (!device.Execute("screen").Contains("QR code")) device.Execute("back");
            device.Execute("tap QR code");
            Assert.Contains("dialog: Configuration updated from QR", device.Execute("camera " + text));
            return device.Execute("dialog OK");
        }

        /// <summary>Lets time pass on the phone until the screen shows text (answers arrive from pool
        /// threads; message texts blink, shown every other second); returns that screen.</summary>
        public static string Until(Device device, string text, int seconds = 10)
        {
            string screen = device.Execute("screen");
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); !screen.Contains(text) && DateTime.UtcNow < end; )
                screen = device.Execute("wait 0.2");
            Assert.Contains(text, screen);
            return screen;
        }
    }
}
