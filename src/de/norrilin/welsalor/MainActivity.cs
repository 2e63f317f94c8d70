/*
 * Runs the app's main Android screen. It sets the UI language from the device locale and
 * initializes the shared Konfiguration state. It walks the user through runtime permissions, then
 * builds the main screen in code: a rolling log, a service status line with an on/off button, and
 * buttons that open the Checkout, menu and help screens. The background "service" runs through
 * WorkManager. StartService and StopService coordinate with the worker only through shared flags
 * in Konfiguration.OperationalData: ServiceAktiv, BlockWorkManager, TerminateNetwork and
 * WorkManagerRunning. The static LogOutput can be called from any thread; it writes to the
 * on-screen log and to a monthly log file.
 */
using System;
using System.Timers;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Net;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using ZXing;
using System.Net.NetworkInformation;
using Android.Widget;
using Android.Graphics.Drawables;
using AndroidX.Work;
using Java.Util.Concurrent.Atomic;
using Android.Graphics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using AndroidX.Work.Impl.Utils.Futures;

namespace de.norrilin.welsalor
{
	/// <summary>
	/// Activity that owns the main screen and registers itself in
	/// Konfiguration.OperationalData.pMainActivity. Other code reaches its views and LogOutput
	/// through that shared reference, so it must be set again whenever this activity becomes
	/// current, which OnCreate and OnResume both do.
	/// </summary>
	[Activity (Label = "J.A.S.C")]
	public class MainActivity : Activity
	{
        /// <summary>
        /// Container for LogText. OnCreate sizes it to half the screen height, for example 1000 px
        /// on a 2000 px tall screen.
        /// </summary>
        private RelativeLayout LogLayout;
        private TextView LogText;
        RelativeLayout.LayoutParams LogTextParams;
		/// <summary>
		/// Each button group is a RelativeLayout holding an image button and a caption centred on
		/// top of it. Its LayoutParams carry margins worked out once in OnCreate from the screen
		/// size. ShowMain reuses these same objects every time it rebuilds the screen.
		/// </summary>
		RelativeLayout CheckoutButtonLayout;
        RelativeLayout.LayoutParams CheckoutButtonLayoutParams;
		RelativeLayout CheckinButtonLayout;
        RelativeLayout.LayoutParams CheckinButtonLayoutParams;
        RelativeLayout AddFileButtonLayout;
        RelativeLayout.LayoutParams AddFileButtonLayoutParams;
        RelativeLayout DeleteFileButtonLayout;
        RelativeLayout.LayoutParams DeleteFileButtonLayoutParams;
		RelativeLayout MenuButtonLayout;
        RelativeLayout.LayoutParams MenuButtonLayoutParams;
		RelativeLayout HelpButtonLayout;
        RelativeLayout.LayoutParams HelpButtonLayoutParams;
        /// <summary>
        /// Shows whether the service is running. ActivityTimerHandler blinks it while
        /// ServiceGestoppt is true.
        /// </summary>
        private TextView ServiceStatusText;
        RelativeLayout.LayoutParams ServiceStatusTextParams;
        private ImageButton ServiceButton;
        RelativeLayout.LayoutParams ServiceButtonLayoutParams;
        /// <summary>
        /// Number of lines kept in the on-screen log. LogTextBuffer is static, so LogOutput can
        /// reach it without an instance. Index 0 holds the newest line and index 29 the oldest.
        /// </summary>
        const int LogTextBufferSize = 30;
		static string[] LogTextBuffer;
        /// <summary>
        /// Ticks once a second to drive the blinking of ServiceStatusText.
        /// </summary>
        System.Timers.Timer ActivityTimer = null;
        /// <summary>
        /// ServiceGestoppt selects blinking in the timer handler. ServiceGestopptVisible records
        /// the current blink phase so each tick can flip it.
        /// </summary>
        bool ServiceGestoppt = false;
        bool ServiceGestopptVisible = false;

        /// <summary>
        /// Request codes passed to ActivityCompat.RequestPermissions. OnRequestPermissionsResult
        /// matches on them to decide which step of the permission chain just ended. Each code
        /// stands for exactly one permission.
        /// </summary>
        const int PermissionRequest_ReceiveBootComplete = 1;
		const int PermissionRequest_Internet = 2;
		const int PermissionRequest_ReadExternalStorage = 3;
		const int PermissionRequest_WriteExternalStorage = 4;
        const int PermissionRequest_IgnoreBattOptimization = 5;
        const int PermissionRequest_Camera = 6;
        const int PermissionRequest_ForegroundService = 7;

        /// <summary>
        /// Setup runs in a fixed order: language, shared Konfiguration state and stored data, theme
        /// and base.OnCreate, telemetry, screen size, WorkManager, menus, and then every view of
        /// the main screen. Only after that does it either show the main screen or start the
        /// permission flow. The views must exist before ShowMain runs, because ShowMain only
        /// attaches the views built here.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // The locale is compared in its language_COUNTRY form. Only the four German regions
            // listed select German. For example "de_CH" gives German, while "fr_FR" or a bare "de"
            // with no country falls to the default and gives English.
            switch (Resources.Configuration.Locales.Get(0).ToString())
	        {
	            case "de_AT":
                    Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch;
		            break ;
                    
                case "de_DE":
                    Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch;
                    break;

                case "de_LU":
                    Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch;
                    break;

                case "de_CH":
                    Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Deutsch;
                    break;

                default:
                    Konfiguration.OperationalData.SystemSprache = (int)SystemSprachen.Enlisch;
		            break ;
	        }
            // The Language object is created after SystemSprache has its value. Every caption set
            // below reads its text from this object.
            Konfiguration.OperationalData.Sprache = new Language();

            // The activity is registered as the shared one before any Konfiguration call below
            // runs.
            Konfiguration.OperationalData.pMainActivity = this;
            Konfiguration.OneTimeInit();
            Konfiguration.SetPath(this.ApplicationContext);
            Konfiguration.InitData(this.ApplicationContext);
            // With all permissions already held, storage paths are built and the saved data is
            // restored now. Without them only defaults are set. GetPermissionCallback then loads
            // the real data once the last permission has been granted.
            if (Konfiguration.CheckPermissions(this))
            { 
                Konfiguration.GeneratePath();
                Konfiguration.RestoreData();
                Konfiguration.CheckAdditionalRequests();
            } else { Konfiguration.SetDefault(); }

            // Android applies a theme only if it is set before base.OnCreate creates the window,
            // so this call must come first.
            SetTheme (Android.Resource.Style.ThemeBlackNoTitleBarFullscreen);
			base.OnCreate (savedInstanceState);
			Xamarin.Essentials.Platform.Init (this, savedInstanceState);

            // AppCenter.Configured stays true for the rest of the process. Without this guard, a
            // recreated activity would call Start a second time.
            if (!AppCenter.Configured)
            {
                AppCenter.Start("<APPCENTER_APP_SECRET>", typeof(Analytics), typeof(Crashes));
                AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Warn;
            }

            // On API 30 (R) and later, the metrics come from the application resources. Older
            // versions read them from the default display. Every size and margin below is a
            // percentage of the ScreenWidth and ScreenHeight stored here.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                DisplayMetrics metrics = ApplicationContext.Resources.DisplayMetrics;
                Konfiguration.OperationalData.ScreenWidth = metrics.WidthPixels;
                Konfiguration.OperationalData.ScreenHeight = metrics.HeightPixels;
            }
            else
            {
                DisplayMetrics metrics = new DisplayMetrics();
                WindowManager.DefaultDisplay.GetMetrics(metrics);
                Konfiguration.OperationalData.ScreenWidth = metrics.WidthPixels;
                Konfiguration.OperationalData.ScreenHeight = metrics.HeightPixels;
            }

            // The root and button containers live in the shared OperationalData, so ShowMain and
            // GetPermissions work on the same instances.
            Konfiguration.OperationalData.pRootLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
            Konfiguration.OperationalData.pButtonLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
            LogLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, Konfiguration.OperationalData.ScreenHeight * 50 / 100) };
            // Fixed view IDs in the 9000 range give RelativeLayout rules, such as the RightOf rule
            // on ServiceButton, a target to refer to.
            Konfiguration.OperationalData.pButtonLayout.Id = 9200;

            // WorkManager is initialized explicitly with a default configuration. If Initialize
            // throws, for example because WorkManager was already initialized earlier in this
            // process, the exception is discarded and StartWorkManager is skipped for this
            // OnCreate.
            try
            { 
                AndroidX.Work.Configuration myConfig = new AndroidX.Work.Configuration.Builder().Build();
		        AndroidX.Work.WorkManager.Initialize(this, myConfig);
                Konfiguration.StartWorkManager(this);
	        }
            catch (System.Exception ex)
            {
                ex.ToString();
            }            

            // All menu screens are prepared up front. MenuAllgemein also has its values filled in.
            // OnResume and MenuClicked repeat these steps for any screen that reports it is not
            // prepared.
            Konfiguration.OperationalData.Menu.Prepare();
			Konfiguration.OperationalData.MenuAllgemein.Prepare();
            Konfiguration.OperationalData.MenuAllgemein.SetValues();
			Konfiguration.OperationalData.MenuProjekte.Prepare();
			Konfiguration.OperationalData.MenuEditProjekt.Prepare();
			Konfiguration.OperationalData.MenuDeleteProjekt.Prepare();
			Konfiguration.OperationalData.MenuProjektFolder.Prepare();
            
            Konfiguration.OperationalData.Notification = new NotificationHelper(this, Resource.Drawable.notification_icon, Resource.Drawable.jacylinder64, Android.Graphics.Color.Argb(255, 0, 0, 170), "Just a simple cloud");

            // Every slot starts as an empty string, so the concatenation in LogOutput never meets
            // a null entry. The static buffer is replaced here, so each new activity starts with
            // an empty log.
            LogTextBuffer = new string[LogTextBufferSize];
            for (int i = 0; i < LogTextBufferSize; i++) { LogTextBuffer[i] = ""; }
            LogText = new TextView(context: this);
            if (LogText != null)
            {
                LogText.Id = 9001;
                LogText.Text = "";
                LogText.SetTypeface (null, TypefaceStyle.Bold);
                LogText.SetTextColor(Android.Graphics.Color.ParseColor("#FFAA00"));
				// Text height is 1.5 percent of the screen height, worked in double. For example,
				// 2000 px gives 30 px.
				LogText.SetTextSize(ComplexUnitType.Px, (float) ((double) (Konfiguration.OperationalData.ScreenHeight) / 100.0 * 1.5));
                LogTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);

                // The log text sits 5 percent down and 10 percent in. On a 1080 x 2000 screen that
                // is a top margin of 100 and a left margin of 108.
                var TopMargin = Konfiguration.OperationalData.ScreenHeight * 5 / 100;
                var LeftMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
                LogTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
            }         

            // System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
            // This is why ActivityTimerHandler posts every view change through RunOnUiThread.
            ActivityTimer = new System.Timers.Timer();
            ActivityTimer.Interval = 1000; // Set up the timer for 1 seconds
            ActivityTimer.Elapsed += new ElapsedEventHandler(ActivityTimerHandler);
            ActivityTimer.Start();

            // The ZXing scanner is bound to the application before any barcode scan is started.
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

            ServiceStatusText = new TextView(context: this);
            if (ServiceStatusText != null)
            {
                ServiceStatusText.Id = 9002;
                ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceStopped;
                ServiceStatusText.SetTypeface(null, TypefaceStyle.Bold);
                ServiceStatusText.SetTextColor(Android.Graphics.Color.ParseColor("#FFAA00"));
                // Unlike LogText, this size is computed in integer arithmetic before the cast. For
                // example 2000 * 3 / 100 gives 60, while 1999 gives 5997 / 100 = 59.
                ServiceStatusText.SetTextSize(ComplexUnitType.Px, (float)(Konfiguration.OperationalData.ScreenHeight * 3 / 100));
                ServiceStatusTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);

                // The status line starts at 60 percent of the screen height, just below the log
                // area, which ends at 50 percent.
                var TopMargin = Konfiguration.OperationalData.ScreenHeight * 60 / 100;
                var LeftMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
                ServiceStatusTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
            }

            ServiceButton = new ImageButton(context: this);
            if (ServiceButton != null)
            {
                ServiceButton.Id = 9003;
                // A tap toggles the stored ServiceEnabled setting and starts or stops the service
                // with it.
                ServiceButton.Click += (object e, EventArgs i) =>
                {
                    this.ServiceButtonPressed();
                };

                ServiceButton.SetImageResource(Resource.Drawable.ic_done_black_24dp);
                ServiceButton.Background = null;

                ServiceButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);                
                ServiceButtonLayoutParams.AddRule(LayoutRules.RightOf, ServiceStatusText.Id); 

                // The horizontal position is worked in double before truncation. For example 1080
                // / 100 * 69 = 745.2 gives 745. The top margin of 56 percent sits 4 percent above
                // the status text.
                int LeftMargin = (int)((double)Konfiguration.OperationalData.ScreenWidth / 100 * 69);
                var TopMargin = Konfiguration.OperationalData.ScreenHeight * 56 / 100;
                ServiceButtonLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);                                
            }
                        
            //Checkout
            ImageButton CheckoutButton = new ImageButton(context: this);
            // Each action button below follows the same pattern. The image button and its red
            // caption are both centred in their own RelativeLayout, so the text overlays the
            // button, and a tap and a long press run the same handler.
            TextView CheckoutText = new TextView(context: this);
			if (CheckoutButton != null && CheckoutText != null)
			{
                CheckoutButton.Click += (object e, EventArgs i) =>
                {
                    this.CheckoutClicked();
                };

                CheckoutButton.LongClick += (object e, View.LongClickEventArgs i) =>
                {
                    this.CheckoutClicked();
                };

                CheckoutButton.SetImageResource(Resource.Drawable.trans);
                CheckoutButton.Background = null;
                // Both children are centred horizontally and vertically, so the caption sits on
                // the button image whatever the image size.
                RelativeLayout.LayoutParams chko1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chko1.AddRule(LayoutRules.CenterHorizontal);
                chko1.AddRule(LayoutRules.CenterVertical);

                CheckoutText.Text = Konfiguration.OperationalData.Sprache.Button_Checkout;
                CheckoutText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams chko2 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chko2.AddRule(LayoutRules.CenterHorizontal);
                chko2.AddRule(LayoutRules.CenterVertical);

                CheckoutButtonLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
                CheckoutButtonLayout.AddView(CheckoutButton, chko1);
                CheckoutButtonLayout.AddView(CheckoutText, chko2);

                CheckoutButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                // The left column sits at 3 percent of the width (0.3 / 10). For example 1080
                // gives 32.4, truncated to 32. The top is at 70 percent, for example 1400 on a
                // 2000 px screen.
                var LeftMargin = (int)((double)Konfiguration.OperationalData.ScreenWidth * 0.3 / 10);
                var TopMargin = (int)((double)Konfiguration.OperationalData.ScreenHeight * 70 / 100);
                CheckoutButtonLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

            //Checkin
            ImageButton CheckinButton = new ImageButton(context: this);
            TextView CheckinText = new TextView(context: this);
			if (CheckinButton != null && CheckinText != null)
			{
                CheckinButton.Click += (object e, EventArgs i) =>
                {
                    this.CheckinClicked();
                };

                CheckinButton.LongClick += (object e, View.LongClickEventArgs i) =>
                {
                    this.CheckinClicked();
                };

                CheckinButton.SetImageResource(Resource.Drawable.trans);
                CheckinButton.Background = null;
                RelativeLayout.LayoutParams chki1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chki1.AddRule(LayoutRules.CenterHorizontal);
                chki1.AddRule(LayoutRules.CenterVertical);

                CheckinText.Text = Konfiguration.OperationalData.Sprache.Button_Checkin;
                CheckinText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams chki2 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chki2.AddRule(LayoutRules.CenterHorizontal);
                chki2.AddRule(LayoutRules.CenterVertical);

                CheckinButtonLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
                CheckinButtonLayout.AddView(CheckinButton, chki1);
                CheckinButtonLayout.AddView(CheckinText, chki2);                

                CheckinButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                var LeftMargin = (int)((double)Konfiguration.OperationalData.ScreenWidth * 0.3 / 10);
                // Same left column as Checkout, one row lower at 84 percent, for example 1680 on a
                // 2000 px screen.
                var TopMargin = (int)((double)Konfiguration.OperationalData.ScreenHeight * 84 / 100);
                CheckinButtonLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

            //Add
            ImageButton AddFileButton = new ImageButton(context: this);
            TextView AddFileText = new TextView(context: this);
            // The Add and Delete groups form the middle column. They are placed with
            // CenterHorizontal and a top margin only, with no left margin.
            if (AddFileButton != null && AddFileText != null)
            {
                AddFileButton.Click += (object e, EventArgs i) =>
                {
                    this.AddFileClicked();
                };

                AddFileButton.LongClick += (object e, View.LongClickEventArgs i) =>
                {
                    this.AddFileClicked();
                };

                AddFileButton.SetImageResource(Resource.Drawable.trans);
                AddFileButton.Background = null;
                RelativeLayout.LayoutParams chko1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chko1.AddRule(LayoutRules.CenterHorizontal);
                chko1.AddRule(LayoutRules.CenterVertical);

                AddFileText.Text = Konfiguration.OperationalData.Sprache.Button_Add;
                AddFileText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams chko2 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chko2.AddRule(LayoutRules.CenterHorizontal);
                chko2.AddRule(LayoutRules.CenterVertical);

                AddFileButtonLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
                AddFileButtonLayout.AddView(AddFileButton, chko1);
                AddFileButtonLayout.AddView(AddFileText, chko2);

                AddFileButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                AddFileButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                // Top row of the middle column, at 70 percent of the height.
                var TopMargin = (int)((double)Konfiguration.OperationalData.ScreenHeight * 70 / 100);
                AddFileButtonLayoutParams.SetMargins(0, TopMargin, 0, 0);
            }

            //Delete
            ImageButton DeleteFileButton = new ImageButton(context: this);
            TextView DeleteFileText = new TextView(context: this);
            if (DeleteFileButton != null && DeleteFileText != null)
            {
                DeleteFileButton.Click += (object e, EventArgs i) =>
                {
                    this.DeleteFileClicked();
                };

                DeleteFileButton.LongClick += (object e, View.LongClickEventArgs i) =>
                {
                    this.DeleteFileClicked();
                };

                DeleteFileButton.SetImageResource(Resource.Drawable.trans);
                DeleteFileButton.Background = null;
                RelativeLayout.LayoutParams chki1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chki1.AddRule(LayoutRules.CenterHorizontal);
                chki1.AddRule(LayoutRules.CenterVertical);

                DeleteFileText.Text = Konfiguration.OperationalData.Sprache.Button_Delete;
                DeleteFileText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams chki2 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                chki2.AddRule(LayoutRules.CenterHorizontal);
                chki2.AddRule(LayoutRules.CenterVertical);

                DeleteFileButtonLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
                DeleteFileButtonLayout.AddView(DeleteFileButton, chki1);
                DeleteFileButtonLayout.AddView(DeleteFileText, chki2);

                DeleteFileButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                DeleteFileButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                // Bottom row of the middle column, at 84 percent, lined up with Checkin.
                var TopMargin = (int)((double)Konfiguration.OperationalData.ScreenHeight * 84 / 100);
                DeleteFileButtonLayoutParams.SetMargins(0, TopMargin, 0, 0);
            }

            //Menu
            ImageButton MenuButton = new ImageButton(context: this);
            TextView MenuText = new TextView(context: this);
			if (MenuButton != null && MenuText != null)
			{
                // IDs 9005 and 9006 give the menu button and its caption fixed identities.
                MenuButton.Id = 9005;
                MenuButton.Click += (object e, EventArgs i) =>
                {
                    this.MenuClicked();
                };

                MenuButton.LongClick += (object e, View.LongClickEventArgs i) =>
                {
                    this.MenuClicked();
                };

                MenuButton.SetImageResource(Resource.Drawable.trans);
                MenuButton.Background = null;
                RelativeLayout.LayoutParams mnu1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                mnu1.AddRule(LayoutRules.CenterHorizontal);
                mnu1.AddRule(LayoutRules.CenterVertical);

                MenuText.Id = 9006;
                MenuText.Text = Konfiguration.OperationalData.Sprache.Button_Menu;
                MenuText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams mnu2 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                mnu2.AddRule(LayoutRules.CenterHorizontal);
                mnu2.AddRule(LayoutRules.CenterVertical);

                MenuButtonLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
                MenuButtonLayout.AddView(MenuButton, mnu1);
                MenuButtonLayout.AddView(MenuText, mnu2);

                MenuButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                // The right column starts at 65 percent of the width, for example 702 on a 1080 px
                // screen. Menu takes the 70 percent row.
                var LeftMargin = (int)((double)Konfiguration.OperationalData.ScreenWidth * 6.5 / 10);
                var TopMargin = (int)((double)Konfiguration.OperationalData.ScreenHeight * 70 / 100);
                MenuButtonLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

            //Help
            ImageButton HelpButton = new ImageButton(context: this);
            TextView HelpText = new TextView(context: this);
			if (HelpButton != null && HelpText != null)
			{
                HelpButton.Click += (object e, EventArgs i) =>
                {
                    this.HelpClicked();
                };

                HelpButton.LongClick += (object e, View.LongClickEventArgs i) =>
                {
                    this.HelpClicked();
                };

                HelpButton.SetImageResource(Resource.Drawable.trans);
                HelpButton.Background = null;
                RelativeLayout.LayoutParams hlp1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                hlp1.AddRule(LayoutRules.CenterHorizontal);
                hlp1.AddRule(LayoutRules.CenterVertical);

                HelpText.Text = Konfiguration.OperationalData.Sprache.Button_Help;
                HelpText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams hlp2 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                hlp2.AddRule(LayoutRules.CenterHorizontal);
                hlp2.AddRule(LayoutRules.CenterVertical);

                HelpButtonLayout = new RelativeLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) };
                HelpButtonLayout.AddView(HelpButton, hlp1);
                HelpButtonLayout.AddView(HelpText, hlp2);

                HelpButtonLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                // Help shares the right column with Menu and sits in the 84 percent row.
                var LeftMargin = (int)((double)Konfiguration.OperationalData.ScreenWidth * 6.5 / 10);
                var TopMargin = (int)((double)Konfiguration.OperationalData.ScreenHeight * 84 / 100);
                HelpButtonLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

            // Permissions are checked a second time here. The boot, package-replaced and screen-on
            // receiver is registered only when they are all held. When a permission is missing,
            // nothing is registered and the dialog flow in GetPermissions starts instead.
            if (Konfiguration.CheckPermissions(this))
            {
                Konfiguration.CheckAdditionalRequests();

                // The receiver is registered at runtime with this activity as its context. Android
                // delivers ACTION_SCREEN_ON only to receivers registered this way.
                BroadcastReceiver Receiver = new JASCReceiver();
                IntentFilter ReceiverFilter = new IntentFilter();
                ReceiverFilter.AddAction(Intent.ActionBootCompleted);
                ReceiverFilter.AddAction(Intent.ActionMyPackageReplaced);
                ReceiverFilter.AddAction(Intent.ActionScreenOn);
                RegisterReceiver(Receiver, ReceiverFilter);

                // ShowMain(false) only builds the screen. Starting the service is left to
                // OnResume, which Android calls after OnCreate.
                this.ShowMain(false);
            }
            else { GetPermissions(); }
        }

		/// <summary>
		/// Clears the shared containers and shows the empty root with its background. It then opens
		/// a dialog whose only button starts the permission chain. The dialog has no negative
		/// button.
		/// </summary>
		private void GetPermissions()
        {
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
            Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
			Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();
			SetContentView (Konfiguration.OperationalData.pRootLayout);
			Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.jacMenu);

			Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
			alert.SetTitle(Konfiguration.OperationalData.Sprache.Common_GetPermission);
			alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) => 
			{
				Konfiguration.OperationalData.pMainActivity.GetPermissionCallback ();
			});
			alert.Show();
		}

		/// <summary>
		/// Checks the permissions in a fixed order. It requests only the first one missing and
		/// returns at once. OnRequestPermissionsResult calls back in after each grant, so every
		/// grant moves the chain one step forward. For example, with the boot and internet
		/// permissions held but read storage missing, it requests code 3 and stops. Only when
		/// nothing is missing does it fall through and load the data.
		/// </summary>
		private void GetPermissionCallback()
		{
            if (ContextCompat.CheckSelfPermission(Konfiguration.OperationalData.pMainActivity, Android.Manifest.Permission.ReceiveBootCompleted) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Konfiguration.OperationalData.pMainActivity, new string[] { Android.Manifest.Permission.ReceiveBootCompleted }, PermissionRequest_ReceiveBootComplete);
                return;
            }
            if (ContextCompat.CheckSelfPermission(Konfiguration.OperationalData.pMainActivity, Android.Manifest.Permission.Internet) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Konfiguration.OperationalData.pMainActivity, new string[] { Android.Manifest.Permission.Internet }, PermissionRequest_Internet);
                return;
            }
            if (ContextCompat.CheckSelfPermission(Konfiguration.OperationalData.pMainActivity, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Konfiguration.OperationalData.pMainActivity, new string[] { Android.Manifest.Permission.ReadExternalStorage }, PermissionRequest_ReadExternalStorage);
                return;
            }
            if (ContextCompat.CheckSelfPermission(Konfiguration.OperationalData.pMainActivity, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Konfiguration.OperationalData.pMainActivity, new string[] { Android.Manifest.Permission.WriteExternalStorage }, PermissionRequest_WriteExternalStorage);
                return;
            }
            if (ContextCompat.CheckSelfPermission(Konfiguration.OperationalData.pMainActivity, Android.Manifest.Permission.RequestIgnoreBatteryOptimizations) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Konfiguration.OperationalData.pMainActivity, new string[] { Android.Manifest.Permission.RequestIgnoreBatteryOptimizations }, PermissionRequest_IgnoreBattOptimization);
                return;
            }
            if (ContextCompat.CheckSelfPermission(Konfiguration.OperationalData.pMainActivity, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Konfiguration.OperationalData.pMainActivity, new string[] { Android.Manifest.Permission.Camera }, PermissionRequest_Camera);
                return;
            }
            // The foreground-service permission is only requested on API 28 (P) and later. On
            // older versions the chain ends after the camera permission.
            if ((Build.VERSION.SdkInt >= BuildVersionCodes.P) && ContextCompat.CheckSelfPermission(Konfiguration.OperationalData.pMainActivity, Android.Manifest.Permission.ForegroundService) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Konfiguration.OperationalData.pMainActivity, new string[] { Android.Manifest.Permission.ForegroundService }, PermissionRequest_ForegroundService);
                return;
            }
                        
            // Same load sequence as in OnCreate once permissions are held. It builds the paths,
            // restores saved data and shows the main screen without starting the service.
            Konfiguration.SetPath(this.ApplicationContext);
            Konfiguration.GeneratePath();
            Konfiguration.RestoreData();
            ShowMain(false);
        }

		/// <summary>
		/// Routes each permission result back into the chain. A grant for any code but the last
		/// calls GetPermissionCallback, which checks all permissions again and requests the next
		/// one missing. A refusal sets PermissionError, and the app closes. A request code not
		/// listed here does neither.
		/// </summary>
		public override void OnRequestPermissionsResult (Int32 requestCode, String [] permissions, [GeneratedEnum] Permission [] grantResults)
		{
			base.OnRequestPermissionsResult (requestCode, permissions, grantResults);
			bool PermissionError = false;

			if (requestCode == PermissionRequest_ReceiveBootComplete)
            {
                // Only the first result is read, since each request asks for exactly one
                // permission. An empty result array, as when the request is cancelled, counts as a
                // refusal.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GetPermissionCallback();
                }
                else { PermissionError = true; }
            }
			else if (requestCode == PermissionRequest_Internet)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GetPermissionCallback();
                }
                else { PermissionError = true; }
            }
			else if (requestCode == PermissionRequest_ReadExternalStorage)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GetPermissionCallback();
                }
                else { PermissionError = true; }
            }
			else if (requestCode == PermissionRequest_WriteExternalStorage)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GetPermissionCallback();
                }
                else { PermissionError = true; }
            }
			else if (requestCode == PermissionRequest_IgnoreBattOptimization)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GetPermissionCallback();
                }
                else { PermissionError = true; }
            }
            else if (requestCode == PermissionRequest_Camera)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GetPermissionCallback();
                }
                else { PermissionError = true; }
            }
            else if (requestCode == PermissionRequest_ForegroundService)
            {
                // The foreground-service permission is the last link in the chain, so its grant
                // loads the data and shows the main screen directly, without calling
                // GetPermissionCallback.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    Konfiguration.SetPath(this.ApplicationContext);
                    Konfiguration.GeneratePath();
                    Konfiguration.RestoreData();
                    ShowMain(false);
                }
                else { PermissionError = true; }
            }
                          
            if (PermissionError)
			{
                // FinishAffinity closes this activity and the ones below it in the same task.
                FinishAffinity();
			}
		}

		
		/// <summary>
		/// Runs every time the activity comes to the front, including right after OnCreate. While
		/// QRScannerActive is set, the whole block is skipped, so returning from the scanner leaves
		/// the current screen and the service state as they were.
		/// </summary>
		protected override void OnResume()
        {
            base.OnResume();

            if (!Konfiguration.OperationalData.QRScannerActive)
            {
                // Re-registers this instance as the shared activity and turns on-screen logging
                // back on, after OnDestroy of a former instance may have cleared both.
                Konfiguration.OperationalData.pMainActivity = this;
                this.RequestedOrientation = ScreenOrientation.Portrait;
                Konfiguration.OperationalData.LogAvailable = true;

                // Only screens that report themselves as not prepared are prepared again.
                // MenuAllgemein also gets its values set, as in OnCreate.
                if (!Konfiguration.OperationalData.Menu.IsPrepared()) { Konfiguration.OperationalData.Menu.Prepare(); }
			    if (!Konfiguration.OperationalData.MenuAllgemein.IsPrepared()) { Konfiguration.OperationalData.MenuAllgemein.Prepare(); Konfiguration.OperationalData.MenuAllgemein.SetValues(); }
			    if (!Konfiguration.OperationalData.MenuProjekte.IsPrepared()) { Konfiguration.OperationalData.MenuProjekte.Prepare(); }
			    if (!Konfiguration.OperationalData.MenuEditProjekt.IsPrepared()) { Konfiguration.OperationalData.MenuEditProjekt.Prepare(); }
			    if (!Konfiguration.OperationalData.MenuDeleteProjekt.IsPrepared()) { Konfiguration.OperationalData.MenuDeleteProjekt.Prepare(); }
			    if (!Konfiguration.OperationalData.MenuProjektFolder.IsPrepared()) { Konfiguration.OperationalData.MenuProjektFolder.Prepare(); }

                Konfiguration.CheckAdditionalRequests();
                // The service auto-starts only on the main screen, when the configuration and
                // project are valid and the service is enabled. MainActivityBlockStartService holds
                // this back while an outside request, such as battery optimization, is open.
                // OnActivityResult clears it.
                if (Konfiguration.OperationalData.MenuSeite == 0 && Konfiguration.IsKonfigValid() && Konfiguration.IsProjectValid() && Konfiguration.KonfigData.ServiceEnabled && !Konfiguration.OperationalData.MainActivityBlockStartService) { this.StartService(); }
            }
        }

		/// <summary>
		/// Clears BlockWorkManager whenever the activity leaves the foreground, whether or not
		/// StopService had set it.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();

            Konfiguration.OperationalData.BlockWorkManager = false;
        }

        /// <summary>
        /// LogAvailable is turned off and pMainActivity is cleared, so LogOutput stops posting to
        /// views of this instance. The timer is stopped before it is disposed.
        /// </summary>
        protected override void OnDestroy()
        {
            Konfiguration.OperationalData.LogAvailable = false;
            ActivityTimer.Stop();
            ActivityTimer.Dispose();
            Konfiguration.OperationalData.BlockWorkManager = false;
            Konfiguration.OperationalData.pMainActivity = null;
            base.OnDestroy();
            
        }

        /// <summary>
        /// Called once a second on a timer thread. While the service is stopped, each tick flips
        /// the visibility of the status text, giving one second shown and one second hidden. While
        /// it is running, the text is forced visible, which ends a blink that stopped in the hidden
        /// phase.
        /// </summary>
        private void ActivityTimerHandler(object sender, ElapsedEventArgs e)
        {
            if (ServiceGestoppt)
            {
                RunOnUiThread(() => {
                    if (ServiceGestopptVisible) { ServiceStatusText.Visibility = ViewStates.Invisible; } 
                    else { ServiceStatusText.Visibility = ViewStates.Visible; }
                    ServiceGestopptVisible = !ServiceGestopptVisible;
                });
            }
            else
            {
                RunOnUiThread(() => {
                    ServiceStatusText.Visibility = ViewStates.Visible;                    
                });
            }
        }

		/// <summary>
		/// MenuSeite tells which screen is on display. 0 is the main screen and gets the default
		/// back behaviour. Values 1 to 8 pass back to the cancel or back action of that screen. Any
		/// other value makes back do nothing.
		/// </summary>
		public override void OnBackPressed()
		{
			switch (Konfiguration.OperationalData.MenuSeite)
			{
				case 0:
					base.OnBackPressed();
					break;
				case 1:
					Konfiguration.OperationalData.Menu.ButtonZurueckClicked();
					break;
				case 2:
					Konfiguration.OperationalData.MenuAllgemein.ButtonCancelClicked();
					break;
				case 3:
					Konfiguration.OperationalData.MenuProjekte.ButtonBackClicked();
					break;
				case 4:
					Konfiguration.OperationalData.MenuEditProjekt.ButtonCancelClicked();
					break;
				case 5:
					Konfiguration.OperationalData.MenuDeleteProjekt.ButtonCancelClicked();
					break;
				case 6:
					Konfiguration.OperationalData.MenuProjektFolder.ButtonCancelClicked();
					break;
				case 7: //Checkout
					Konfiguration.OperationalData.Checkout.ButtonZurueckClicked();
					break;
				case 8: // FolderSelection
					Konfiguration.OperationalData.FolderSelection.ButtonZurueckClicked();
					break;
			}
		}

        /// <summary>
        /// Does nothing while ServiceAktiv is already true, so repeated calls from OnResume,
        /// ShowMain and the toggle button start WorkManager only once. The flag is set before the
        /// work starts.
        /// </summary>
        public void StartService()
        {
            Konfiguration.OperationalData.context = this;

            if (!Konfiguration.OperationalData.ServiceAktiv)
            {
                Konfiguration.OperationalData.ServiceAktiv = true;
                // File.Delete raises no error when the file is missing. StartWorkManager runs only
                // after BlockWorkManager is cleared, since StopService may have left it set.
                File.Delete(Konfiguration.OperationalData.StorageDirectoryPath + "Running.bin");
                Konfiguration.OperationalData.BlockWorkManager = false;
                Konfiguration.StartWorkManager(this);

                // When called on the UI thread, as from OnResume or the toggle button,
                // RunOnUiThread runs the update at once. From another thread it is queued.
                if (this.ServiceStatusText != null && this.ServiceButton != null) { RunOnUiThread(() => {
                    this.ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceRunning;
                    ServiceGestoppt = false;
                    this.ServiceStatusText.Visibility = ViewStates.Visible;
                    this.ServiceButton.SetImageResource(Resource.Drawable.ic_done_black_24dp);
                }); }
                               
                LogOutput(Konfiguration.OperationalData.Sprache.Common_ServiceStarted, true);
                // Adds an extra on-screen note when the battery is below
                // PeriodicWorkManager.MinBatteryLevel. This line is not written to the log file.
                if (Konfiguration.GetBatteryLevel(this) < PeriodicWorkManager.MinBatteryLevel) { LogOutput(Konfiguration.OperationalData.Sprache.Common_NoSyncBelow30Percent, false); }
            }
        }

        /// <summary>
        /// Stops the worker by setting TerminateNetwork and BlockWorkManager, then polls every 100
        /// ms until WorkManagerRunning reads false. The loop has no timeout. The do-while always
        /// sleeps at least once, so even an idle worker costs 100 ms. The calling thread, often the
        /// UI thread, stays blocked for the whole wait.
        /// </summary>
        public void StopService(bool silent)
        {
            if (Konfiguration.OperationalData.ServiceAktiv)
            {
                Konfiguration.OperationalData.TerminateNetwork = true;
                Konfiguration.OperationalData.BlockWorkManager = true;

                RunOnUiThread(() => {
                    ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_PleaseWait;
                });                                

                do
                {
                    System.Threading.Thread.Sleep(100);
                } while (Konfiguration.OperationalData.WorkManagerRunning);

                RunOnUiThread(() => {
                    ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceStopped;
                });

                // TerminateNetwork is cleared only after the worker has stopped, so the next run
                // does not stop at once. BlockWorkManager stays set until StartService, OnPause or
                // OnDestroy clears it.
                Konfiguration.OperationalData.TerminateNetwork = false;
                Konfiguration.OperationalData.ServiceAktiv = false;                

                RunOnUiThread(() => {
                    this.ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceStopped;
                    ServiceGestoppt = true;
                    this.ServiceButton.SetImageResource(Resource.Drawable.ic_do_not_disturb_on_black_24dp);
                });

                // silent suppresses only the log line. The status text and button icon are updated
                // either way.
                if (!silent) { LogOutput(Konfiguration.OperationalData.Sprache.Common_ServiceStopped, true); }
            }
        }

        /// <summary>
        /// Shows the main screen only when both the configuration and the project are valid.
        /// Otherwise it stops the service and opens the menu, so the user can fix the settings
        /// first. MenuSeite is reset to 0 in both cases.
        /// </summary>
        public void ShowMain(bool ServiceStart)
        {
            Konfiguration.OperationalData.MenuSeite = 0;
            if (Konfiguration.IsKonfigValid() && Konfiguration.IsProjectValid())
            {
                Konfiguration.OperationalData.pMainActivity.SetContentView (Resource.Layout.loghandling);
                Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
                // ShowMain runs many times with the same view objects. A view that still has a
                // parent cannot be added again, so every container is emptied before the views go
                // back in.
                Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
                Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();
                LogLayout.RemoveAllViews();

                LogLayout.AddView(LogText, LogTextParams);
                Konfiguration.OperationalData.pRootLayout.AddView(LogLayout);

                Konfiguration.OperationalData.pRootLayout.AddView(ServiceStatusText, ServiceStatusTextParams);
                Konfiguration.OperationalData.pButtonLayout.AddView(ServiceButton, ServiceButtonLayoutParams);

                // The status text, blink flag and button icon are set from ServiceAktiv, the
                // actual running state, not from the stored ServiceEnabled setting.
                if (Konfiguration.OperationalData.ServiceAktiv)
                {
                    ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceRunning;
                    ServiceStatusText.Visibility = ViewStates.Visible;
                    ServiceGestoppt = false;
                    ServiceButton.SetImageResource(Resource.Drawable.ic_done_black_24dp);
                }
                else
                {
                    ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceStopped;
                    ServiceGestoppt = true;
                    ServiceButton.SetImageResource(Resource.Drawable.ic_do_not_disturb_on_black_24dp);
                }

                // The Checkout, Checkin, Add and Delete buttons are shown only on API 30 (R) and
                // later. Menu and Help appear on every version.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    Konfiguration.OperationalData.pButtonLayout.AddView(CheckoutButtonLayout, CheckoutButtonLayoutParams);
                    Konfiguration.OperationalData.pButtonLayout.AddView(CheckinButtonLayout, CheckinButtonLayoutParams);
                    Konfiguration.OperationalData.pButtonLayout.AddView(AddFileButtonLayout, AddFileButtonLayoutParams);
                    Konfiguration.OperationalData.pButtonLayout.AddView(DeleteFileButtonLayout, DeleteFileButtonLayoutParams);
                } 
			    Konfiguration.OperationalData.pButtonLayout.AddView(MenuButtonLayout, MenuButtonLayoutParams);
			    Konfiguration.OperationalData.pButtonLayout.AddView(HelpButtonLayout, HelpButtonLayoutParams);

			    // The button container is added as the last child, so it is drawn above the log
			    // and the status text.
			    Konfiguration.OperationalData.pRootLayout.AddView(Konfiguration.OperationalData.pButtonLayout);
			    SetContentView (Konfiguration.OperationalData.pRootLayout);
			    Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.jacMenu);
			    // A start happens only when the caller asks for it and the stored setting has the
			    // service enabled.
			    if (ServiceStart)
                {
                    if (Konfiguration.IsKonfigValid() && Konfiguration.IsProjectValid())
                    {
                        if (Konfiguration.KonfigData.ServiceEnabled)
                        {
                            StartService();
                        }
                    }
                }
            }
            else
            {
                // This branch calls StopService(false). It logs only if the service was running,
                // because StopService does nothing otherwise.
                Konfiguration.CheckAdditionalRequests();
                this.StopService(false);
                Konfiguration.OperationalData.Menu.Show();
            }
        }

        /// <summary>
        /// Static so any thread can log without an instance. The screen part runs only while
        /// logging is on and a live activity with LogText exists. The file part is independent and
        /// runs whenever LogFileEnabled is true.
        /// </summary>
        public static void LogOutput(string Text, bool LogFileEnabled)
        {
            // Waits until no other LogOutput call holds the flag, then takes it in the same atomic
            // step. The flag is cleared at the end of this method, including after a failed file
            // write, because the catch below swallows the exception.
            while (System.Threading.Interlocked.CompareExchange(ref Konfiguration.OperationalData.LogOutputAktiv, true, false)) { System.Threading.Thread.Yield(); }

            DateTime DT = System.DateTime.Now.ToLocalTime();
            // The screen line carries the time only. For example 9:05:03 becomes "[09:05:03] - "
            // followed by the text.
            string OutputText = string.Format("[{0:d2}:{1:d2}:{2:d2}] - ", DT.Hour, DT.Minute, DT.Second) + Text;
            
			if (Konfiguration.OperationalData.LogAvailable && Konfiguration.OperationalData.pMainActivity != null && Konfiguration.OperationalData.pMainActivity.LogText != null)
			{
				// The buffer is changed only inside this UI-thread action, which runs after the
				// flag below has been cleared. The UI thread runs posted actions one at a time and
				// in order, so the lines still arrive in order.
				Konfiguration.OperationalData.pMainActivity.RunOnUiThread(() =>
				{
					// Shifts every line one slot toward the end, working from the back, so no
					// entry is overwritten before it is copied. Buffer[29] takes buffer[28], and
					// so on down to buffer[1] taking buffer[0]. The oldest line drops out and slot
					// 0 is free for the new one.
					for (int i = 0; i < LogTextBufferSize - 1; i++)
					{
						LogTextBuffer[LogTextBufferSize - i - 1] = LogTextBuffer[LogTextBufferSize - i - 2];
					}
					LogTextBuffer[0] = OutputText;

					// The whole view is rebuilt from all 30 slots, newest first. Each slot ends
					// with a newline, including the empty ones.
					Konfiguration.OperationalData.pMainActivity.LogText.Text = "";
					for (int i = 0; i < LogTextBufferSize; i++)
					{
                        Konfiguration.OperationalData.pMainActivity.LogText.Text = Konfiguration.OperationalData.pMainActivity.LogText.Text + LogTextBuffer[i] + "\n";
                    }
				});
			}

			if (LogFileEnabled)
			{
				// One file per calendar month, named with a four-digit year, an underscore and a
				// two-digit month. Every call in the same month appends to the same file.
				string LogFilePath = Konfiguration.OperationalData.StorageDirectoryLogs + "/" + string.Format("{0:d4}_{1:d2}.log", DT.Year, DT.Month);

				try
				{
					using System.IO.StreamWriter printWriter = new System.IO.StreamWriter(LogFilePath, true);
                    if (printWriter != null)
                    {
                        // Unlike the screen line, each file line carries the full day, month and
                        // year before the time.
                        string OutputBuffer = string.Format("[{0:d2}.{1:d2}.{2:d4}-{3:d2}:{4:d2}:{5:d2}] - ", DT.Day, DT.Month, DT.Year, DT.Hour, DT.Minute, DT.Second) + Text;
                        printWriter.WriteLine(OutputBuffer);
                        printWriter.Close();
                    }
				}
				catch (System.Exception ex)
				{
                    ex.ToString();
				}
			}
            // Clearing the flag lets the next caller waiting in the loop at the top go ahead.
            Konfiguration.OperationalData.LogOutputAktiv = false;
        }

        /// <summary>
        /// Decides by the stored ServiceEnabled setting, not by ServiceAktiv. The action is carried
        /// out first and the new setting saved after it. Enabling works even though ServiceEnabled
        /// is still false at that moment, because StartService does not check it. Afterward the UI
        /// thread pauses for 500 ms before returning.
        /// </summary>
        private void ServiceButtonPressed()
        {            
            if (Konfiguration.KonfigData.ServiceEnabled)
            {
                this.StopService(false);
                Konfiguration.KonfigData.ServiceEnabled = false;
                Konfiguration.SaveData();
                this.ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceStopped;
                ServiceGestoppt = true;
                this.ServiceButton.SetImageResource(Resource.Drawable.ic_do_not_disturb_on_black_24dp);
            }
            else
            {
                this.StartService();
                Konfiguration.KonfigData.ServiceEnabled = true;
                Konfiguration.SaveData();
                this.ServiceStatusText.Text = Konfiguration.OperationalData.Sprache.Common_ServiceRunning;
                this.ServiceStatusText.Visibility = ViewStates.Visible;
                ServiceGestoppt = false;
                this.ServiceButton.SetImageResource(Resource.Drawable.ic_done_black_24dp);
            }            
            System.Threading.Thread.Sleep(500);
        }
				
		/// <summary>
		/// Prepares any menu screen not yet prepared, the same way OnResume does. It stops the
		/// service before the menu is shown, waiting for a running worker to finish.
		/// </summary>
		private void MenuClicked()
		{
			if (!Konfiguration.OperationalData.Menu.IsPrepared()) { Konfiguration.OperationalData.Menu.Prepare(); }
			if (!Konfiguration.OperationalData.MenuAllgemein.IsPrepared()) { Konfiguration.OperationalData.MenuAllgemein.Prepare(); Konfiguration.OperationalData.MenuAllgemein.SetValues(); }
			if (!Konfiguration.OperationalData.MenuProjekte.IsPrepared()) { Konfiguration.OperationalData.MenuProjekte.Prepare(); }
			if (!Konfiguration.OperationalData.MenuEditProjekt.IsPrepared()) { Konfiguration.OperationalData.MenuEditProjekt.Prepare(); }
			if (!Konfiguration.OperationalData.MenuDeleteProjekt.IsPrepared()) { Konfiguration.OperationalData.MenuDeleteProjekt.Prepare(); }
			if (!Konfiguration.OperationalData.MenuProjektFolder.IsPrepared()) { Konfiguration.OperationalData.MenuProjektFolder.Prepare(); }
			this.StopService(false);
			Konfiguration.OperationalData.Menu.Show();
		}

		/// <summary>
		/// Picks the German or the English manual by SystemSprache and hands the link to the system
		/// with ACTION_VIEW, so an installed browser or PDF viewer opens it.
		/// </summary>
		private void HelpClicked()
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("");

            if (Konfiguration.OperationalData.SystemSprache == (int)SystemSprachen.Deutsch)
            {
                uri = Android.Net.Uri.Parse("https://www.manuals.example/download/manual/Bedienungsanleitung_JASC-RasPi.pdf");
            }
            else
            {
                uri = Android.Net.Uri.Parse("https://www.manuals.example/download/manual/Manual_JASC-RasPi.pdf");
            }

            if (uri != null)
            {
                Intent pdfintent  = new Intent(Intent.ActionView, uri);
                if (pdfintent != null)
                {
                    StartActivity(pdfintent);
                }
			}
		}
		
		/// <summary>
		/// Checkout, Checkin, Add and Delete all open the shared Checkout screen, differing only in
		/// the mode passed to Show: 0 checkout, 1 checkin, 2 add, 3 delete. Each first prepares the
		/// screen if needed and stops the service. StopService returns only after
		/// WorkManagerRunning is false.
		/// </summary>
		private void CheckoutClicked()
		{
			if (!Konfiguration.OperationalData.Checkout.IsPrepared()) { Konfiguration.OperationalData.Checkout.Prepare(); }
			this.StopService(false);
			Konfiguration.OperationalData.Checkout.Show(0);
		}

		private void CheckinClicked()
		{
			if (!Konfiguration.OperationalData.Checkout.IsPrepared()) { Konfiguration.OperationalData.Checkout.Prepare(); }
			this.StopService(false);
			Konfiguration.OperationalData.Checkout.Show(1);
		}

        private void AddFileClicked()
        {
            if (!Konfiguration.OperationalData.Checkout.IsPrepared()) { Konfiguration.OperationalData.Checkout.Prepare(); }
            this.StopService(false);
            Konfiguration.OperationalData.Checkout.Show(2);
        }

        private void DeleteFileClicked()
        {
            if (!Konfiguration.OperationalData.Checkout.IsPrepared()) { Konfiguration.OperationalData.Checkout.Prepare(); }
            this.StopService(false);
            Konfiguration.OperationalData.Checkout.Show(3);
        }

        /// <summary>
        /// When the user comes back from another activity, Android delivers this result before
        /// OnResume. Clearing MainActivityBlockStartService at the end lets the OnResume that
        /// follows start the service again, whatever the request code or result.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            // Request code 0 is read as the battery-optimization request. Only an Ok result stores
            // BatterieOptimasationRequest, saves it and runs CheckAdditionalRequests again.
            if (requestCode == 0)
            {
                if (resultCode == Android.App.Result.Ok)
                {
                    Konfiguration.KonfigData.BatterieOptimasationRequest = true;
                    Konfiguration.SaveData();
                    Konfiguration.CheckAdditionalRequests();
                }
            }
            else if (requestCode == CMenuEditProjekt.RequestCodeSearchFolder && resultCode == Android.App.Result.Ok)
            {
                // With an Ok result, the path part of the returned folder URI becomes the root
                // path in the project editor.
                Konfiguration.OperationalData.MenuEditProjekt.SetRootpath(data.Data.Path);
            }
            Konfiguration.OperationalData.MainActivityBlockStartService = false;
        }
    }
}
