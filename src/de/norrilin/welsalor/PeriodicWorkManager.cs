/*
 * Performs the sync service's periodic background run. DoWork goes ahead only when the work is not
 * blocked, the service is enabled, configuration and projects are valid and the battery is high
 * enough; it then claims the stored running flag and handles each configured project in order. For
 * every project, SyncProjekt runs scan, sync and photo provision, stopping at the first failing
 * step, and turns a sync failure into at most one notification. WorkManagerRunning marks the run
 * for the rest of the app.
 */
using Android.Content;
using AndroidX.Work;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Periodische Arbeit des Sync-Dienstes: scannt, synchronisiert und stellt Fotos bereit, für
    /// jedes gültige Projekt
    /// </summary>
    public class PeriodicWorkManager : Worker
    {
        /// <summary>
        /// DoWork compares GetBatteryLevel against this with &lt;, so 29 skips the run and 30 lets
        /// it proceed.
        /// </summary>
        internal const int MinBatteryLevel = 30;

        public PeriodicWorkManager(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public override Result DoWork()
        {
            // Ohne Activity (nach dem Neustart) fehlt der Context für CProjekt
            if (Konfiguration.OperationalData.context == null)
            {
                Konfiguration.OperationalData.context = ApplicationContext;
            }

            Konfiguration.OperationalData.WorkManagerRunning = true;
            try
            {
                if (!Konfiguration.OperationalData.BlockWorkManager && Konfiguration.KonfigData.ServiceEnabled && Konfiguration.IsKonfigValid() && Konfiguration.IsProjectValid())
                {
                    if (Konfiguration.GetBatteryLevel(ApplicationContext) < MinBatteryLevel)
                    {
                        MainActivity.LogOutput(Konfiguration.OperationalData.Sprache.Common_NoSyncBelow30Percent, false);
                    }
                    else if (!Konfiguration.GetRunningData())
                    {
                        // Reached only when the running flag was clear; holding it for the whole
                        // loop makes an overlapping run skip all projects.
                        Konfiguration.SetRunningData(true);
                        for (int i = 0; i < Konfiguration.KonfigData.NumberProjects && !Konfiguration.OperationalData.TerminateNetwork; i++)
                        {
                            SyncProjekt(i);
                        }
                        Konfiguration.SetRunningData(false);
                    }
                }
            }
            finally
            {
                // In finally, so the flag drops even when a project throws.
                Konfiguration.OperationalData.WorkManagerRunning = false;
            }

            // Success is returned for skipped runs and failed projects alike, so WorkManager
            // schedules no retry; failures show only in logs and notifications.
            return Result.InvokeSuccess();
        }

        /// <summary>
        /// Scan, Sync und Fotos für ein Projekt; ein Fehler im Sync wird einmal gemeldet
        /// </summary>
        private void SyncProjekt(int Index)
        {
            CProjekt Projekt = new CProjekt();
            Projekt.SetzeIndex(Index);

            if (!Projekt.ScanProjekt(true, true))
            {
                Projekt.FehlerScan();
                return;
            }

            // Filled by SyncProject through ref; only NoNetwork is used, passed on to FehlerSync.
            bool NoNetwork = false;
            bool DataChanged = false;
            if (!Projekt.SyncProject(ref NoNetwork, ref DataChanged, ApplicationContext, true))
            {
                Projekt.FehlerSync(NoNetwork);
                // Kein Fehler, wenn ein anderes Gerät gerade synchronisiert (wie FehlerSync) oder der Dienst stoppt
                bool KeinFehler = Konfiguration.KonfigData.Projekt[Index].ParallelSync || Konfiguration.KonfigData.Projekt[Index].NoMoreClients || Konfiguration.OperationalData.TerminateNetwork;
                if (!KeinFehler && !Konfiguration.OperationalData.ErrorSyncNotificationRaised && Konfiguration.OperationalData.Notification != null)
                {
                    Konfiguration.OperationalData.Notification.Notify(Konfiguration.OperationalData.Sprache.Error_SyncFailed + ": " + Konfiguration.KonfigData.Projekt[Index].Projektname);
                    Konfiguration.OperationalData.ErrorSyncNotificationRaised = true;
                }
                return;
            }

            Projekt.ProvidePhotos();
        }
    }
}
