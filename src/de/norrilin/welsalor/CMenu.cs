/*
 * Builds and shows a menu page with a title and four image buttons, and turns a scanned QR code
 * into relay and project settings. Prepare creates the views once and keeps them in fields. Show
 * then attaches them to the shared root and button layouts held in Konfiguration.OperationalData,
 * so Prepare has to run before Show. Each button's click and long click go to one handler, which
 * opens another page held in OperationalData, returns through ShowMain, or starts a scan. A scan
 * reads five semicolon-terminated fields, writes them into KonfigData and SecretData, and saves
 * them. It then reports the outcome in a dialog; on success, its OK button opens the projects
 * page.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using ZXing.Mobile;


namespace de.norrilin.welsalor
{
    public class CMenu: Activity
    {
        /// <summary>
        /// Title view. IsPrepared tests only this field, and Prepare creates it first, so it is
        /// non-null once Prepare has run.
        /// </summary>
        private TextView pUeberschriftText = null;
        /// <summary>
        /// Placement of the title inside the root layout, kept in a field so every Show call adds
        /// the title with the same rules.
        /// </summary>
        private RelativeLayout.LayoutParams UeberschriftTextParams = null;
        /// <summary>
        /// Each row layout stacks a button image with its label. The row and its params are kept in
        /// fields because Show adds them to pButtonLayout on every call, while the button and label
        /// live only inside their row.
        /// </summary>
        private RelativeLayout ScanQRButtonLayout = null;
        private RelativeLayout.LayoutParams ScanQRButtonLayoutParams = null;
        private RelativeLayout AllgemeinButtonLayout = null;
        private RelativeLayout.LayoutParams AllgemeinButtonLayoutParams = null;
        private RelativeLayout ProjekteButtonLayout = null;
        private RelativeLayout.LayoutParams ProjekteButtonLayoutParams = null;
        private RelativeLayout ZurueckButtonLayout = null;
        private RelativeLayout.LayoutParams ZurueckButtonLayoutParams = null;
        // ----------------------------------------------------------------------------------------------------------------
        public void Prepare()
        {
            // Erstelle Titel
            pUeberschriftText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pUeberschriftText != null)
            {
                pUeberschriftText.Text = Konfiguration.OperationalData.Sprache.Button_Menu;
                pUeberschriftText.SetTypeface(null, TypefaceStyle.Bold);
                pUeberschriftText.SetTextColor(Color.ParseColor("#ffaa00"));
                // Text size is 4% of the screen height in pixels, using integer math: a
                // 1920-pixel-high screen gives 1920*4/100 = 76 px, with 76.8 truncated.
                pUeberschriftText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*4/100);
                UeberschriftTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                UeberschriftTextParams.AddRule(LayoutRules.CenterHorizontal);
                // Top margin is 3% of the height and left margin 10% of the width: 1920 high gives
                // 57, 1080 wide gives 108.
                int t = Konfiguration.OperationalData.ScreenHeight*3/100;
                int l = Konfiguration.OperationalData.ScreenWidth*10/100;
                UeberschriftTextParams.SetMargins(l, t, 0, 0);

           }
            // Erstelle Button-Zeile Scan QR Code
            ImageButton pButtonScanQR = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView pButtonScanQRText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pButtonScanQR != null && pButtonScanQRText != null)
            {
                // Click and long click call the same handler, so a long press acts like a tap.
                pButtonScanQR.Click += (e,i) =>
                {
                    ButtonScanQRClicked();
                };
                pButtonScanQR.LongClick += (e,i) =>
                {
                    ButtonScanQRClicked();
                };
                pButtonScanQR.SetImageResource(Resource.Drawable.button);
                // Removing the default background leaves only the drawable as the button's face.
                pButtonScanQR.Background = null;
                RelativeLayout.LayoutParams pButtonScanQRParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Image and label get the same centring rules in their row, so the label, added
                // second, is drawn on top of the image.
                pButtonScanQRParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonScanQRParams.AddRule(LayoutRules.CenterVertical);
                pButtonScanQRText.Text = Konfiguration.OperationalData.Sprache.Button_ScanQR;
                pButtonScanQRText.SetTextColor(Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams pButtonScanQRTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pButtonScanQRTextParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonScanQRTextParams.AddRule(LayoutRules.CenterVertical);
                ScanQRButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                // These MatchParent params are replaced when Show adds the row with the
                // WrapContent params built below, since AddView with params assigns those to the
                // child.
                ScanQRButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                ScanQRButtonLayout.AddView(pButtonScanQR, pButtonScanQRParams);
                ScanQRButtonLayout.AddView(pButtonScanQRText, pButtonScanQRTextParams);
                ScanQRButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ScanQRButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                // Rows are placed by top margin inside pButtonLayout: one tenth of the screen
                // height here, then 3/10 and 5/10 for the next two rows. A 1920-pixel-high screen
                // gives 192, 576 and 960 px.
                int t = Konfiguration.OperationalData.ScreenHeight / 10;
                ScanQRButtonLayoutParams.SetMargins(0, t, 0, 0);
            }
            // Erstelle Button-Zeile Allgemein
            ImageButton pButtonAllgemein = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView pButtonAllgemeinText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pButtonAllgemein != null && pButtonAllgemeinText != null)
            {
                pButtonAllgemein.Click += (e,i) =>
                {
                    ButtonAllgemeinClicked();
                };
                pButtonAllgemein.LongClick += (e,i) =>
                {
                    ButtonAllgemeinClicked();
                };
                pButtonAllgemein.SetImageResource(Resource.Drawable.button);
                pButtonAllgemein.Background = null;
                RelativeLayout.LayoutParams pButtonAllgemeinParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pButtonAllgemeinParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonAllgemeinParams.AddRule(LayoutRules.CenterVertical);
                pButtonAllgemeinText.Text = Konfiguration.OperationalData.Sprache.Button_Allgemein;
                pButtonAllgemeinText.SetTextColor(Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams pButtonAllgemeinTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pButtonAllgemeinTextParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonAllgemeinTextParams.AddRule(LayoutRules.CenterVertical);
                AllgemeinButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                AllgemeinButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                AllgemeinButtonLayout.AddView(pButtonAllgemein, pButtonAllgemeinParams);
                AllgemeinButtonLayout.AddView(pButtonAllgemeinText, pButtonAllgemeinTextParams);
                AllgemeinButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                AllgemeinButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                // Rows share one parent and have no rules relative to each other, so only this
                // margin keeps them apart; here the offset is two tenths of the height below the
                // ScanQR row.
                int t = Konfiguration.OperationalData.ScreenHeight * 3 / 10;
                AllgemeinButtonLayoutParams.SetMargins(0, t, 0, 0);
            }
            // Erstelle Button-Zeile Projekte
            ImageButton pButtonProjekte = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView pButtonProjekteText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pButtonProjekte != null && pButtonProjekteText != null)
            {
                pButtonProjekte.Click += (e,i) =>
                {
                    ButtonProjekteClicked();
                };
                pButtonProjekte.LongClick += (e,i) =>
                {
                    ButtonProjekteClicked();
                };
                pButtonProjekte.SetImageResource(Resource.Drawable.button);
                pButtonProjekte.Background = null;
                RelativeLayout.LayoutParams pButtonProjekteParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
               pButtonProjekteParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonProjekteParams.AddRule(LayoutRules.CenterVertical);
               pButtonProjekteText.Text = Konfiguration.OperationalData.Sprache.Button_Projekte;
                pButtonProjekteText.SetTextColor(Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams pButtonProjekteTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pButtonProjekteTextParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonProjekteTextParams.AddRule(LayoutRules.CenterVertical);
                ProjekteButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                ProjekteButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                ProjekteButtonLayout.AddView(pButtonProjekte, pButtonProjekteParams);
                ProjekteButtonLayout.AddView(pButtonProjekteText, pButtonProjekteTextParams);
                ProjekteButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ProjekteButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                // Five tenths of the height, keeping the even two-tenths spacing between rows.
                int t = Konfiguration.OperationalData.ScreenHeight * 5 / 10;
               ProjekteButtonLayoutParams.SetMargins(0, t, 0, 0);
            }
            // Erstelle Button-Zeile Zurück
            ImageButton pButtonZurueck = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView pButtonZurueckText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pButtonZurueck != null && pButtonZurueckText != null)
            {
                pButtonZurueck.Click += (e,i) =>
                {
                    ButtonZurueckClicked();
                };
                pButtonZurueck.LongClick += (e,i) =>
                {
                    ButtonZurueckClicked();
                };
                pButtonZurueck.SetImageResource(Resource.Drawable.button);
                pButtonZurueck.Background = null;
                RelativeLayout.LayoutParams pButtonZurueckParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pButtonZurueckParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonZurueckParams.AddRule(LayoutRules.CenterVertical);
                pButtonZurueckText.Text = Konfiguration.OperationalData.Sprache.Button_Zurueck;
                pButtonZurueckText.SetTextColor(Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams pButtonZurueckTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pButtonZurueckTextParams.AddRule(LayoutRules.CenterHorizontal);
                pButtonZurueckTextParams.AddRule(LayoutRules.CenterVertical);
                ZurueckButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                ZurueckButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                ZurueckButtonLayout.AddView(pButtonZurueck, pButtonZurueckParams);
                ZurueckButtonLayout.AddView(pButtonZurueckText, pButtonZurueckTextParams);
                // Unlike the other rows, this one has no CenterHorizontal rule and is placed by
                // its left and top margins alone.
                ZurueckButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Computed in double, then truncated: a 1080 x 1920 screen gives left 1080*6.5/10
                // = 702 and top 1920*7.5/10 = 1440.
                int l = (int)(Konfiguration.OperationalData.ScreenWidth * 6.5 / 10.0);
                int t = (int)(Konfiguration.OperationalData.ScreenHeight * 7.5 / 10.0);
                ZurueckButtonLayoutParams.SetMargins(l, t, 0, 0);
            }

        }
        // ----------------------------------------------------------------------------------------------------------------
        public bool IsPrepared()
        {
            if (pUeberschriftText != null)
            {
                return true;
            }
            return false;
        }// IsPrepared
        // ----------------------------------------------------------------------------------------------------------------
        public void Show()
        {
            // Records in shared state that page 1, this menu, is on screen.
            Konfiguration.OperationalData.MenuSeite=1;
            // Loads activity_main first; the shared root and button layouts are then emptied and
            // refilled, and the root becomes the content view at the end.
            Konfiguration.OperationalData.pMainActivity.SetContentView(Resource.Layout.activity_main);
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
            // Both shared layouts are emptied first because a view that still has a parent cannot
            // be added again. The cached rows and pButtonLayout itself must be detached before
            // they are re-added below.
            Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
            Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();
            Konfiguration.OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftTextParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(ScanQRButtonLayout, ScanQRButtonLayoutParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(AllgemeinButtonLayout, AllgemeinButtonLayoutParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(ProjekteButtonLayout, ProjekteButtonLayoutParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(ZurueckButtonLayout, ZurueckButtonLayoutParams);
            // pButtonLayout is centred horizontally in the root and wraps its rows, whose margins
            // then set its size.
            RelativeLayout.LayoutParams pLinearLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            pLinearLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            Konfiguration.OperationalData.pRootLayout.AddView(Konfiguration.OperationalData.pButtonLayout, pLinearLayoutParams);
            // The root becomes the content view only after all children are in place. The
            // background drawable is applied after that; it was cleared with resource 0 at the
            // start.
            Konfiguration.OperationalData.pMainActivity.SetContentView(Konfiguration.OperationalData.pRootLayout);
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.background);
        }// Show
        // ----------------------------------------------------------------------------------------------------------------
        private async void StartQRScanner()
        {
            try
            {
                // A new scanning service is made for each scan.
                QrScanningService qrScanningService = new QrScanningService();
                var result = await qrScanningService.ScanAsync();
                // The scanner is back and OnResume has run, so the flag is cleared whatever the result.
                Konfiguration.OperationalData.QRScannerActive = false;
                // A null result ends the method silently: no settings change and no dialog is
                // shown.
                if (result != null)
                {
                    string QRData = result;
                    string GlobalKey = "";
                    string RelayMachineIdentifier = "";
                    string ProjectName="";
                    string UserName="";
                    string UserPassword="";
                    // Each field ends with its own ';'. The first search starts at index 1, so a
                    // ';' at index 0 stays part of the first field. Trace for "K;M;P;U;W;": NP=1
                    // gives GlobalKey "K"; SL=2 and NP=3 give "M"; then come "P", "U" and "W".
                    // Without the final ';', IndexOf returns -1, UserPassword stays empty and the
                    // check below fails.
                    int NP = QRData.IndexOf(';', 1);
                    int SL = 0;
                    if (NP > 0)
                    {
                        // SL is 0 here, so NP is both the end index and the length of the first
                        // field.
                        GlobalKey = QRData.Substring(SL, NP);
                    }
                    // Each search continues just past the previous separator. When that separator
                    // was missing, NP is -1 and SL becomes 0, so the next search starts from the
                    // beginning of the text.
                    SL = NP + 1;
                    NP = QRData.IndexOf(';', SL);
                    if (NP > 0)
                    {
                        RelayMachineIdentifier = QRData.Substring(SL, NP - SL);
                    }
                    SL = NP + 1;
                    NP = QRData.IndexOf(';', SL);
                    if (NP > 0)
                    {
                        ProjectName = QRData.Substring(SL, NP - SL);
                    }
                    SL = NP + 1;
                    NP = QRData.IndexOf(';', SL);
                    if (NP > 0)
                    {
                        UserName = QRData.Substring(SL, NP - SL);
                    }
                    SL = NP + 1;
                    NP = QRData.IndexOf(';', SL);
                    if (NP > 0)
                    {
                        UserPassword = QRData.Substring(SL, NP - SL);
                    }
                    // All five fields must be non-empty and the project name must resolve inside
                    // the projects directory. Otherwise only the scan-error dialog appears and no
                    // setting is changed.
                    if (GlobalKey.Length > 0 && RelayMachineIdentifier.Length > 0 && ProjectName.Length > 0 && UserName.Length > 0 && UserPassword.Length > 0 && IsWithinProjectsDirectory(ProjectName))
                    {
                        // From here the connection switches to relay mode. The key and machine
                        // identifier come from the code, while the direct server address and port
                        // are overwritten with "---" and 0.
                        Konfiguration.OperationalData.SecretData.GlobalKey = GlobalKey;
                        Konfiguration.KonfigData.UseRelayService = true;
                        Konfiguration.KonfigData.MachineIdentifier = RelayMachineIdentifier;
                        Konfiguration.KonfigData.ServerAddress = "---";
                        Konfiguration.KonfigData.ServerListenPort = 0;
                        string SelectedRootPath = "";
                        if (Konfiguration.KonfigData.NumberProjects > 0)
                        {
                            bool PNExists = false;
                            // Projects are matched by exact, case-sensitive name. The loop does
                            // not stop at a match, so every project with that name gets the new
                            // user and password, and SelectedRootPath ends as the last match's
                            // path.
                            for (int i = 0; i < Konfiguration.KonfigData.NumberProjects; i++)
                            {
                                if (Konfiguration.KonfigData.Projekt[i].Projektname == ProjectName)
                                {
                                    Konfiguration.KonfigData.Projekt[i].Username = UserName;
                                    // Passwords sit in SecretData.UserPasswort at the same index
                                    // as their project in KonfigData.Projekt, so both arrays have
                                    // to be indexed together.
                                    Konfiguration.OperationalData.SecretData.UserPasswort[i] = UserPassword;
                                    // An existing root path is kept; only an empty one is filled
                                    // with the projects directory plus the project name.
                                    if (Konfiguration.KonfigData.Projekt[i].Rootpath.Length == 0)
                                    {
                                        Konfiguration.KonfigData.Projekt[i].Rootpath = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + ProjectName;
                                    }
                                    SelectedRootPath = Konfiguration.KonfigData.Projekt[i].Rootpath;
                                    PNExists = true;
                                }
                            }                        
                            if (!PNExists)
                            {
                                // New projects are appended only while below MaxNumberProjects.
                                // Otherwise an error is shown, but the relay settings above have
                                // already been changed, and they are saved below.
                                if (Konfiguration.KonfigData.NumberProjects < Konfiguration.KonfigData.MaxNumberProjects)
                                {
                                    // The new project takes the first unused slot, index
                                    // NumberProjects. The count is raised only after all of its
                                    // fields are written.
                                    Konfiguration.KonfigData.Projekt[Konfiguration.KonfigData.NumberProjects].Projektname = ProjectName;
                                    Konfiguration.KonfigData.Projekt[Konfiguration.KonfigData.NumberProjects].Username = UserName;
                                    Konfiguration.OperationalData.SecretData.UserPasswort[Konfiguration.KonfigData.NumberProjects] = UserPassword;
                                    Konfiguration.KonfigData.Projekt[Konfiguration.KonfigData.NumberProjects].Rootpath = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + ProjectName;
                                    SelectedRootPath = Konfiguration.KonfigData.Projekt[Konfiguration.KonfigData.NumberProjects].Rootpath;
                                    Konfiguration.KonfigData.NumberProjects++;
                                }
                                else
                                {
                                    RunOnUiThread(() =>
                                    {
                                        var alert = new AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
                                        alert.SetTitle(Konfiguration.OperationalData.Sprache.Error_TooManyProjects);
                                        alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) => { });
                                        alert.Show();
                                    });
                                }
                            }
                        }
                        else
                        {
                            // With no projects yet, slot 0 is overwritten and the count is set to
                            // 1.
                            Konfiguration.KonfigData.Projekt[0].Projektname = ProjectName;
                            Konfiguration.KonfigData.Projekt[0].Username = UserName;
                            Konfiguration.OperationalData.SecretData.UserPasswort[0] = UserPassword;
                            Konfiguration.KonfigData.Projekt[0].Rootpath = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + ProjectName;
                            SelectedRootPath= Konfiguration.KonfigData.Projekt[0].Rootpath;
                            Konfiguration.KonfigData.NumberProjects = 1;
                        }
                        // When the project limit is reached, SelectedRootPath is still empty at
                        // this point, and no folder is created.
                        if (SelectedRootPath.Length > 0 && !System.IO.Directory.Exists(SelectedRootPath))
                        {
                            System.IO.Directory.CreateDirectory(SelectedRootPath);
                        }
                        // Saving happens before any dialog is shown, so the settings are stored
                        // even if the dialog is never confirmed.
                        Konfiguration.SaveData();
                        // This is the same SetValues call that ButtonAllgemeinClicked makes before
                        // showing that page.
                        Konfiguration.OperationalData.MenuAllgemein.SetValues();

                        // Dialogs are built inside RunOnUiThread so they are created on the UI
                        // thread. When the project limit was hit, this success dialog is queued
                        // after the limit error dialog.
                        RunOnUiThread(() =>
                        {
                            var alert = new AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
                            alert.SetTitle(Konfiguration.OperationalData.Sprache.Menu_QRCodeScanned);
                            // Confirming the success dialog opens the projects page.
                            alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) => { Konfiguration.OperationalData.Menu.StartQRScannerCallback(); });
                            alert.Show();
                        });
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            var alert = new AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
                            alert.SetTitle(Konfiguration.OperationalData.Sprache.Error_QRCodeScanFailed);
                            alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) => { });
                            alert.Show();
                        });

                    }
                }
            }
            catch(System.Exception)
            {
                // A scan or parse failure (an empty code, for example) gets the scan error text.
                Konfiguration.OperationalData.QRScannerActive = false;
                RunOnUiThread(() =>
                {
                    var alert = new AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
                    alert.SetTitle(Konfiguration.OperationalData.Sprache.Error_QRCodeScanFailed);
                    alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) => { });
                    alert.Show();
                });
            }


        }
        // ----------------------------------------------------------------------------------------------------------------
        private static bool IsWithinProjectsDirectory(string projectName)
        {
            // Both paths go through GetFullPath, which resolves "." and ".." segments. The base
            // keeps its trailing "/" so that a sibling folder whose name merely starts with the
            // same text cannot pass the prefix test.
            string basePath = System.IO.Path.GetFullPath(Konfiguration.OperationalData.StorageDirectoryProjects + "/");
            string fullPath = System.IO.Path.GetFullPath(Konfiguration.OperationalData.StorageDirectoryProjects + "/" + projectName);
            // The name must resolve strictly below the base. With base /p/, the name "a" gives
            // /p/a and passes, "../x" gives /x and fails, and an empty name gives /p/ itself and
            // fails the length test.
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
        // ----------------------------------------------------------------------------------------------------------------
        private void StartQRScannerCallback()
        {
            // The success dialog's OK leads here, so the scan flag is cleared again before the
            // projects page is shown.
            Konfiguration.OperationalData.QRScannerActive=false;
            Konfiguration.OperationalData.MenuProjekte.Show();
        } // StartQRScannerCallback
          // ----------------------------------------------------------------------------------------------------------------
        private void ButtonScanQRClicked()
        {
            // The flag is set before the scan starts, and it is cleared once the scanner has
            // returned.
            Konfiguration.OperationalData.QRScannerActive = true;
            // StartQRScanner is async void, so this call returns as soon as the scan is awaited.
            // Its own try/catch handles failures, because no exception can reach this caller.
            StartQRScanner();
        } // ButtonScanQRClicked
        // ----------------------------------------------------------------------------------------------------------------
        private void ButtonAllgemeinClicked()
        {
            // SetValues runs before Show on every visit to the page.
            Konfiguration.OperationalData.MenuAllgemein.SetValues();
            Konfiguration.OperationalData.MenuAllgemein.Show();
        }// ButtonAllgemeinClicked
        // ----------------------------------------------------------------------------------------------------------------
        private void ButtonProjekteClicked()
        {
            // This opens the same page that the scan success dialog leads to.
            Konfiguration.OperationalData.MenuProjekte.Show();
        }// ButtonProjekteClicked
        // ----------------------------------------------------------------------------------------------------------------
        public void ButtonZurueckClicked()
        {
            // Unlike the other handlers, this one is public; it hands control to the main
            // activity's ShowMain with true.
            Konfiguration.OperationalData.pMainActivity.ShowMain(true);
        }
        // ---------------------------------------------------------------------------------------------------------------- 
    }
}
