using System;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Verbindung zum Sync-Server (placeholder until the protocol lands: every call fails)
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

        public string Fehlertext = "";

        private bool Fail()
        {
            Fehlertext = Konfiguration.OperationalData.Sprache.Network_UnableInit;
            return false;
        }

        public bool Init(int Port) { return Fail(); }
        public void UpdateServerAddress(string Address) { Fail(); }
        public void GetRelayServer(string MachineIdentifier) { Fail(); }
        public void Ping() { Fail(); }
        public bool Login(string Projekt, string User, string Passwort, string ClientName, string Rootpath, ref bool ParallelSync, ref bool NoMoreClients, ref string TotalHash, bool Test) { return Fail(); }
        public bool LoginTest(string Projekt, string User, string Passwort, string ClientName, string Rootpath) { return Fail(); }
        public void Logout() { }
        public bool RescanServer() { return Fail(); }
        public bool RescanServerDone() { return Fail(); }
        public bool PrepareResultXML() { return Fail(); }
        public bool ReceiveFile() { return Fail(); }
        public bool ReceiveFile(string Foldername, string Filename, UInt32 TimeLow, UInt32 TimeHigh, bool Parallel) { return Fail(); }
        public bool SendFile(string Foldername, string Filename, UInt32 TimeLow, UInt32 TimeHigh, long Filesize) { return Fail(); }
        public bool SendFileQuick(string Foldername, string Filename, UInt32 TimeLow, UInt32 TimeHigh, long Filesize) { return Fail(); }
        public bool DeleteServerFile(string Foldername, string Filename) { return Fail(); }
        public void KeppAlive() { }
    }
}
