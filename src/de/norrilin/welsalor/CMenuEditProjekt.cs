/*
 * Shows and handles the screen for adding or editing one project entry: project name, user name,
 * password and a root folder, plus Ping, Save and Cancel buttons. Prepare builds every view once,
 * sized and placed as percentages of the screen size. Show then attaches those views to the shared
 * root and button layouts, fills them from the project slot given by its index, and starts a
 * one-second timer that blinks the error and ping-result texts. Ping trims the fields and runs a
 * login test on a thread-pool thread, posting the outcome back to the UI thread. Save trims and
 * validates the fields, checks write access and name uniqueness, writes the slot and the password,
 * and returns to the project list; Cancel returns without writing. Prepare must run before Show,
 * and Save or Cancel stop the timer that Show started.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Java.Text;
using Java.Util;
using Android.Util;
using System.Timers;
using System.Threading;
using Android.Runtime;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Although declared as an Android Activity, every view here is created with and shown in the
    /// main activity held in Konfiguration.OperationalData. This object keeps the views, their
    /// layout parameters and the editing state between Prepare, Show and the button handlers.
    /// </summary>
    [Activity(Label = "CMenueditProjekt")]
    public class CMenuEditProjekt : Activity
    {
        /// <summary>
        /// Slot in Konfiguration.KonfigData.Projekt and SecretData.UserPasswort that this screen
        /// reads and writes.
        /// </summary>
        private int Projektindex;

        /// <summary>
        /// Request code of the folder chooser, answered in MainActivity.OnActivityResult
        /// </summary>
        public const int RequestCodeSearchFolder = 1;
        /// <summary>
        /// True when Show was called to add a project: the fields start empty, and a successful
        /// save increments NumberProjects before writing the slot.
        /// </summary>
        private bool AddingNewProject;
        /// <summary>
        /// Each view below is paired with the LayoutParams built for it in Prepare. Show adds each
        /// view with its pair, so both must be set before Show runs.
        /// </summary>
        private TextView pUeberschriftText;
        private RelativeLayout.LayoutParams UeberschriftEnableTextParams;
        private TextView pProjektnameText;
        private RelativeLayout.LayoutParams ProjektnameTextParams;
        private EditText pEditProjektname;
        private RelativeLayout.LayoutParams ProjektnameEditLayoutParams;
        private TextView pUsernameText;
        private RelativeLayout.LayoutParams UsernameTextParams;
        private EditText pEditUsername;
        private RelativeLayout.LayoutParams UsernameEditLayoutParams;
        private TextView pPasswortText;
        private RelativeLayout.LayoutParams PasswortTextParams;
        private EditText pEditPasswort;
        private RelativeLayout.LayoutParams PasswortEditLayoutParams;
        private TextView pRootpathText;
        private RelativeLayout.LayoutParams RootpathTextParams;
        private EditText pEditRootpath;
        private RelativeLayout.LayoutParams RootpathEditLayoutParams;
        private TextView pFehlerText;
        private RelativeLayout.LayoutParams FehlerTextParams;
        private ImageButton pSearchFolderButton;
        private RelativeLayout.LayoutParams SearchFolderButtonLayoutParams;
        private RelativeLayout PingButtonLayout;
        private RelativeLayout.LayoutParams PingButtonLayoutParams;
        private TextView PingErgebnisText;
        private RelativeLayout.LayoutParams PingErgebnisTextParams;
        private RelativeLayout SaveButtonLayout;
        private RelativeLayout.LayoutParams SaveButtonLayoutParams;
        private RelativeLayout CancelButtonLayout;
        private RelativeLayout.LayoutParams CancelButtonLayoutParams;
        /// <summary>
        /// Created anew by every Show, and stopped and disposed by Save and Cancel; null until the
        /// first Show.
        /// </summary>
        private System.Timers.Timer MenuEditTimer = null;
        /// <summary>
        /// Flipped on each timer tick; true means the error and ping-result texts are currently
        /// shown and will be hidden on the next tick.
        /// </summary>
        private bool FehlertextVisible = false;

        public CMenuEditProjekt()
        {
        }

        /// <summary>
        /// Builds all views of the screen once and keeps them in fields so Show can reattach them.
        /// Sizes and positions are integer percentages of ScreenHeight and ScreenWidth: with a
        /// height of 1920, the title text is 1920*4/100 = 76 px and the labels 1920*2/100 = 38 px.
        /// The views take pMainActivity as their context. Nothing is added to a layout here.
        /// </summary>
        public void Prepare()
        {
            pUeberschriftText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pUeberschriftText != null)
            {
                pUeberschriftText.Id = 9301;
                pUeberschriftText.Text = Konfiguration.OperationalData.Sprache.Menu_EditProjekt;
                pUeberschriftText.SetTypeface(null, TypefaceStyle.Bold);
                pUeberschriftText.SetTextColor(Color.ParseColor("#ffaa00"));
                pUeberschriftText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 4 / 100);
                UeberschriftEnableTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                UeberschriftEnableTextParams.AddRule(LayoutRules.CenterHorizontal);
                int Margin = Konfiguration.OperationalData.ScreenHeight * 3 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
                UeberschriftEnableTextParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
            }

            pProjektnameText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pProjektnameText != null)
            {
                pProjektnameText.Id = 9302;
                pProjektnameText.Text = Konfiguration.OperationalData.Sprache.Menu_Projektname;
                pProjektnameText.SetTypeface(null, TypefaceStyle.Bold);
                pProjektnameText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
                pProjektnameText.SetTextColor(Color.ParseColor("#ffaa00"));
                ProjektnameTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Labels sit 5% of the width from the left and their edit fields at 50%. Label
                // rows are 10% of the height apart (15, 25, 35, 45%), and each edit field starts
                // 2% higher than its label (13, 23, 33, 43%).
                int Margin = Konfiguration.OperationalData.ScreenHeight * 15 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
                ProjektnameTextParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
            }

            pEditProjektname = new EditText(Konfiguration.OperationalData.pMainActivity);
            if (pEditProjektname != null)
            {
                pEditProjektname.Id = 9303;
                pEditProjektname.Gravity = GravityFlags.Center;
                pEditProjektname.SetSingleLine(true);
                // Project name, user name and password are each limited to 30 typed characters;
                // the root path allows 250.
                pEditProjektname.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(30) });
                ProjektnameEditLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Width is 48% of the screen width: with 1080 px, 1080 * 4.8 / 10 = 518.4,
                // truncated to 518 px.
                pEditProjektname.SetWidth((int)((Konfiguration.OperationalData.ScreenWidth * 4.8) / 10));
                int Margin = Konfiguration.OperationalData.ScreenHeight * 13 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
                ProjektnameEditLayoutParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
                pEditProjektname.Visibility = ViewStates.Visible;
            }

            pUsernameText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pUsernameText != null)
            {
                pUsernameText.Id = 9304;
                pUsernameText.Text = Konfiguration.OperationalData.Sprache.Menu_Username;
                pUsernameText.SetTypeface(null, TypefaceStyle.Bold);
                pUsernameText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
                pUsernameText.SetTextColor(Color.ParseColor("#ffaa00"));
                UsernameTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                int Margin = Konfiguration.OperationalData.ScreenHeight * 25 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
                UsernameTextParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
            }

            pEditUsername = new EditText(Konfiguration.OperationalData.pMainActivity);

            if (pEditUsername != null)
            {
                pEditUsername.Id = 9305;
                pEditUsername.Gravity = GravityFlags.Center;
                pEditUsername.SetSingleLine(true);
                pEditUsername.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(30) });
                UsernameEditLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pEditUsername.SetWidth((int)((Konfiguration.OperationalData.ScreenWidth * 4.8) / 10));
                int Margin = Konfiguration.OperationalData.ScreenHeight * 23 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
                UsernameEditLayoutParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
                pEditUsername.Visibility = ViewStates.Visible;
            }

            pPasswortText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pPasswortText != null)
            {
                pPasswortText.Id = 9306;
                pPasswortText.Text = Konfiguration.OperationalData.Sprache.Menu_Password;
                pPasswortText.SetTypeface(null, TypefaceStyle.Bold);
                pPasswortText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
                pPasswortText.SetTextColor(Color.ParseColor("#ffaa00"));
                PasswortTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                int Margin = Konfiguration.OperationalData.ScreenHeight * 35 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
                PasswortTextParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
            }

            pEditPasswort = new EditText(Konfiguration.OperationalData.pMainActivity);

            if (pEditPasswort != null)
            {
                pEditPasswort.Id = 9307;
                pEditPasswort.Gravity = GravityFlags.Center;
                pEditPasswort.SetSingleLine(true);
                pEditPasswort.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(30) });
                PasswortEditLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pEditPasswort.SetWidth((int)((Konfiguration.OperationalData.ScreenWidth * 4.8) / 10));
                int Margin = Konfiguration.OperationalData.ScreenHeight * 33 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
                PasswortEditLayoutParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
                pEditPasswort.Visibility = ViewStates.Visible;
            }

            pRootpathText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pRootpathText != null)
            {
                pRootpathText.Id = 9308;
                pRootpathText.Text = Konfiguration.OperationalData.Sprache.Menu_Rootpath;
                pRootpathText.SetTypeface(null, TypefaceStyle.Bold);
                pRootpathText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
                pRootpathText.SetTextColor(Color.ParseColor("#ffaa00"));
                RootpathTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                int Margin = Konfiguration.OperationalData.ScreenHeight * 45 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
                RootpathTextParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
            }

            pEditRootpath = new EditText(Konfiguration.OperationalData.pMainActivity);

            if (pEditRootpath != null)
            {
                pEditRootpath.Id = 9309;
                pEditRootpath.Gravity = GravityFlags.Center;
                pEditRootpath.SetSingleLine(true);
                pEditRootpath.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(250) });
                RootpathEditLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // The root path field cannot be focused, clicked or edited by the user. Its text
                // is set only by Show and SetRootpath, which receives the folder chosen through
                // the search button.
                pEditRootpath.Focusable = false;
                pEditRootpath.FocusableInTouchMode = false;
                pEditRootpath.Clickable = false;
                pEditRootpath.LongClickable = false;
                pEditRootpath.SetCursorVisible(false);
                pEditRootpath.SetWidth((int)((Konfiguration.OperationalData.ScreenWidth * 4.8) / 10));
                int Margin = Konfiguration.OperationalData.ScreenHeight * 43 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
                RootpathEditLayoutParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
                pEditRootpath.Visibility = ViewStates.Visible;
            }

            // Error line at 65% of the height and 40% of the width from the left; it shows
            // messages such as the fill-all-fields error and is blinked by the timer.
            pFehlerText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pFehlerText != null)
            {
                pFehlerText.Id = 9310;
                pFehlerText.Text = "";
                pFehlerText.SetTypeface(null, TypefaceStyle.Bold);
                pFehlerText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
                pFehlerText.SetTextColor(Color.ParseColor("#FFAA00"));
                FehlerTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                int Margin = Konfiguration.OperationalData.ScreenHeight * 65 / 100;
                int CalcWidthMargin = Konfiguration.OperationalData.ScreenWidth * 40 / 100;
                FehlerTextParams.SetMargins(CalcWidthMargin, Margin, 0, 0);
            }

            pSearchFolderButton = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            if (pSearchFolderButton != null)
            {
                pSearchFolderButton.Id = 9311;
                pSearchFolderButton.SetImageResource(Resource.Drawable.GPSIcon);
                pSearchFolderButton.Background = null;
                pSearchFolderButton.Click += (e, i) => ButtonSearchFolderClicked();
                SearchFolderButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                SearchFolderButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);
                // The button is pinned to the right edge by AlignParentRight.
                int HeightMargin = Konfiguration.OperationalData.ScreenHeight * 50 / 100;
                SearchFolderButtonLayoutParams.SetMargins(0, HeightMargin, 0, 0);

            }

            // Ping, Save and Cancel are each built the same way: a transparent ImageButton with a
            // red text centred over it inside a small RelativeLayout, so the text reads as the
            // button label. Both Click and LongClick run the same handler. Only the wrapper layout
            // and its LayoutParams are kept in fields.
            ImageButton PingButton = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView PingText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (PingButton != null && PingText != null)
            {
                PingButton.Id = 9312;
                PingButton.Click += new EventHandler((object e, EventArgs i) => ButtonPingClicked());
                PingButton.LongClick += new EventHandler<View.LongClickEventArgs>((object e, View.LongClickEventArgs i) => ButtonPingClicked());
                PingButton.SetImageResource(Resource.Drawable.ButtonTransparent);
                PingButton.Background = null;
                RelativeLayout.LayoutParams RelPingButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                RelPingButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                RelPingButtonLayoutParams.AddRule(LayoutRules.CenterVertical);
                PingText.Id = 9313;
                PingText.Text = Konfiguration.OperationalData.Sprache.Button_Ping;
                PingText.SetTextColor(Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams RelPingTextLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                RelPingTextLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                RelPingTextLayoutParams.AddRule(LayoutRules.CenterVertical);
                PingButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                PingButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                PingButtonLayout.AddView(PingButton, RelPingButtonLayoutParams);
                PingButtonLayout.AddView(PingText, RelPingTextLayoutParams);
                PingButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // These positions are relative to the shared button layout, which Show centres
                // horizontally in the root layout: Ping at 55% of the height on the left, Save at
                // 75% on the left and Cancel at 75% on the right.
                PingButtonLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                int HeightMargin = Konfiguration.OperationalData.ScreenHeight * 55 / 100;
                PingButtonLayoutParams.SetMargins(0, HeightMargin, 0, 0);
            }

            // Ping result line, 2% of the height above the error line; ExecutePing writes the
            // login outcome here.
            PingErgebnisText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (PingErgebnisText != null)
            {
                PingErgebnisText.Id = 9314;
                PingErgebnisText.Text = "";
                PingErgebnisText.SetTypeface(null, TypefaceStyle.Bold);
                PingErgebnisText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
                PingErgebnisText.SetTextColor(Color.ParseColor("#ffaa00"));
                PingErgebnisTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                int Margin = Konfiguration.OperationalData.ScreenWidth * 4 / 10;
                int HeightMargin = Konfiguration.OperationalData.ScreenHeight * 63 / 100;
                PingErgebnisTextParams.SetMargins(Margin, HeightMargin, 0, 0);
            }

            ImageButton SaveButton = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView SaveText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (SaveButton != null && SaveText != null)
            {
                SaveButton.Id = 9315;
                SaveButton.Click += new EventHandler((object e, EventArgs i) => ButtonSaveClicked());
                SaveButton.LongClick += new EventHandler<View.LongClickEventArgs>((object e, View.LongClickEventArgs i) => ButtonSaveClicked());
                SaveButton.SetImageResource(Resource.Drawable.ButtonTransparent);
                SaveButton.Background = null;
                RelativeLayout.LayoutParams RelSaveButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                RelSaveButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                RelSaveButtonLayoutParams.AddRule(LayoutRules.CenterVertical);
                SaveText.Id = 9316;
                SaveText.Text = Konfiguration.OperationalData.Sprache.Button_Save;
                SaveText.SetTextColor(Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams RelSaveTextLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                RelSaveTextLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                RelSaveTextLayoutParams.AddRule(LayoutRules.CenterVertical);
                SaveButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                SaveButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                SaveButtonLayout.AddView(SaveButton, RelSaveButtonLayoutParams);
                SaveButtonLayout.AddView(SaveText, RelSaveTextLayoutParams);
                SaveButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                SaveButtonLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                int HeightMargin = Konfiguration.OperationalData.ScreenHeight * 75 / 100;
                SaveButtonLayoutParams.SetMargins(0, HeightMargin, 0, 0);
            }
            ImageButton CancelButton = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView CancelText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (CancelButton != null && CancelText != null)
            {
                CancelButton.Id = 9317;
                CancelButton.Click += new EventHandler((object e, EventArgs i) => ButtonCancelClicked());
                CancelButton.LongClick += new EventHandler<View.LongClickEventArgs>((object e, View.LongClickEventArgs i) => ButtonCancelClicked());
                CancelButton.SetImageResource(Resource.Drawable.ButtonTransparent);
                CancelButton.Background = null;
                RelativeLayout.LayoutParams RelCancelButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                RelCancelButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                RelCancelButtonLayoutParams.AddRule(LayoutRules.CenterVertical);
                CancelText.Id = 9318;
                CancelText.Text = Konfiguration.OperationalData.Sprache.Button_Cancel;
                CancelText.SetTextColor(Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams RelCancelTextLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                RelCancelTextLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                RelCancelTextLayoutParams.AddRule(LayoutRules.CenterVertical);
                CancelButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                CancelButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                CancelButtonLayout.AddView(CancelButton, RelCancelButtonLayoutParams);
                CancelButtonLayout.AddView(CancelText, RelCancelTextLayoutParams);
                CancelButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                CancelButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);
                int HeightMargin = Konfiguration.OperationalData.ScreenHeight * 75 / 100;
                CancelButtonLayoutParams.SetMargins(0, HeightMargin, 0, 0);
            }
        }

        /// <summary>
        /// Reports whether Prepare has run, using the title view as the marker. Prepare sets every
        /// view in one pass, so the title view stands for all of them.
        /// </summary>
        public bool IsPrepared()
        {
            if (pUeberschriftText != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Switches the main activity to this screen for project slot Index. Index must be valid
        /// for both Konfiguration.KonfigData.Projekt and SecretData.UserPasswort. With AddProject
        /// true, the fields are shown empty whatever the slot holds. Each call starts a new blink
        /// timer that Save or Cancel must stop.
        /// </summary>
        public void Show(int Index, bool AddProject)
        {
            Projektindex = Index;
            AddingNewProject = AddProject;
            Konfiguration.OperationalData.MenuSeite = 4;
            Konfiguration.OperationalData.pMainActivity.SetContentView(Resource.Layout.MainScene);
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
            // Clearing both shared layouts detaches the views of the previous screen, including
            // this screen's own views from an earlier Show. These views are the same objects built
            // once in Prepare, and Android throws if a view that still has a parent is added
            // again.
            Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
            Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();
            // Ticks every 1000 ms to blink the message texts. Elapsed fires on a thread-pool
            // thread, so the handler posts its work to the UI thread.
            MenuEditTimer = new System.Timers.Timer();
            MenuEditTimer.Interval = 1000;
            MenuEditTimer.Elapsed += MenuEditTimerHandler;
            MenuEditTimer.Start();
            Konfiguration.OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftEnableTextParams);
            Konfiguration.OperationalData.pRootLayout.AddView(pProjektnameText, ProjektnameTextParams);
            Konfiguration.OperationalData.pRootLayout.AddView(pEditProjektname, ProjektnameEditLayoutParams);
            pEditProjektname.Text = Konfiguration.KonfigData.Projekt[Index].Projektname;
            Konfiguration.OperationalData.pRootLayout.AddView(pUsernameText, UsernameTextParams);
            Konfiguration.OperationalData.pRootLayout.AddView(pEditUsername, UsernameEditLayoutParams);
            pEditUsername.Text = Konfiguration.KonfigData.Projekt[Index].Username;
            Konfiguration.OperationalData.pRootLayout.AddView(pPasswortText, PasswortTextParams);
            Konfiguration.OperationalData.pRootLayout.AddView(pEditPasswort, PasswortEditLayoutParams);
            pEditPasswort.Text = Konfiguration.OperationalData.SecretData.UserPasswort[Index];
            Konfiguration.OperationalData.pRootLayout.AddView(pRootpathText, RootpathTextParams);
            Konfiguration.OperationalData.pRootLayout.AddView(pEditRootpath, RootpathEditLayoutParams);
            Konfiguration.OperationalData.pRootLayout.AddView(pSearchFolderButton, SearchFolderButtonLayoutParams);
            pEditRootpath.Text = Konfiguration.KonfigData.Projekt[Index].Rootpath;
            // Snapshot of the stored root path taken before any edit. ButtonSaveClicked compares
            // the saved path against it to decide whether the old scan result files must be
            // deleted. It is taken even when adding, from whatever the slot held.
            Konfiguration.KonfigData.Projekt[Index].RootpathOld = Konfiguration.KonfigData.Projekt[Index].Rootpath;
            // In add mode the slot's values were just loaded and are now replaced with empty text,
            // so the user starts from blank fields.
            if (AddProject)
            {
                pEditProjektname.Text = "";
                pEditUsername.Text = "";
                pEditPasswort.Text = "";
                pEditRootpath.Text = "";
            }
            Konfiguration.OperationalData.pRootLayout.AddView(pFehlerText, FehlerTextParams);
            // Messages from a previous visit are cleared.
            pFehlerText.Text = "";
            PingErgebnisText.Text = "";
            // The ping, save and cancel wrappers go into the button layout, which is then added to
            // the root layout centred horizontally, so their margins are measured inside it.
            Konfiguration.OperationalData.pButtonLayout.AddView(PingButtonLayout, PingButtonLayoutParams);
            Konfiguration.OperationalData.pRootLayout.AddView(PingErgebnisText, PingErgebnisTextParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(SaveButtonLayout, SaveButtonLayoutParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(CancelButtonLayout, CancelButtonLayoutParams);
            RelativeLayout.LayoutParams RelButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            RelButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            Konfiguration.OperationalData.pRootLayout.AddView(Konfiguration.OperationalData.pButtonLayout, RelButtonLayoutParams);
            // The filled root layout replaces the MainScene layout set at the start as the content
            // view. It also gets back the black background that was removed before clearing.
            Konfiguration.OperationalData.pMainActivity.SetContentView(Konfiguration.OperationalData.pRootLayout);
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.blackscreen);
        }

        /// <summary>
        /// Runs once per second while the screen is open. It flips both message texts between
        /// visible and invisible together, so a message shows for one second and hides for the
        /// next; empty texts blink unseen. The work is posted to the UI thread because views may
        /// only be changed there.
        /// </summary>
        private void MenuEditTimerHandler(Object sender, ElapsedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                if (FehlertextVisible)
                {
                    pFehlerText.Visibility = ViewStates.Invisible;
                    PingErgebnisText.Visibility = ViewStates.Invisible;
                }
                else
                {
                    pFehlerText.Visibility = ViewStates.Visible;
                    PingErgebnisText.Visibility = ViewStates.Visible;
                }
                FehlertextVisible = !FehlertextVisible;
            });
        }

        /// <summary>
        /// Opens the system folder chooser. MainActivity.OnActivityResult hands the chosen folder
        /// to SetRootpath.
        /// </summary>
        private void ButtonSearchFolderClicked()
        {
            // The intent is started on the main activity, so the chosen folder is delivered there
            // and not to this object.
            Konfiguration.OperationalData.pMainActivity.StartActivityForResult(new Intent(Intent.ActionOpenDocumentTree), RequestCodeSearchFolder);
        }

        /// <summary>
        /// Receives a chosen folder path and shows it in the field whether or not it is writable.
        /// When the write test fails, an alert with the no-write-access message is shown as well.
        /// ButtonSaveClicked repeats the same test before saving. Rootpath must not be null.
        /// </summary>
        public void SetRootpath(string Rootpath)
        {
            if (CheckWriteAccess(Rootpath))
            {
                if (pEditRootpath != null)
                {
                    pEditRootpath.Text = Rootpath;
                }
            }
            else
            {
                if (pEditRootpath != null)
                {
                    pEditRootpath.Text = Rootpath;
                }
                // The alert is built and shown on the UI thread. Its OK button has an empty
                // handler, so pressing it only closes the dialog.
                RunOnUiThread(() =>
                {
                    var alert = new Android.App.AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
                    if (alert != null)
                    {
                        alert.SetTitle(Konfiguration.OperationalData.Sprache.Error_NoWriteAccess);
                        alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) =>
                        {
                        });
                        alert.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Tests whether files can be created in the folder Rootpath: it creates a fixed-name test
        /// file there, writes a short UTF-8 text, then closes and deletes the file. Returns true
        /// only if all of these succeed. An empty path returns false without touching storage, and
        /// any exception during the test also yields false. Rootpath must not be null, since its
        /// Length is read outside the try.
        /// </summary>
        private bool CheckWriteAccess(string Rootpath)
        {
            bool returnValue = false;
            bool SavedFile = false;
            if (Rootpath.Length > 0)
            {
                try
                {
                    // FileMode.Create overwrites a file of the same name if one already exists.
                    System.IO.Stream FileStream = System.IO.File.Open(Rootpath + "/~JASC_testfile.dat", System.IO.FileMode.Create);
                    if (FileStream != null)
                    {
                        byte[] TestData = Encoding.UTF8.GetBytes("dies ist ein test");
                        FileStream.Write(TestData, 0, TestData.Length);
                        SavedFile = true;
                        FileStream.Close();
                        System.IO.File.Delete(Rootpath + "/~JASC_testfile.dat");
                        if (SavedFile)
                        {
                            returnValue = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is discarded and returnValue stays false.
                    e.ToString();
                }

            }
            return returnValue;
        }

        /// <summary>
        /// Removes leading and trailing space characters (code 32) and returns the result; tabs and
        /// other whitespace are kept. Example: "  ab c " becomes "ab c", and a string of only
        /// spaces becomes empty. value must not be null.
        /// </summary>
        private string TrimBlanks(string value)
        {
            string returnString = value;
            bool StringFinish = false;
            if (returnString.Length > 0)
            {
                StringFinish = false;
                // Strips one leading space per pass. The length check ends the loop once the
                // string is used up, so returnString[0] is never read on an empty string.
                do
                {
                    if (returnString[0] == 32)
                    {
                        returnString = returnString.Substring(1);
                    }
                    else
                    {
                        StringFinish = true;
                    }
                    if (returnString.Length == 0)
                    {
                        StringFinish = true;
                    }
                }
                while (!StringFinish);
                StringFinish = false;
                // Skipped if the first loop emptied the string, because then there is no last
                // character to read.
                if (returnString.Length > 0)
                {
                    do
                    {
                        if (returnString[returnString.Length - 1] == 32)
                        {
                            returnString = returnString.Substring(0, returnString.Length - 1);
                        }
                        else
                        {
                            StringFinish = true;
                        }
                        if (returnString.Length == 0)
                        {
                            StringFinish = true;
                        }
                    }
                    while (!StringFinish);
                }
            }
            return returnString;
        }

        /// <summary>
        /// Writes the trimmed text back into all four fields. The values that get validated, tested
        /// and saved are therefore the trimmed ones, and the user sees them too.
        /// </summary>
        private void RemoveBlanks()
        {
            pEditProjektname.Text = TrimBlanks(pEditProjektname.Text);
            pEditUsername.Text = TrimBlanks(pEditUsername.Text);
            pEditPasswort.Text = TrimBlanks(pEditPasswort.Text);
            pEditRootpath.Text = TrimBlanks(pEditRootpath.Text);
        }

        /// <summary>
        /// Runs on the thread-pool thread queued by ButtonPingClicked, keeping the login test off
        /// the UI thread; only the result text is posted back. On success the localized success
        /// message is shown, otherwise the error text returned by TestLogin.
        /// </summary>
        private void ExecutePing()
        {
            string Fehlertext = "";
            if (TestLogin(out Fehlertext))
            {
                RunOnUiThread(() =>
                {
                    PingErgebnisText.Text = Konfiguration.OperationalData.Sprache.Network_PingSuccess;
                });
                return;
            }
            RunOnUiThread(() =>
            {
                PingErgebnisText.Text = Fehlertext;
            }
            );
        }

        /// <summary>
        /// Checks that all four trimmed fields are filled, then shows the please-wait text in the
        /// result line and starts ExecutePing in the background. Missing input shows the
        /// fill-all-fields error instead and clears the result line, and no network work starts.
        /// </summary>
        private void ButtonPingClicked()
        {
            RemoveBlanks();
            if (pEditProjektname.Text.Length > 0 && pEditUsername.Text.Length > 0
                && pEditPasswort.Text.Length > 0 && pEditRootpath.Text.Length > 0)
            {
                // Resets the result colour to the same orange used by the other texts before the
                // wait message appears.
                PingErgebnisText.SetTextColor(Color.ParseColor("#ffaa00"));
                PingErgebnisText.Text = Konfiguration.OperationalData.Sprache.Common_PleaseWait;
                pFehlerText.Text = "";
                ThreadPool.QueueUserWorkItem(o => ExecutePing());
            }
            else
            {
                pFehlerText.Text = Konfiguration.OperationalData.Sprache.Error_FillAllFiels;
                PingErgebnisText.Text = "";
            }
        }

        /// <summary>
        /// Creates a CNetwork on KonfigData.ServerListenPort and, if Init succeeds, runs LoginTest
        /// with the current field values and the configured client name. Returns true only when
        /// both succeed. ReturnString is always taken from pNetwork.Fehlertext, on success as well
        /// as on failure.
        /// </summary>
        private bool TestLogin(out string ReturnString)
        {
            bool returnValue = false;
            CNetwork pNetwork = new CNetwork();
            if (pNetwork.Init(Konfiguration.KonfigData.ServerListenPort))
            {
                if (pNetwork.LoginTest(pEditProjektname.Text, pEditUsername.Text, pEditPasswort.Text, Konfiguration.KonfigData.ClientName, pEditRootpath.Text))
                {
                    returnValue = true;
                }
            }
            ReturnString = pNetwork.Fehlertext;
            return returnValue;
        }

        /// <summary>
        /// Saves the edited project, in this order: trim the fields, require all four filled,
        /// require write access to the root path, and require a project name that is unique among
        /// the other stored projects. It then writes the slot, deletes outdated scan results, stops
        /// the timer, persists the configuration and returns to the project list. A failing check
        /// leaves the stored data unchanged and keeps this screen open, showing the fill-all-fields
        /// text or an alert.
        /// </summary>
        private void ButtonSaveClicked()
        {
            RemoveBlanks();
            if (pEditProjektname.Text.Length > 0 && pEditUsername.Text.Length > 0 && pEditPasswort.Text.Length > 0
                && pEditRootpath.Text.Length > 0)
            {
                if (CheckWriteAccess(pEditRootpath.Text))
                {
                    // Example: with NumberProjects = 3, Projektindex = 1 and a typed name equal to
                    // the name in slot 2, the check fails and the duplicate-name alert is shown.
                    // The same name found only in slot 1 passes.
                    bool UniqueProjektname = true;
                    if (Konfiguration.KonfigData.NumberProjects > 0)
                    {
                        // Projects are stored in slots 0 to NumberProjects - 1. The current slot is
                        // skipped, so keeping an unchanged name while editing is allowed. The
                        // comparison is exact and case-sensitive, on the trimmed name.
                        for (int i = 0; i < Konfiguration.KonfigData.NumberProjects; i++)
                        {
                            if (i != Projektindex && Konfiguration.KonfigData.Projekt[i].Projektname == pEditProjektname.Text)
                            {
                                UniqueProjektname = false;
                            }
                        }
                    }
                    if (UniqueProjektname)
                    {
                        // Adding counts the new project before its slot is filled; the uniqueness
                        // loop above has already run over the old count.
                        if (AddingNewProject)
                        {
                            Konfiguration.KonfigData.NumberProjects++;
                        }
                        Konfiguration.KonfigData.Projekt[Projektindex].Projektname = pEditProjektname.Text;
                        Konfiguration.KonfigData.Projekt[Projektindex].Username = pEditUsername.Text;
                        // The password goes into SecretData.UserPasswort at the same index, not
                        // into the project entry.
                        Konfiguration.OperationalData.SecretData.UserPasswort[Projektindex] = pEditPasswort.Text;
                        Konfiguration.KonfigData.Projekt[Projektindex].Rootpath = pEditRootpath.Text;
                        // Scan results are removed when the saved root path differs from the
                        // snapshot taken in Show. Both Scanresult_<name>.xml and its .xml.old copy
                        // in StorageDirectoryConfig are deleted if present, using the name just
                        // saved: for Alpha, Scanresult_Alpha.xml and Scanresult_Alpha.xml.old. The
                        // :s specifier has no effect on a string argument.
                        if (Konfiguration.KonfigData.Projekt[Projektindex].Rootpath != Konfiguration.KonfigData.Projekt[Projektindex].RootpathOld)
                        {
                            string Datasource = Konfiguration.OperationalData.StorageDirectoryConfig + string.Format("/Scanresult_{0:s}.xml", Konfiguration.KonfigData.Projekt[Projektindex].Projektname);
                            string DatasourceOld = Konfiguration.OperationalData.StorageDirectoryConfig + string.Format("/Scanresult_{0:s}.xml.old", Konfiguration.KonfigData.Projekt[Projektindex].Projektname);
                            if (System.IO.File.Exists(Datasource))
                            {
                                System.IO.File.Delete(Datasource);
                            }
                            if (System.IO.File.Exists(DatasourceOld))
                            {
                                System.IO.File.Delete(DatasourceOld);
                            }
                        }
                        // The timer is stopped before leaving so its ticks no longer change the
                        // views. SaveData then persists the configuration, and the project list is
                        // shown.
                        MenuEditTimer.Stop();
                        MenuEditTimer.Dispose();
                        Konfiguration.SaveData();
                        Konfiguration.OperationalData.MenuProjekte.Show();
                    }
                    else
                    {
                        // Duplicate name: nothing is written and an alert is shown; its OK button
                        // only closes it.
                        RunOnUiThread(() =>
                        {
                            var alert = new Android.App.AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
                            alert.SetTitle(Konfiguration.OperationalData.Sprache.Error_DuplicateProjectname);
                            alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) =>
                            {
                            });
                            alert.Show();
                        });
                    }
                }
                else
                {
                    // No write access to the trimmed root path: nothing is written and an alert is
                    // shown.
                    RunOnUiThread(() =>
                    {
                        var alert = new Android.App.AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
                        alert.SetTitle(Konfiguration.OperationalData.Sprache.Error_NoWriteAccess);
                        alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) =>
                        {
                        });
                        alert.Show();
                    }
                    );
                }
            }
            else
            {
                // Same missing-input handling as ButtonPingClicked.
                pFehlerText.Text = Konfiguration.OperationalData.Sprache.Error_FillAllFiels;
                PingErgebnisText.Text = "";
            }
        }

        /// <summary>
        /// Leaves without writing any field back to the configuration; the slot keeps its values,
        /// and only RootpathOld was refreshed by Show. Show must have run first, because
        /// MenuEditTimer is null before that and is stopped and disposed here.
        /// </summary>
        public void ButtonCancelClicked()
        {
            MenuEditTimer.Stop();
            MenuEditTimer.Dispose();
            Konfiguration.OperationalData.MenuProjekte.Show();
        }
    }
}
