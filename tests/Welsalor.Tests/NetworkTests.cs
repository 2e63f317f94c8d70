// Tests of the screens that talk to the server (Common → Ping, the project login test, the server
// folder list), driven on the stand-in phone against the sync server stand-in started in-process.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using de.norrilin.welsalor;
using StandIn.Device;
using SyncServerStub;
using Xunit;

namespace Welsalor.Tests
{
    /// <summary>
    /// Starts a sync server on a local port for each test and points the device at it, either
    /// directly by host and port or through the relay with a machine ID, then reads the status
    /// lines the screens write. The constructor builds the server's project tree for each test.
    /// StartServer keeps the server in a field so Dispose can stop it, and SetUpDirect leaves the
    /// device on the menu with direct settings saved. Tests then stop the server or change a field
    /// to reach each failure message.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>The port of relay_service (localhost:50000) in Resources/values/strings.xml.</summary>
        private const int RelayServicePort = 50000;

        private readonly string Root = Path.Combine(Path.GetTempPath(), "nettest-" + Guid.NewGuid().ToString("N"));
        private string Home => Path.Combine(Root, "phone");
        private string Config => Path.Combine(Home, "Android", "media", "de.norrilin.welsalor", "config");
        private SyncServer Server;

        public NetworkTests()
        {
            // Demo gets one file at its top level and two subfolders, which the folder list shows
            // as three entries: RootFolder, docs and pics.
            string demo = Path.Combine(Root, "server", "Demo");
            Directory.CreateDirectory(Path.Combine(demo, "docs"));
            Directory.CreateDirectory(Path.Combine(demo, "pics"));
            File.WriteAllText(Path.Combine(demo, "a.txt"), "a");
            File.WriteAllText(Path.Combine(demo, "docs", "b.txt"), "bb");
            File.WriteAllText(Path.Combine(demo, "pics", "c.jpg"), "ccc");
        }

        public void Dispose()
        {
            Server?.Stop();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        private int StartServer(int port = 0, string machineId = null)
        {
            // The key and the project credentials given here match the ones in the QR codes, so
            // the device's login matches the server.
            Server = new SyncServer(Path.Combine(Root, "server"), "abc123", new[] { "Demo:anna:pw" }, machineId);
            // The returned port is the one the device is pointed at; with the default 0 the caller
            // uses whatever port comes back.
            return Server.Start(port);
        }

        /// <summary>QR set-up of project Demo, then Common: direct to localhost:port, saved; the menu is shown.</summary>
        private Device SetUpDirect(int port)
        {
            Device device = User.Install(Home);
            // The QR code puts the device in relay mode with its machine ID.
            User.ScanQR(device, "abc123;R9;Demo;anna;pw;");
            device.Execute("back");
            device.Execute("tap Common");
            // Checking #9211 here clears the box that the QR code set, which switches to direct
            // mode, with the host in #9213 and the port in #9215.
            device.Execute("check #9211");
            device.Execute("type #9203 Pixel");
            device.Execute("type #9213 localhost");
            device.Execute("type #9215 " + port);
            // Save leaves Common and shows the menu, which is recognised by its QR code entry.
            Assert.Contains("QR code", device.Execute("tap Save"));
            return device;
        }

        [Fact]
        public void CommonPingDirect()
        {
            Device device = SetUpDirect(StartServer());
            device.Execute("tap Common");
            device.Execute("tap Ping");
            User.Until(device, "#9216 Ping successful");

            // Binding to port 0 gets a free port from the system; after Stop nothing listens
            // there, so the ping must fail to connect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closed = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            device.Execute("type #9215 " + closed);
            device.Execute("tap Ping");
            User.Until(device, "#9216 Connect to server failed");

            // An empty host makes Ping refuse before any connection is tried.
            device.Execute("type #9213 ");
            device.Execute("tap Ping");
            User.Until(device, "#9216 Please fill in all fields!");

            // Ping uses the saved global key.
            device.Execute("tap Cancel");
            device.Execute("tap Common");
            // #9205 is the key field; a value that differs from the server's key makes the
            // encrypted connection fail.
            device.Execute("type #9205 wrong");
            device.Execute("tap Save");
            device.Execute("tap Common");
            device.Execute("tap Ping");
            User.Until(device, "#9216 Failed to encrypt connection");
        }

        [Fact]
        public void CommonPingThroughRelay()
        {
            // The server listens on the relay port and answers for machine ID R9, the one in the
            // QR code, so the relay settings from the scan work unchanged.
            StartServer(RelayServicePort, "R9");
            Device device = User.Install(Home);
            User.ScanQR(device, "abc123;R9;Demo;anna;pw;");
            device.Execute("back");
            // Right after the scan, Common shows the Machine ID label, which means relay mode.
            Assert.Contains("#9212 Machine ID", device.Execute("tap Common"));
            device.Execute("tap Ping");
            User.Until(device, "#9216 Ping successful");

            // A machine ID the server does not answer for makes the relay step fail.
            device.Execute("type #9213 X1");
            device.Execute("tap Ping");
            User.Until(device, "#9216 Unable to send machine identifier to relay service");
        }

        [Fact]
        public void ProjectLoginTestChecksThePassword()
        {
            Device device = SetUpDirect(StartServer());
            device.Execute("tap Projects");
            // #9270 opens the first project for editing, and its Ping logs in with that project's
            // user and password.
            device.Execute("tap #9270");
            device.Execute("tap Ping");
            User.Until(device, "#9314 Ping successful");

            // #9307 is the password field; a wrong password gets through the connection but fails
            // the login.
            device.Execute("type #9307 nope");
            device.Execute("tap Ping");
            User.Until(device, "#9314 Failed to log in on server");
        }

        [Fact]
        public void FolderListIsLoadedAndStoppedServerAsksToRetry()
        {
            Device device = SetUpDirect(StartServer());
            device.Execute("tap Projects");
            device.Execute("tap menu_projekte_button_icon_projektordner_idle");
            // Loading the list writes Server_Demo.xml into the config folder, and the license
            // field is expected to be Invalid afterwards.
            device.Execute("tap round_update_24");
            User.Until(device, "Available folders: 3");
            Assert.True(File.Exists(Path.Combine(Config, "Server_Demo.xml")));
            Assert.Equal((int)CNetwork.LicensingModel.Invalid, Konfiguration.KonfigData.ServerLicenseEnum);
            // All selects every listed folder and None clears them all, and each tap updates the
            // count line.
            Assert.Contains("Selected folders: 3", device.Execute("tap All"));
            Assert.Contains("Selected folders: 0", device.Execute("tap None"));

            // With the server stopped, a reload offers a retry instead of a list.
            Server.Stop();
            device.Execute("tap round_update_24");
            User.Until(device, "Failed to load -retry?");
        }

        [Fact]
        public void SelectedFoldersAreSavedAndDeselectedOnesDeletedLocally()
        {
            Device device = SetUpDirect(StartServer());
            device.Execute("tap Projects");
            device.Execute("tap menu_projekte_button_icon_projektordner_idle");
            device.Execute("tap round_update_24");
            User.Until(device, "Available folders: 3");
            // Select lists the folders in rows, RootFolder first, in the order asserted below.
            device.Execute("tap Select");
            string screen = User.Until(device, "row 2: #FolderName pics");
            Assert.Contains("row 0: #FolderName RootFolder", screen);
            Assert.Contains("row 1: #FolderName docs", screen);
            Assert.Contains("row 2: #FolderName pics", screen);
            device.Execute("tap docs");
            device.Execute("tap pics");
            // Leaving the list saves only the tapped folders, in list order, to Folders_Demo.xml
            // in the config folder.
            Assert.Contains("Selected folders: 2", device.Execute("back"));
            XElement folders = XDocument.Load(Path.Combine(Config, "Folders_Demo.xml")).Root;
            Assert.Equal(new[] { "docs", "pics" }, folders.Elements().Select(e => e.Value));

            // A local file is placed in pics, so that de-selecting the folder has something to
            // delete.
            string photo = Path.Combine(Konfiguration.KonfigData.Projekt[0].Rootpath, "pics", "c.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            File.WriteAllText(photo, "ccc");
            device.Execute("back");
            device.Execute("tap menu_projekte_button_icon_projektordner_idle");
            device.Execute("tap Select");
            User.Until(device, "row 2: #FolderName pics");
            device.Execute("tap pics");
            device.Execute("back");
            // After a folder has been de-selected, leaving the folder screen asks whether to
            // delete it locally.
            Assert.Contains("dialog: Delete de-selected folder locally?", device.Execute("back"));
            device.Execute("dialog OK");
            // The deletion runs in the background, so the test polls at most 25 times at 0.2 s, 5
            // s in all.
            for (int i = 0; i < 25 && File.Exists(photo); i++)
                device.Execute("wait 0.2");
            Assert.False(File.Exists(photo));
        }
    }
}
