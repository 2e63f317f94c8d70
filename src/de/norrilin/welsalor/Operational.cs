/*
 * Declares two runtime structs: SecretData holds the global key and per-project passwords, and
 * Operational holds state shared by the activity and background work, mixing flags, counters and
 * paths with references to menus, helpers, views and the Android context. Because they are
 * structs, a copy in a local detaches from the shared value, so PeriodicWorkManager sets fields
 * directly on Konfiguration.OperationalData.
 */
using Android.Content;
using Android.Widget;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Geheime Daten, nur verschlüsselt gespeichert
    /// </summary>
    public struct SecretData
    {
        public string GlobalKey;
        public string[] UserPasswort;
    }

    /// <summary>
    /// Daten die während der Ausführung nötig sind, aber nicht gespeichert werden
    /// </summary>
    public struct Operational
    {
        /// <summary>
        /// While true, PeriodicWorkManager.DoWork does nothing yet still reports success.
        /// </summary>
        public bool BlockWorkManager;
        public bool ErrorScanNotificationRaised;
        /// <summary>
        /// Set after the first sync-failure notification; while it stays true, further failed syncs
        /// only go to FehlerSync.
        /// </summary>
        public bool ErrorSyncNotificationRaised;
        public bool KeepAliveIsIdle;
        public bool KeepAliveTerminate;
        public bool KeepAliveTerminated;
        public bool LogAvailable;
        public bool LogOutputAktiv;
        public bool LogOutputDebugAktiv;
        public bool MainActivityBlockStartService;
        public bool QRScannerActive;
        public bool ScannerActiveOnNetwork;
        public bool SendKeepAlive;
        public bool ServiceAktiv;
        /// <summary>
        /// Checked before each project in DoWork, so setting it stops a run after the current
        /// project; a sync failing while it is set is not notified.
        /// </summary>
        public bool TerminateNetwork;
        public bool WorkManagerRunning;

        public int CheckoutModeCheckout;
        public int MenuSeite;
        public int RelayServicePort;
        public int ScreenHeight;
        public int ScreenWidth;
        public int SystemSprache;

        public string RelayServiceServer;
        public string ServerIP;
        public string StorageDirectoryConfig;
        public string StorageDirectoryLogs;
        public string StorageDirectoryPath;
        public string StorageDirectoryProjects;
        public string StorageDirectoryTemp;

        public CCheckout Checkout;
        public CDocumentHandler DocumentHandler;
        public CFolderSelection FolderSelection;
        public CMenu Menu;
        public CMenuAllgemein MenuAllgemein;
        public CMenuDeleteProjekt MenuDeleteProjekt;
        public CMenuEditProjekt MenuEditProjekt;
        public CMenuProjektFolder MenuProjektFolder;
        public CMenuProjekte MenuProjekte;
        public CNetwork NetworkKeepAlive;
        public NotificationHelper Notification;
        public CPictureHandler PictureHandler;
        public Language Sprache;
        public SecretData SecretData;

        public Context context;
        public MainActivity pMainActivity;
        public RelativeLayout pButtonLayout;
        public RelativeLayout pRootLayout;
    }
}
