/*
 * Declares the plain serializable records behind the app's stored settings: Konfig holds the
 * global options and a fixed block of project entries, StructProjekt holds one project's login and
 * folder choice, and CRunningData holds the running flag, alongside the language enum.
 */
using System;
using System.Runtime.InteropServices;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Gespeicherte Konfigurationsdaten (Config01.bin)
    /// </summary>
    [Serializable]
    public struct Konfig
    {
        public int Version;
        public int StructSize;
        public string PackageName;
        public string MachineUUID;
        public string ClientName;
        public string GlobalKey;
        public int ScanIntervallProjects;
        public string ServerAddress;
        public string MachineIdentifier;
        public bool UseRelayService;
        public int ServerListenPort;
        public bool ServiceEnabled;
        public bool BatterieOptimasationRequest;
        public bool BatterieOptimasationAction;
        public bool ImportPhotos;
        public bool ProvidePhotos;
        public int ServerLicenseEnum;
        public int MaxNumberProjects;
        /// <summary>
        /// PeriodicWorkManager visits Projekt[0] through Projekt[NumberProjects - 1], so used
        /// entries sit at the front and the count must stay within the array's length.
        /// </summary>
        public int NumberProjects;
        /// <summary>
        /// SizeConst only shapes interop marshalling as ten inline entries; it allocates nothing,
        /// so the managed array is whatever was assigned.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public StructProjekt[] Projekt;
    }

    /// <summary>
    /// Daten eines Projekts
    /// </summary>
    [Serializable]
    public struct StructProjekt
    {
        public string Projektname;
        public string Username;
        public string UserPasswort;
        public string Rootpath;
        public string RootpathOld;
        public int NumberSelectedFolders;
        public string[] SelectedFolders;
        /// <summary>
        /// When this or NoMoreClients is set, PeriodicWorkManager sends no notification for a
        /// failed sync of the project.
        /// </summary>
        public bool ParallelSync;
        public bool NoMoreClients;
    }

    /// <summary>
    /// Laufzeitstatus der Synchronisation (Running.bin)
    /// </summary>
    [Serializable]
    public struct CRunningData
    {
        public bool IsRunning;
        public int StructSize;
    }

    /// <summary>
    /// Systemsprachen
    /// </summary>
    public enum SystemSprachen
    {
        Enlisch = 0,
        Deutsch = 1
    }
}
