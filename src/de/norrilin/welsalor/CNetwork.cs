using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using EVBERA;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Verbindung zum Sync-Server: the client side of the sync server protocol. Init only picks the
    /// server (in relay mode through the relay lookup); Ping, Login and LoginTest open the connection
    /// and set up the session. Every instance serves one test or one sync and is not reused.
    ///
    /// Protocol: frames of a 4-byte big-endian payload length L and the payload. Fields of a message
    /// are UTF-8 text separated by '\n', the first names the request, answers start with OK or ERR.
    /// Before the session: LOOKUP id (relay service: OK host port), RELAY id (relayed connection, then
    /// as direct), SESSION hex (a nonce encrypted with CAES under MD5(global key); the server answers
    /// nonce + session key encrypted the same way). After that each payload travels as L rounded up to
    /// 16 bytes of AES-ECB ciphertext under the session key: PING, LOGIN project user password client
    /// test, RESCAN, RESCANDONE, PREPARE, GETXML (the scan XML zipped), GET folder file, PUT folder
    /// file timelow timehigh size, DELETE folder file, ALIVE, LOGOUT. File contents follow their OK
    /// answer (or the OK to PUT) as data frames of at most 32768 bytes.
    /// </summary>
    public class CNetwork : TCPIPClientBaseClass
    {
        /// <summary>
        /// Lizenzmodell des Servers
        /// </summary>
        public enum LicensingModel
        {
            Invalid = 0,
            Pro = 1,
            Advanced = 5
        }

        private const int AntwortTimeout = 60000;
        private const int DatenBlock = 32768;
        private const int MaxRahmen = 65520;
        private const string XMLEintrag = "Scanresult.xml";

        /// <summary>
        /// The last user-facing text (a Language text): set by every call, on failure always.
        /// </summary>
        public string Fehlertext = "";

        private string ServerAdresse = null;
        private string Host = "";
        private int ServerPort = 0;
        private bool Relay = false;
        private string RelayKennung = "";
        private bool RelayServerBekannt = false;
        private bool Sitzung = false;
        private byte[] SessionKey = null;
        private string LokalerRootpath = "";
        private CAES AES;
        private CMD5 MD5 = new CMD5();
        private readonly object NetzLock = new object();

        /// <summary>
        /// Uses the address given to UpdateServerAddress, else KonfigData.ServerAddress, with Port. In
        /// relay mode Port is ignored: host and port come from the relay lookup for
        /// KonfigData.MachineIdentifier (unless GetRelayServer already ran on this instance).
        /// </summary>
        public bool Init(int Port)
        {
            bool Erfolg = false;
            Fehlertext = "";
            AES = new CAES();
            AES.Init("AES/ECB/NoPadding");
            Relay = Konfiguration.KonfigData.UseRelayService;
            if (Relay)
            {
                if (!RelayServerBekannt)
                {
                    GetRelayServer(Konfiguration.KonfigData.MachineIdentifier);
                }
                if (RelayServerBekannt)
                {
                    Host = Konfiguration.OperationalData.RelayServiceServer;
                    ServerPort = Konfiguration.OperationalData.RelayServicePort;
                    Erfolg = true;
                }
            }
            else
            {
                if (ServerAdresse == null)
                {
                    ServerAdresse = Konfiguration.KonfigData.ServerAddress;
                }
                Konfiguration.OperationalData.ServerIP = ServerAdresse;
                Host = ServerAdresse ?? "";
                ServerPort = Port;
                if ((Host != null) && (Host.Length > 0) && (Port > 0))
                {
                    Erfolg = true;
                }
                else
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Network_UnableInit;
                }
            }
            return Erfolg;
        }

        /// <summary>
        /// The typed address for the following Init (KonfigData.ServerAddress stays unchanged).
        /// </summary>
        public void UpdateServerAddress(string Adresse)
        {
            ServerAdresse = Adresse.Trim();
            Konfiguration.OperationalData.ServerIP = ServerAdresse;
        }

        /// <summary>
        /// Asks the relay service (setting relay_service, "host:port") which server serves MachineId and
        /// stores it in OperationalData.RelayServiceServer/RelayServicePort.
        /// </summary>
        public void GetRelayServer(string MachineId)
        {
            RelayServerBekannt = false;
            RelayKennung = MachineId;
            string Dienst = RelayServiceAdresse();
            int Trenner = Dienst.LastIndexOf(':');
            int DienstPort = 0;
            if ((Trenner > 0) && int.TryParse(Dienst.Substring(Trenner + 1), out DienstPort) && Connect(Dienst.Substring(0, Trenner), DienstPort))
            {
                string[] Antwort = Anfrage("LOOKUP\n" + MachineId);
                int RelayPort = 0;
                if ((Antwort != null) && (Antwort[0] == "OK") && (Antwort.Length >= 3) && int.TryParse(Antwort[2], out RelayPort))
                {
                    Konfiguration.OperationalData.RelayServiceServer = Antwort[1];
                    Konfiguration.OperationalData.RelayServicePort = RelayPort;
                    RelayServerBekannt = true;
                }
                else
                {
                    // Not known to the lookup: the relay service itself takes the connection, and its
                    // answer to RELAY tells the caller (Ping, Login) that the identifier is refused.
                    Konfiguration.OperationalData.RelayServiceServer = Dienst.Substring(0, Trenner);
                    Konfiguration.OperationalData.RelayServicePort = DienstPort;
                    RelayServerBekannt = true;
                }
                Close();
            }
            else
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Error_UnableConnectRelayserver;
            }
        }

        /// <summary>
        /// Connects, sets up the session and pings. Fehlertext is Network_PingSuccess or the error.
        /// </summary>
        public void Ping()
        {
            lock (NetzLock)
            {
                if (Verbinden())
                {
                    string[] Antwort = Anfrage("PING");
                    if ((Antwort != null) && (Antwort[0] == "OK"))
                    {
                        Fehlertext = Konfiguration.OperationalData.Sprache.Network_PingSuccess;
                    }
                    else if (Antwort != null)
                    {
                        Fehlertext = Konfiguration.OperationalData.Sprache.Network_InvalidPayload;
                    }
                    Trennen();
                }
            }
        }

        /// <summary>
        /// Logs in to the project. On success ServerHash is the server's current TotalHash and the
        /// server's licensing model is kept in KonfigData.ServerLicenseEnum. On refusal ParallelSync
        /// (a sync of this project runs) or NoMoreClients is set. Test: credentials check only, the
        /// server keeps no sync running for it.
        /// </summary>
        public bool Login(string Projekt, string User, string Passwort, string ClientName, string Rootpath, ref bool ParallelSync, ref bool NoMoreClients, ref string ServerHash, bool Test)
        {
            bool Erfolg = false;
            ParallelSync = false;
            NoMoreClients = false;
            lock (NetzLock)
            {
                if (Verbinden())
                {
                    string[] Antwort = Anfrage("LOGIN\n" + Projekt + "\n" + User + "\n" + Passwort + "\n" + ClientName + "\n" + (Test ? "1" : "0"));
                    int Lizenz = 0;
                    if ((Antwort != null) && (Antwort[0] == "OK") && (Antwort.Length >= 3) && int.TryParse(Antwort[2], out Lizenz))
                    {
                        ServerHash = Antwort[1];
                        LokalerRootpath = Rootpath;
                        if (Konfiguration.KonfigData.ServerLicenseEnum != Lizenz)
                        {
                            Konfiguration.KonfigData.ServerLicenseEnum = Lizenz;
                            Konfiguration.SaveData();
                        }
                        if (!Test)
                        {
                            // From here the keep-alive thread may call KeepAlive while the session idles.
                            Konfiguration.OperationalData.SendKeepAlive = true;
                        }
                        Erfolg = true;
                    }
                    else if ((Antwort != null) && (Antwort.Length >= 2) && (Antwort[1] == "PARALLEL"))
                    {
                        ParallelSync = true;
                        Fehlertext = Konfiguration.OperationalData.Sprache.Error_LoginRefusedParallelSync;
                    }
                    else if ((Antwort != null) && (Antwort.Length >= 2) && (Antwort[1] == "CLIENTS"))
                    {
                        NoMoreClients = true;
                        Fehlertext = Konfiguration.OperationalData.Sprache.Error_LoginRefusedNoMoreClients;
                    }
                    else if (Antwort != null)
                    {
                        Fehlertext = Konfiguration.OperationalData.Sprache.Network_UnableLogin;
                    }
                    if (!Erfolg)
                    {
                        Trennen();
                    }
                }
            }
            return Erfolg;
        }

        /// <summary>
        /// Logs in and out with the typed values to test them.
        /// </summary>
        public bool LoginTest(string Projekt, string User, string Passwort, string ClientName, string Rootpath)
        {
            bool ParallelSync = false;
            bool NoMoreClients = false;
            string ServerHash = "";
            if (Login(Projekt, User, Passwort, ClientName, Rootpath, ref ParallelSync, ref NoMoreClients, ref ServerHash, true))
            {
                Logout();
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_PingSuccess;
                return true;
            }
            return false;
        }

        public void Logout()
        {
            lock (NetzLock)
            {
                Konfiguration.OperationalData.SendKeepAlive = false;
                string[] Antwort = Anfrage("LOGOUT");
                if ((Antwort == null) || (Antwort[0] != "OK"))
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Network_UnableLogout;
                }
                Trennen();
            }
        }

        /// <summary>
        /// Starts the server's rescan of the project; RescanServerDone tells when it has ended.
        /// </summary>
        public bool RescanServer()
        {
            lock (NetzLock)
            {
                string[] Antwort = Anfrage("RESCAN");
                if ((Antwort != null) && (Antwort[0] == "OK"))
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Common_ServerRescanStarted;
                    return true;
                }
                Fehlertext = Konfiguration.OperationalData.Sprache.Error_ServerReScanFailed;
                return false;
            }
        }

        public bool RescanServerDone()
        {
            lock (NetzLock)
            {
                string[] Antwort = Anfrage("RESCANDONE");
                if ((Antwort != null) && (Antwort[0] != "OK"))
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Error_ServerReScanFailed;
                }
                return (Antwort != null) && (Antwort[0] == "OK") && (Antwort.Length >= 2) && (Antwort[1] == "1");
            }
        }

        /// <summary>
        /// The server builds the scan-result XML of its last rescan for ReceiveFile().
        /// </summary>
        public bool PrepareResultXML()
        {
            lock (NetzLock)
            {
                string[] Antwort = Anfrage("PREPARE");
                if ((Antwort != null) && (Antwort[0] == "OK"))
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Network_FilePreparedRX;
                    return true;
                }
                if (Antwort != null)
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Network_InvalidPayload;
                }
                return false;
            }
        }

        /// <summary>
        /// Fetches the prepared XML (zipped) and leaves it unzipped as StorageDirectoryTemp/transfer.dat.
        /// </summary>
        public bool ReceiveFile()
        {
            bool Erfolg = false;
            lock (NetzLock)
            {
                string ZipDatei = Konfiguration.OperationalData.StorageDirectoryTemp + "/transfer.zip";
                string Ziel = Konfiguration.OperationalData.StorageDirectoryTemp + "/transfer.dat";
                if (Empfange("GETXML", ZipDatei))
                {
                    int Groesse = 0;
                    if (File.Exists(Ziel))
                    {
                        File.Delete(Ziel);
                    }
                    if (new CZIP().Unzip(ZipDatei, XMLEintrag, Ziel, ref Groesse))
                    {
                        Fehlertext = Konfiguration.OperationalData.Sprache.Network_FileReceived;
                        Erfolg = true;
                    }
                    else
                    {
                        Fehlertext = Konfiguration.OperationalData.Sprache.Error_UnableUnzip;
                    }
                    File.Delete(ZipDatei);
                }
            }
            return Erfolg;
        }

        /// <summary>
        /// Downloads Foldername/Filename ("RootFolder" = Rootpath) over the local file and gives it the
        /// server's time TimeHigh:TimeLow. Parallel transfers go the same way as the others.
        /// </summary>
        public bool ReceiveFile(string Foldername, string Filename, UInt32 TimeLow, UInt32 TimeHigh, bool parallel)
        {
            bool Erfolg = false;
            lock (NetzLock)
            {
                string Pfad = LokalerPfad(Foldername, Filename);
                string Temp = Konfiguration.OperationalData.StorageDirectoryTemp + "/receive.dat";
                if ((Pfad != null) && Empfange("GET\n" + Foldername + "\n" + Filename, Temp))
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(Pfad));
                        File.Move(Temp, Pfad, true);
                        File.SetLastWriteTimeUtc(Pfad, DateTime.FromFileTimeUtc(((long)TimeHigh << 32) + TimeLow));
                        Fehlertext = Konfiguration.OperationalData.Sprache.Network_FileReceived;
                        Erfolg = true;
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                        Fehlertext = Konfiguration.OperationalData.Sprache.Error_NoWriteAccess;
                    }
                }
            }
            return Erfolg;
        }

        /// <summary>
        /// Uploads Foldername/Filename; the server keeps the client's time TimeHigh:TimeLow.
        /// </summary>
        public bool SendFile(string Foldername, string Filename, UInt32 TimeLow, UInt32 TimeHigh, long Filesize)
        {
            bool Erfolg = false;
            lock (NetzLock)
            {
                string Pfad = LokalerPfad(Foldername, Filename);
                FileStream Quelle = null;
                try
                {
                    if ((Pfad != null) && (Filesize >= 0))
                    {
                        Quelle = File.OpenRead(Pfad);
                    }
                }
                catch (Exception e)
                {
                    e.ToString();
                }
                if (Quelle != null)
                {
                    using (Quelle)
                    {
                        string[] Antwort = Anfrage("PUT\n" + Foldername + "\n" + Filename + "\n" + TimeLow + "\n" + TimeHigh + "\n" + Filesize);
                        if ((Antwort != null) && (Antwort[0] == "OK"))
                        {
                            Fehlertext = Konfiguration.OperationalData.Sprache.Network_FilePreparedTX;
                            if (SendeDaten(Quelle, Filesize))
                            {
                                Antwort = AntwortLesen();
                                Erfolg = (Antwort != null) && (Antwort[0] == "OK");
                            }
                            if (Erfolg)
                            {
                                Fehlertext = Konfiguration.OperationalData.Sprache.Network_FileSent;
                            }
                        }
                        else if (Antwort != null)
                        {
                            Fehlertext = Konfiguration.OperationalData.Sprache.Network_NoWriteAccess;
                        }
                    }
                }
            }
            return Erfolg;
        }

        /// <summary>
        /// The parallel transfer connection; this server transfers it as SendFile does.
        /// </summary>
        public bool SendFileQuick(string Foldername, string Filename, UInt32 TimeLow, UInt32 TimeHigh, long Filesize)
        {
            return SendFile(Foldername, Filename, TimeLow, TimeHigh, Filesize);
        }

        public bool DeleteServerFile(string Foldername, string Filename)
        {
            lock (NetzLock)
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_DeletingServerFile;
                string[] Antwort = Anfrage("DELETE\n" + Foldername + "\n" + Filename);
                if ((Antwort != null) && (Antwort[0] == "OK"))
                {
                    return true;
                }
                if (Antwort != null)
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Error_UnableDelete;
                }
                return false;
            }
        }

        /// <summary>
        /// Keeps the session alive; skipped while another call is talking to the server anyway.
        /// </summary>
        public void KeepAlive()
        {
            if (Monitor.TryEnter(NetzLock))
            {
                try
                {
                    if (Sitzung)
                    {
                        Anfrage("ALIVE");
                    }
                }
                finally
                {
                    Monitor.Exit(NetzLock);
                }
            }
        }

        /// <summary>
        /// The relay service address, setting relay_service in Resources/values/strings.xml of the app.
        /// </summary>
        private static string RelayServiceAdresse()
        {
            string Adresse = "";
            try
            {
                string Datei = Path.Combine(Path.GetDirectoryName(typeof(CNetwork).Assembly.Location), "Resources", "values", "strings.xml");
                XmlDocument Doc = new XmlDocument();
                Doc.Load(Datei);
                XmlNode Node = Doc.SelectSingleNode("/resources/string[@name='relay_service']");
                if (Node != null)
                {
                    Adresse = Node.InnerText.Trim();
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return Adresse;
        }

        /// <summary>
        /// Opens the connection (relayed if set) and sets up the session key with the global key.
        /// </summary>
        private bool Verbinden()
        {
            Sitzung = false;
            if ((AES == null) || !Connect(Host, ServerPort))
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_UnableConnect;
                return false;
            }
            if (Relay)
            {
                string[] RelayAntwort = Anfrage("RELAY\n" + RelayKennung);
                if ((RelayAntwort == null) || (RelayAntwort[0] != "OK"))
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Error_RelayserverUnableSetIdentifier;
                    Trennen();
                    return false;
                }
            }
            string GlobalKeyMD5 = MD5.Generate(Konfiguration.OperationalData.SecretData.GlobalKey ?? "");
            string Nonce = RandomNumberGenerator.GetHexString(32, true);
            string[] Antwort = Anfrage("SESSION\n" + AES.EncryptToHex("SESSION " + Nonce, GlobalKeyMD5));
            string Klartext = "";
            if ((Antwort != null) && (Antwort[0] == "OK") && (Antwort.Length >= 2))
            {
                Klartext = AES.DecryptFromHex(Antwort[1], GlobalKeyMD5);
            }
            if ((Klartext.Length != 64) || !Klartext.StartsWith(Nonce))
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_UnableGetSessionKey;
                Trennen();
                return false;
            }
            SessionKey = Encoding.UTF8.GetBytes(Klartext.Substring(32));
            Sitzung = true;
            return true;
        }

        private void Trennen()
        {
            Sitzung = false;
            Close();
        }

        /// <summary>
        /// Local path of a server entry inside the Rootpath given to Login, or null outside it.
        /// </summary>
        private string LokalerPfad(string Foldername, string Filename)
        {
            string Pfad = (Foldername == "RootFolder") ? LokalerRootpath + "/" + Filename : LokalerRootpath + "/" + Foldername + "/" + Filename;
            if ((LokalerRootpath.Length == 0) || (Filename.Length == 0) || !Path.GetFullPath(Pfad).StartsWith(Path.GetFullPath(LokalerRootpath).TrimEnd('/') + "/"))
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Error_NoWriteAccess;
                return null;
            }
            return Pfad;
        }

        /// <summary>
        /// Sends a request and reads the answer; null (connection closed) if none came or it was not
        /// OK/ERR.
        /// </summary>
        private string[] Anfrage(string Text)
        {
            if (!IsConnected)
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_UnableConnect;
                return null;
            }
            byte[] Daten = Encoding.UTF8.GetBytes(Text);
            if (!SendeRahmen(Daten, Daten.Length))
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_NoAnswer;
                Trennen();
                return null;
            }
            return AntwortLesen();
        }

        private string[] AntwortLesen()
        {
            byte[] Daten = EmpfangeRahmen();
            if (Daten == null)
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_NoAnswer;
                Trennen();
                return null;
            }
            string[] Teile = Encoding.UTF8.GetString(Daten).Split('\n');
            if ((Teile[0] != "OK") && (Teile[0] != "ERR"))
            {
                Fehlertext = Konfiguration.OperationalData.Sprache.Network_AnswerCorrupt;
                Trennen();
                return null;
            }
            return Teile;
        }

        /// <summary>
        /// Sends the request, then stores the announced number of bytes in Datei.
        /// </summary>
        private bool Empfange(string Text, string Datei)
        {
            string[] Antwort = Anfrage(Text);
            long Groesse = 0;
            if ((Antwort == null) || (Antwort[0] != "OK") || (Antwort.Length < 2) || !long.TryParse(Antwort[1], out Groesse))
            {
                if (Antwort != null)
                {
                    Fehlertext = Konfiguration.OperationalData.Sprache.Network_InvalidPayload;
                }
                return false;
            }
            bool Erfolg = true;
            using (FileStream Ziel = File.Create(Datei))
            {
                long Rest = Groesse;
                while (Erfolg && (Rest > 0))
                {
                    byte[] Block = Konfiguration.OperationalData.TerminateNetwork ? null : EmpfangeRahmen();
                    if ((Block == null) || (Block.Length == 0) || (Block.Length > Rest))
                    {
                        Fehlertext = Konfiguration.OperationalData.Sprache.Network_NoAnswer;
                        Trennen();
                        Erfolg = false;
                    }
                    else
                    {
                        Ziel.Write(Block, 0, Block.Length);
                        Rest -= Block.Length;
                    }
                }
            }
            if (!Erfolg)
            {
                File.Delete(Datei);
            }
            return Erfolg;
        }

        private bool SendeDaten(FileStream Quelle, long Groesse)
        {
            byte[] Block = new byte[DatenBlock];
            long Rest = Groesse;
            while (Rest > 0)
            {
                int Anzahl = Konfiguration.OperationalData.TerminateNetwork ? 0 : Quelle.Read(Block, 0, (int)Math.Min(DatenBlock, Rest));
                if ((Anzahl <= 0) || !SendeRahmen(Block, Anzahl))
                {
                    // The server still waits for the rest, so this connection is of no further use.
                    Fehlertext = Konfiguration.OperationalData.Sprache.Network_NoAnswer;
                    Trennen();
                    return false;
                }
                Rest -= Anzahl;
            }
            return true;
        }

        private bool SendeRahmen(byte[] Daten, int Laenge)
        {
            byte[] Inhalt = Daten;
            ushort InhaltLaenge = (ushort)Laenge;
            if (Sitzung && (Laenge > 0))
            {
                Inhalt = AES.Encrypt(Daten, (ushort)Laenge, ref InhaltLaenge, SessionKey);
            }
            byte[] Rahmen = new byte[4 + InhaltLaenge];
            Rahmen[0] = (byte)(Laenge >> 24);
            Rahmen[1] = (byte)(Laenge >> 16);
            Rahmen[2] = (byte)(Laenge >> 8);
            Rahmen[3] = (byte)Laenge;
            Array.Copy(Inhalt, 0, Rahmen, 4, InhaltLaenge);
            return Send(Rahmen, Rahmen.Length);
        }

        /// <summary>
        /// One frame's payload, or null on timeout, TerminateNetwork or a bad length.
        /// </summary>
        private byte[] EmpfangeRahmen()
        {
            if (Receive(AntwortTimeout, 4) != 4)
            {
                return null;
            }
            int Laenge = (RxBuffer[0] << 24) | (RxBuffer[1] << 16) | (RxBuffer[2] << 8) | RxBuffer[3];
            if ((Laenge < 0) || (Laenge > MaxRahmen))
            {
                return null;
            }
            int InhaltLaenge = Sitzung ? (Laenge + 15) / 16 * 16 : Laenge;
            byte[] Daten = new byte[Laenge];
            if (InhaltLaenge > 0)
            {
                if (Receive(AntwortTimeout, InhaltLaenge) != InhaltLaenge)
                {
                    return null;
                }
                if (Sitzung)
                {
                    byte[] Klartext = new byte[InhaltLaenge];
                    ushort KlartextLaenge = 0;
                    AES.DecryptBinary(RxBuffer, (ushort)InhaltLaenge, Klartext, ref KlartextLaenge, SessionKey);
                    Array.Copy(Klartext, Daten, Laenge);
                }
                else
                {
                    Array.Copy(RxBuffer, Daten, Laenge);
                }
            }
            return Daten;
        }
    }
}
