// Tests of the app's CNetwork against the sync server stand-in, started in-process on a free port.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using de.norrilin.welsalor;
using SyncServerStub;
using Xunit;

namespace Welsalor.Tests
{
    public class NetworkTests : IDisposable
    {
        private const string GlobalKey = "Key-4711";
        /// <summary>The port of relay_service (localhost:50000) in Resources/values/strings.xml.</summary>
        private const int RelayServicePort = 50000;

        private readonly string Root = Path.Combine(Path.GetTempPath(), "nettest-" + Guid.NewGuid().ToString("N"));
        private readonly string Data;
        private SyncServer Server;

        public NetworkTests()
        {
            Data = Path.Combine(Root, "server");
            Directory.CreateDirectory(Path.Combine(Data, "Demo", "docs"));
            Directory.CreateDirectory(Path.Combine(Data, "Demo", "pics"));
            File.WriteAllText(Path.Combine(Data, "Demo", "a.txt"), "a");
            File.WriteAllText(Path.Combine(Data, "Demo", "docs", "b.txt"), "bb");
            File.WriteAllText(Path.Combine(Data, "Demo", "pics", "c.jpg"), "ccc");
            Directory.CreateDirectory(Path.Combine(Root, "temp"));

            Konfiguration.OperationalData.SystemSprache = 0;
            Konfiguration.OperationalData.Sprache = new Language();
            Konfiguration.OperationalData.StorageDirectoryTemp = Path.Combine(Root, "temp");
            Konfiguration.OperationalData.SecretData.GlobalKey = GlobalKey;
            Konfiguration.OperationalData.TerminateNetwork = false;
            Konfiguration.KonfigData.ServerAddress = "localhost";
            Konfiguration.KonfigData.UseRelayService = false;
            Konfiguration.KonfigData.ServerLicenseEnum = (int)CNetwork.LicensingModel.Invalid;
        }

        public void Dispose()
        {
            Server?.Stop();
            Directory.Delete(Root, true);
        }

        private Language Text => Konfiguration.OperationalData.Sprache;

        private int StartServer(int port = 0, string machineId = null)
        {
            Server = new SyncServer(Data, GlobalKey, new[] { "Demo:anna:secret" }, machineId);
            return Server.Start(port);
        }

        /// <summary>As the settings screen's ping: UpdateServerAddress or GetRelayServer, Init, Ping.</summary>
        private string Ping(string address, int port, bool relay)
        {
            Konfiguration.KonfigData.UseRelayService = relay;
            Konfiguration.KonfigData.MachineIdentifier = relay ? address : "";
            CNetwork network = new CNetwork();
            if (relay)
            {
                network.GetRelayServer(address);
            }
            else
            {
                network.UpdateServerAddress(address);
            }
            if (!network.Init((UInt16)port))
            {
                return Text.Network_UnableInit + " / " + network.Fehlertext;
            }
            network.Ping();
            return network.Fehlertext;
        }

        [Fact]
        public void PingDirectReachesServer()
        {
            Assert.Equal(Text.Network_PingSuccess, Ping("localhost", StartServer(), false));
        }

        [Fact]
        public void PingWithWrongGlobalKeyFailsSessionKey()
        {
            int port = StartServer();
            Konfiguration.OperationalData.SecretData.GlobalKey = "other key";
            Assert.Equal(Text.Network_UnableGetSessionKey, Ping("localhost", port, false));
        }

        [Fact]
        public void PingClosedPortFailsConnect()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Equal(Text.Network_UnableConnect, Ping("localhost", port, false));
        }

        [Fact]
        public void PingViaRelayReachesServer()
        {
            StartServer(RelayServicePort, "PHONE42");
            Assert.Equal(Text.Network_PingSuccess, Ping("PHONE42", 0, true));
        }

        [Fact]
        public void RelayRefusesUnknownMachineId()
        {
            StartServer(RelayServicePort, "PHONE42");
            Assert.Equal(Text.Error_UnableConnectRelayserver, Ping("OTHER", 0, true));
        }

        [Fact]
        public void LoginTestChecksPassword()
        {
            Konfiguration.KonfigData.ServerListenPort = StartServer();
            CNetwork network = new CNetwork();
            Assert.True(network.Init(Konfiguration.KonfigData.ServerListenPort));
            Assert.True(network.LoginTest("Demo", "anna", "secret", "Pixel", Path.Combine(Root, "phone")));

            network = new CNetwork();
            Assert.True(network.Init(Konfiguration.KonfigData.ServerListenPort));
            Assert.False(network.LoginTest("Demo", "anna", "wrong", "Pixel", Path.Combine(Root, "phone")));
            Assert.Equal(Text.Network_UnableLogin, network.Fehlertext);
        }

        /// <summary>As the folder screen's LoadServerXML: the server's folder list arrives as transfer.dat.</summary>
        [Fact]
        public void ServerFolderListArrivesAsTransferDat()
        {
            Konfiguration.KonfigData.ServerListenPort = StartServer();
            bool granted = false, readOnly = false;
            string desc = "";
            CNetwork network = new CNetwork();
            Assert.True(network.Init(Konfiguration.KonfigData.ServerListenPort));
            Assert.True(network.Login("Demo", "anna", "secret", "Pixel", Path.Combine(Root, "phone"), ref granted, ref readOnly, ref desc, false));
            Assert.True(network.RescanServer());
            int counts = 0;
            while (!network.RescanServerDone() && counts++ < 180)
            {
                Thread.Sleep(100);
            }
            Assert.True(network.PrepareResultXML());
            Assert.True(network.ReceiveFile());
            network.Logout();

            XDocument xml = XDocument.Load(Path.Combine(Root, "temp", "transfer.dat"));
            string[] folders = xml.Root.Elements().Where(e => e.Name.LocalName.StartsWith("Folder")).Select(e => (string)e.Element("Foldername")).ToArray();
            Assert.Equal(new[] { "RootFolder", "docs", "pics" }, folders.OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(desc, (string)xml.Root.Element("TotalHash"));
        }
    }
}
