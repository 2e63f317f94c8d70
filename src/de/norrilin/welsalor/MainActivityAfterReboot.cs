/*
 * Runs without a visible window and brings up the shared configuration and background work.
 * OnCreate sets paths and initializes data. When the permission check passes, it restores saved
 * data and deletes Running.bin; otherwise it falls back to defaults. It then sends its task to the
 * back, starts App Center once, picks German or English, creates the language and notification
 * helpers, and initializes and starts WorkManager. OnDestroy blocks until the WorkManagerRunning
 * flag is false before clearing the shared main activity.
 */
using Android.App;
using Android.OS;
using Android.Util;
using AndroidX.Work;


namespace de.norrilin.welsalor
{
    /// <summary>
    /// The NoDisplay theme gives this activity no visible window.
    /// </summary>
    [Activity(Label = "J.A.S.C" , Theme = "@style/Theme.NoDisplay")]
    public class MainActivityAfterReboot : Activity
    {
        // ----------------------------------------------------------------------------------------------------------------
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Konfiguration.SetPath(this.ApplicationContext);
            Konfiguration.InitData(this.ApplicationContext);
            // The permission result decides between restored data and defaults; every later step
            // runs either way.
            if (Konfiguration.CheckPermissions(this))
            {
                Konfiguration.GeneratePath();
                Konfiguration.RestoreData();
                // A sync cut off by the restart left its Running.bin lock behind; as in StartService
                System.IO.File.Delete(Konfiguration.OperationalData.StorageDirectoryPath + "Running.bin");
            }
            else
            {
               Konfiguration.SetDefault();
            }

            MoveTaskToBack(true);

            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // The Configured check starts App Center only once per process, even if this activity
            // is created again.
            if (!Microsoft.AppCenter.AppCenter.Configured)
            {
                Microsoft.AppCenter.AppCenter.Start("APPCENTER_APP_SECRET_PLACEHOLDER", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
                Microsoft.AppCenter.AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Warn;
            }
            // Only the German locales listed here select German; every other locale,
            // including other German variants, falls back to English.
            switch (Resources.Configuration.Locales.Get(0).ToString())
            {
                case "de_AT": Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch; break;
                case "de_DE": Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch; break;
                case "de_LU": Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch; break;
                case "de_CH": Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch; break;
                default: Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Enlisch; break;
            }
            Konfiguration.OperationalData.Sprache= new Language();

            // WorkManager throws if it was already initialized in this process; the empty catch
            // lets OnCreate carry on in that case.
            try
            {
                Configuration config = new Configuration.Builder().Build();
                WorkManager.Initialize(this, config);
            }
            catch (System.Exception)
            {
            }

            Konfiguration.OperationalData.Notification=new NotificationHelper(this, Resource.Drawable.icon_notification, Resource.Drawable.icon_notification_lowpriority, Android.Graphics.Color.ParseColor("#0000AA"), "Just a simple cloud");

            try
            {
                Konfiguration.StartWorkManager(this);
            }
            catch (System.Exception)
            {
            }
        }
        // ----------------------------------------------------------------------------------------------------------------
        protected override void OnPause()
        {
            base.OnPause();
        }
        // ----------------------------------------------------------------------------------------------------------------
        protected override void OnDestroy()
        {
            // The do-while sleeps at least 100 ms even when the flag is already false, then polls
            // every 100 ms. After that it waits a further 30 seconds before pMainActivity is
            // cleared.
            do
            {
                System.Threading.Thread.Sleep(100);
            } while (Konfiguration.OperationalData.WorkManagerRunning);
            System.Threading.Thread.Sleep(30000);

            Konfiguration.OperationalData.pMainActivity = null;
            base.OnDestroy(); 
        }
        // ----------------------------------------------------------------------------------------------------------------
    }
}
