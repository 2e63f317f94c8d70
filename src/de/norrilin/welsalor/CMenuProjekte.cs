/*
 * Builds the projects menu: a heading, a create button, a back button, a project count and one row
 * per stored project with folder, edit and delete buttons. Prepare builds every view and its
 * layout parameters once, with enough rows for MaxNumberProjects, all sized and placed as
 * fractions of the screen size read from Konfiguration.OperationalData. Show must run after
 * Prepare. It clears the shared root and button layouts, adds back only the rows for the current
 * NumberProjects, and makes a ScrollView holding the root layout the content view. Each button
 * handler empties that ScrollView and then hands control to another menu object stored in
 * OperationalData. The class derives from Activity, but every view is created with the main
 * activity kept in OperationalData as its context.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Xamarin.Essentials;
using Android.Text.Method;
using Android.Graphics;
using Android.Util;
using Android.Provider;
using Android.Database;

namespace de.norrilin.welsalor
{
    public class CMenuProjekte : Activity
    {
        /// <summary>
        /// The heading and its placement are built in Prepare and added to the root layout in Show.
        /// </summary>
        TextView pUeberschriftText;
        RelativeLayout.LayoutParams UeberschriftTextParams;

        /// <summary>
        /// The create button is an icon with a label drawn over it, both inside
        /// NeuesProjektButtonLayout. The image and the label are kept as fields so Show can set
        /// their enabled or greyed look again.
        /// </summary>
        ImageButton pNeuesProjektButton;
        TextView pNeuesProjektButtonText;
        RelativeLayout NeuesProjektButtonLayout;
        RelativeLayout.LayoutParams NeuesProjektButtonLayoutParams;

        /// <summary>
        /// The back button's wrapper only; its image and label stay local to Prepare because Show
        /// never changes them.
        /// </summary>
        RelativeLayout ZurueckButtonLayout;
        RelativeLayout.LayoutParams ZurueckButtonLayoutParams;

        TextView pAnzahlProjekteText;
        RelativeLayout.LayoutParams AnzahlProjekteTextParams;

        /// <summary>
        /// The per-row arrays all have MaxNumberProjects slots, and slot i of every array belongs
        /// to project i. The row text and the folder, edit and delete buttons for one project share
        /// the same index.
        /// </summary>
        TextView[] pProjektText;
        RelativeLayout.LayoutParams[] ProjektTextParams;

        ImageButton[] pFolderButton;
        RelativeLayout.LayoutParams[] FolderButtonLayoutParams;

        ImageButton[] pEditButton;
        RelativeLayout.LayoutParams[] EditButtonLayoutParams;

        ImageButton[] pDeleteButton;
        RelativeLayout.LayoutParams[] DeleteButtonLayoutParams;

        /// <summary>
        /// This becomes the content view in Show and holds the shared root layout. Every handler
        /// empties it first, so the root layout loses its parent before another screen adds it
        /// elsewhere.
        /// </summary>
        ScrollView ProjekteScrollView;

        public CMenuProjekte()
        {
        }

        /// <summary>
        /// Creates every view once, with enough row slots for the maximum number of projects, so
        /// Show only has to attach them. Show dereferences these fields, so Prepare must run before
        /// the first Show.
        /// </summary>
        public void Prepare()
        {
            ////////////////////////////////////////////////////////////////////////////
            ///Überschrift erstellen
            ////////////////////////////////////////////////////////////////////////////

            pUeberschriftText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (null != pUeberschriftText)
            {
                // Each id is a small number plus 9000. The row texts use 9260 to 9269 for indices
                // 0 to 9, the edit buttons 9270 to 9279 and the delete buttons 9280 to 9289. Each
                // row text id must be set before the buttons' RightOf rules read it.
                pUeberschriftText.Id = 251 + 9000;
                pUeberschriftText.Text = Konfiguration.OperationalData.Sprache.Button_Projekte;
                pUeberschriftText.SetTypeface(null, TypefaceStyle.Bold);
                pUeberschriftText.SetTextColor(Color.ParseColor("#ffaa00"));
                // The size is given in raw pixels as 4% of the screen height, using integer
                // arithmetic. For example, a height of 1920 gives 1920*4/100 = 76 px, because 76.8
                // is cut down.
                pUeberschriftText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 4 / 100);

                UeberschriftTextParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                UeberschriftTextParams.AddRule(LayoutRules.CenterHorizontal);

                // The top margin is 3% of the height and the left margin is 10% of the width. For
                // example, 1920 x 1080 gives 57 px and 108 px.
                int topMargin = Konfiguration.OperationalData.ScreenHeight * 3 / 100;
                int leftMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
                UeberschriftTextParams.SetMargins(leftMargin, topMargin, 0, 0);
            }
            ///////////////////////////////////////////////////////////////////////////
            ///Neues Projekt - Button erstellen
            ///////////////////////////////////////////////////////////////////////////

            pNeuesProjektButton = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            pNeuesProjektButtonText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (null != pNeuesProjektButton && null != pNeuesProjektButtonText)
            {
                pNeuesProjektButton.Id = 252 + 9000;

                // A long press triggers the same action as a normal tap.
                pNeuesProjektButton.Click += (e, i) =>
                {
                    ButtonNeuesProjektClicked();
                };

                pNeuesProjektButton.LongClick += (e, i) =>
                {
                    ButtonNeuesProjektClicked();
                };

                // The create button looks active only while a project slot is free. Show repeats
                // this check because the count can change between Prepare and later calls to Show.
                if (Konfiguration.KonfigData.NumberProjects < Konfiguration.KonfigData.MaxNumberProjects)
                {
                    pNeuesProjektButton.SetImageResource(Resource.Drawable.menu_main_button_icon_create_pressed);
                }
                else
                {
                    pNeuesProjektButton.SetImageResource(Resource.Drawable.menu_main_button_icon_create_idle);
                }
                // Setting the background to null removes the standard button frame, so only the
                // drawable is visible.
                pNeuesProjektButton.Background = null;

                RelativeLayout.LayoutParams NeuesProjektButtonParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                NeuesProjektButtonParams.AddRule(LayoutRules.CenterHorizontal);
                NeuesProjektButtonParams.AddRule(LayoutRules.CenterVertical);

                pNeuesProjektButtonText.Id = 253 + 9000;
                pNeuesProjektButtonText.Text = Konfiguration.OperationalData.Sprache.Button_Create;
                if (Konfiguration.KonfigData.NumberProjects < Konfiguration.KonfigData.MaxNumberProjects)
                {
                    pNeuesProjektButtonText.SetTextColor(Color.ParseColor("#FF0000"));
                }
                else
                {
                    pNeuesProjektButtonText.SetTextColor(Color.ParseColor("#C0C0C0"));
                }

                RelativeLayout.LayoutParams NeuesProjektButtonTextParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                NeuesProjektButtonTextParams.AddRule(LayoutRules.CenterHorizontal);
                NeuesProjektButtonTextParams.AddRule(LayoutRules.CenterVertical);

                // Both the image and its label are centred in this wrapper, so the text sits on
                // top of the icon. The wrapper is the unit that Show adds to the button layout.
                NeuesProjektButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                NeuesProjektButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);

                NeuesProjektButtonLayout.AddView(pNeuesProjektButton, NeuesProjektButtonParams);
                NeuesProjektButtonLayout.AddView(pNeuesProjektButtonText, NeuesProjektButtonTextParams);

                NeuesProjektButtonLayoutParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                NeuesProjektButtonLayoutParams.AddRule(LayoutRules.AlignParentLeft);

                // The button sits a tenth of the screen height below the top. For example, a
                // height of 1920 gives 192 px. The back button uses the same margin so the two
                // line up left and right.
                int topMargin = Konfiguration.OperationalData.ScreenHeight / 10;
                NeuesProjektButtonLayoutParams.SetMargins(0, topMargin, 0, 0);


            }
            ///////////////////////////////////////////////////////////////////////////
            ///Zurueck-Button erstellen
            ///////////////////////////////////////////////////////////////////////////

            ImageButton ZurueckButton = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView ZurueckButtonText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (null != ZurueckButton && null != ZurueckButtonText)
            {
                ZurueckButton.Id = 254 + 9000;

                // As with the create button, a tap and a long press both return to the main menu.
                ZurueckButton.Click += (e, i) =>
                {
                    ButtonBackClicked();
                };

                ZurueckButton.LongClick += (e, i) =>
                {
                    ButtonBackClicked();
                };

                ZurueckButton.SetImageResource(Resource.Drawable.menu_main_button_icon_create_pressed);
                ZurueckButton.Background = null;

                RelativeLayout.LayoutParams ZurueckButtonParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                ZurueckButtonParams.AddRule(LayoutRules.CenterHorizontal);
                ZurueckButtonParams.AddRule(LayoutRules.CenterVertical);

                ZurueckButtonText.Id = 255 + 9000;
                ZurueckButtonText.Text = Konfiguration.OperationalData.Sprache.Button_Zurueck;
                ZurueckButtonText.SetTextColor(Color.ParseColor("#FF0000"));

                RelativeLayout.LayoutParams ZurueckButtonTextParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                ZurueckButtonTextParams.AddRule(LayoutRules.CenterHorizontal);
                ZurueckButtonTextParams.AddRule(LayoutRules.CenterVertical);

                ZurueckButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
                ZurueckButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);

                ZurueckButtonLayout.AddView(ZurueckButton, ZurueckButtonParams);
                ZurueckButtonLayout.AddView(ZurueckButtonText, ZurueckButtonTextParams);

                ZurueckButtonLayoutParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                // Aligned to the right edge, opposite the create button, which is aligned to the
                // left.
                ZurueckButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);

                int topMargin = Konfiguration.OperationalData.ScreenHeight / 10;
                ZurueckButtonLayoutParams.SetMargins(0, topMargin, 0, 0);


            }
            ///////////////////////////////////////////////////////////////////////////
            ///Anzahl-Projekte-Text erstellen
            ///////////////////////////////////////////////////////////////////////////

            pAnzahlProjekteText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (null != pAnzahlProjekteText)
            {
                pAnzahlProjekteText.Id = 256 + 9000;
                // The format "{0:0}" prints the count with no decimals. For example, 3 projects
                // gives the localised label followed by " : 3". Show rebuilds this text because
                // the count may have changed.
                pAnzahlProjekteText.Text = Konfiguration.OperationalData.Sprache.Common_NumberProjects + String.Format(" : {0:0}", Konfiguration.KonfigData.NumberProjects);
                pAnzahlProjekteText.SetTypeface(null, TypefaceStyle.Bold);
                pAnzahlProjekteText.SetTextColor(Color.ParseColor("#ffaa00"));
                // The font is 3% of the screen height in pixels, and the label sits 30% of the
                // height down, above the first row.
                pAnzahlProjekteText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 3 / 100);

                AnzahlProjekteTextParams = new RelativeLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);
                AnzahlProjekteTextParams.AddRule(LayoutRules.CenterHorizontal);

                int topMargin = Konfiguration.OperationalData.ScreenHeight * 30 / 100;
                int leftMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
                AnzahlProjekteTextParams.SetMargins(leftMargin, topMargin, 0, 0);
            }

            ///////////////////////////////////////////////////////////////////////////
            ///Projekt-Texte erstellen
            ///////////////////////////////////////////////////////////////////////////
            pProjektText = new TextView[Konfiguration.KonfigData.MaxNumberProjects];
            ProjektTextParams = new RelativeLayout.LayoutParams[Konfiguration.KonfigData.MaxNumberProjects];

            for (int i = 0; i < Konfiguration.KonfigData.MaxNumberProjects; i++)
            {
                pProjektText[i] = new TextView(Konfiguration.OperationalData.pMainActivity);

                if (null != pProjektText[i])
                {
                    pProjektText[i].Id = 260 + i + 9000;
                    pProjektText[i].SetTypeface(null, TypefaceStyle.Bold);
                    pProjektText[i].SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
                    pProjektText[i].SetTextColor(Color.ParseColor("#FFFFFF"));

                    ProjektTextParams[i] = new RelativeLayout.LayoutParams(
                    LinearLayout.LayoutParams.WrapContent,
                    LinearLayout.LayoutParams.WrapContent);

                    // Row i starts (40 + 10·i)% of the screen height down, so rows are 10% apart.
                    // For example, with a height of 1920, row 2 gets 1920*60/100 = 1152 px.
                    int topMargin = Konfiguration.OperationalData.ScreenHeight * (40 + 10 * i) / 100;
                    int leftMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
                    ProjektTextParams[i].SetMargins(leftMargin, topMargin, 0, 0);
                }
            }
            ///////////////////////////////////////////////////////////////////////////
            ///Ordner-Buttons erstellen und platzieren
            ///////////////////////////////////////////////////////////////////////////

            pFolderButton = new ImageButton[Konfiguration.KonfigData.MaxNumberProjects];
            FolderButtonLayoutParams = new RelativeLayout.LayoutParams[Konfiguration.KonfigData.MaxNumberProjects];

            for (int i = 0; i < Konfiguration.KonfigData.MaxNumberProjects; i++)
            {
                pFolderButton[i] = new ImageButton(Konfiguration.OperationalData.pMainActivity);

                if (null != pFolderButton[i])
                {
                    // The lambda's second parameter, also named i, is the event argument and not
                    // the loop index. For that reason each case binds a fixed method per index.
                    // Only indices 0 to 9 get a click handler.
                    switch (i)
                    {
                        case 0: pFolderButton[i].Click += (e, i) => { Folder0Pressed(); }; break;
                        case 1: pFolderButton[i].Click += (e, i) => { Folder1Pressed(); }; break;
                        case 2: pFolderButton[i].Click += (e, i) => { Folder2Pressed(); }; break;
                        case 3: pFolderButton[i].Click += (e, i) => { Folder3Pressed(); }; break;
                        case 4: pFolderButton[i].Click += (e, i) => { Folder4Pressed(); }; break;
                        case 5: pFolderButton[i].Click += (e, i) => { Folder5Pressed(); }; break;
                        case 6: pFolderButton[i].Click += (e, i) => { Folder6Pressed(); }; break;
                        case 7: pFolderButton[i].Click += (e, i) => { Folder7Pressed(); }; break;
                        case 8: pFolderButton[i].Click += (e, i) => { Folder8Pressed(); }; break;
                        case 9: pFolderButton[i].Click += (e, i) => { Folder9Pressed(); }; break;

                    }

                    pFolderButton[i].SetImageResource(Resource.Drawable.menu_projekte_button_icon_projektordner_idle);
                    pFolderButton[i].Background = null;

                    FolderButtonLayoutParams[i] = new RelativeLayout.LayoutParams(
                    LinearLayout.LayoutParams.WrapContent,
                    LinearLayout.LayoutParams.WrapContent);
                    // The left margin is 48% of the width, cast down to int. For example, a width
                    // of 1080 gives 518.4, which becomes 518. The top margin uses 38 + 10·i
                    // instead of 40 + 10·i, placing the button 2% of the height above its row
                    // text. For row 2 at a height of 1920 that is 1113 px against 1152 px.
                    FolderButtonLayoutParams[i].AddRule(LayoutRules.RightOf, pProjektText[i].Id);

                    int leftMargin = (int)(Konfiguration.OperationalData.ScreenWidth * 4.8 / 10);
                    int topMargin = Konfiguration.OperationalData.ScreenHeight * (38 + 10 * i) / 100;
                    FolderButtonLayoutParams[i].SetMargins(leftMargin, topMargin, 0, 0);
                }
            }
            ///////////////////////////////////////////////////////////////////////////
            ///Edit-Buttons erstellen und platzieren
            ///////////////////////////////////////////////////////////////////////////
            pEditButton = new ImageButton[Konfiguration.KonfigData.MaxNumberProjects];
            EditButtonLayoutParams = new RelativeLayout.LayoutParams[Konfiguration.KonfigData.MaxNumberProjects];

            for (int i = 0; i < Konfiguration.KonfigData.MaxNumberProjects; i++)
            {
                pEditButton[i] = new ImageButton(Konfiguration.OperationalData.pMainActivity);

                if (null != pEditButton[i])
                {
                    pEditButton[i].Id = 270 + i + 9000;

                    switch (i)
                    {
                        case 0: pEditButton[i].Click += (e, i) => { Edit0Pressed();  }; break;
                        case 1: pEditButton[i].Click += (e, i) => { Edit1Pressed(); }; break;
                        case 2: pEditButton[i].Click += (e, i) => { Edit2Pressed(); }; break;
                        case 3: pEditButton[i].Click += (e, i) => { Edit3Pressed(); }; break;
                        case 4: pEditButton[i].Click += (e, i) => { Edit4Pressed(); }; break;
                        case 5: pEditButton[i].Click += (e, i) => { Edit5Pressed(); }; break;
                        case 6: pEditButton[i].Click += (e, i) => { Edit6Pressed(); }; break;
                        case 7: pEditButton[i].Click += (e, i) => { Edit7Pressed(); }; break;
                        case 8: pEditButton[i].Click += (e, i) => { Edit8Pressed(); }; break;
                        case 9: pEditButton[i].Click += (e, i) => { Edit9Pressed(); }; break;

                    }

                    pEditButton[i].SetImageResource(Resource.Drawable.menu_projekte_button_icon_edit_pressed);
                    pEditButton[i].Background = null;

                    EditButtonLayoutParams[i] = new RelativeLayout.LayoutParams(
                    LinearLayout.LayoutParams.WrapContent,
                    LinearLayout.LayoutParams.WrapContent);
                    EditButtonLayoutParams[i].AddRule(LayoutRules.RightOf, pProjektText[i].Id);

                    // The edit buttons sit at 65% of the width, for example 702 px at a width of
                    // 1080. They use the same top margin as the folder buttons so the three icons
                    // of a row line up.
                    int leftMargin = (int)(Konfiguration.OperationalData.ScreenWidth * 6.5 / 10);
                    int topMargin = Konfiguration.OperationalData.ScreenHeight * (38 + 10 * i) / 100;
                    EditButtonLayoutParams[i].SetMargins(leftMargin, topMargin, 0, 0);
                }
            }
            ///////////////////////////////////////////////////////////////////////////
            ///Delete-Buttons erstellen und platzieren
            ///////////////////////////////////////////////////////////////////////////
            pDeleteButton = new ImageButton[Konfiguration.KonfigData.MaxNumberProjects];
            DeleteButtonLayoutParams = new RelativeLayout.LayoutParams[Konfiguration.KonfigData.MaxNumberProjects];

            for (int i = 0; i < Konfiguration.KonfigData.MaxNumberProjects; i++)
            {
                pDeleteButton[i] = new ImageButton(Konfiguration.OperationalData.pMainActivity);

                if (null != pDeleteButton[i])
                {
                    pDeleteButton[i].Id = 280 + i + 9000;

                    // As with the folder buttons, each index 0 to 9 is bound to its own fixed
                    // method, and any higher index gets no handler.
                    switch (i)
                    {
                        case 0: pDeleteButton[i].Click += (e, i) => { Delete0Pressed(); }; break;
                        case 1: pDeleteButton[i].Click += (e, i) => { Delete1Pressed(); }; break;
                        case 2: pDeleteButton[i].Click += (e, i) => { Delete2Pressed(); }; break;
                        case 3: pDeleteButton[i].Click += (e, i) => { Delete3Pressed(); }; break;
                        case 4: pDeleteButton[i].Click += (e, i) => { Delete4Pressed(); }; break;
                        case 5: pDeleteButton[i].Click += (e, i) => { Delete5Pressed(); }; break;
                        case 6: pDeleteButton[i].Click += (e, i) => { Delete6Pressed(); }; break;
                        case 7: pDeleteButton[i].Click += (e, i) => { Delete7Pressed(); }; break;
                        case 8: pDeleteButton[i].Click += (e, i) => { Delete8Pressed(); }; break;
                        case 9: pDeleteButton[i].Click += (e, i) => { Delete9Pressed(); }; break;

                    }

                    pDeleteButton[i].SetImageResource(Resource.Drawable.menu_projekte_button_icon_loeschen_pressed);
                    pDeleteButton[i].Background = null;

                    DeleteButtonLayoutParams[i] = new RelativeLayout.LayoutParams(
                    LinearLayout.LayoutParams.WrapContent,
                    LinearLayout.LayoutParams.WrapContent);
                    DeleteButtonLayoutParams[i].AddRule(LayoutRules.RightOf, pProjektText[i].Id);

                    // The delete buttons sit at 82% of the width, for example 885 px at a width of
                    // 1080, because 885.6 is cut down.
                    int leftMargin = (int)(Konfiguration.OperationalData.ScreenWidth * 8.2 / 10);
                    int topMargin = Konfiguration.OperationalData.ScreenHeight * (38 + 10 * i) / 100;
                    DeleteButtonLayoutParams[i].SetMargins(leftMargin, topMargin, 0, 0);
                }
            }
            ///////////////////////////////////////////////////////////////////////////
            ///Projekte-ScrollView erstellen
            ///////////////////////////////////////////////////////////////////////////

            ProjekteScrollView = new ScrollView(Konfiguration.OperationalData.pMainActivity);

        }
        /// <summary>
        /// Only the heading field is checked. It is assigned at the start of Prepare, so a non-null
        /// value means Prepare has been called.
        /// </summary>
        public bool IsPrepared()
        {
            if (null != pUeberschriftText)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public void Show()
        {
            // Records in shared state that page 3, this menu, is the active one.
            Konfiguration.OperationalData.MenuSeite = 3;

            // This content view is replaced by the scroll view further down in the same call.
            Konfiguration.OperationalData.pMainActivity.SetContentView(Resource.Layout.activity_menu);

            // Both shared layouts are cleared before anything is added. Android throws if a view
            // that already has a parent is added again. Clearing the root also detaches the button
            // layout that the last Show put inside it.
            Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
            // Resource 0 removes any background from the root layout. The screen's background is
            // set on the scroll view instead.
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);

            Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();

            Konfiguration.OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftTextParams);

            Konfiguration.OperationalData.pButtonLayout.AddView(NeuesProjektButtonLayout, NeuesProjektButtonLayoutParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(ZurueckButtonLayout, ZurueckButtonLayoutParams);

            // The create button's look is set again from the current count, because projects may
            // have been added or deleted since Prepare. At the maximum it gets the idle image and
            // grey text.
            if (Konfiguration.KonfigData.NumberProjects < Konfiguration.KonfigData.MaxNumberProjects)
            {
                pNeuesProjektButton.SetImageResource(Resource.Drawable.menu_main_button_icon_create_pressed);
                pNeuesProjektButtonText.SetTextColor(Color.ParseColor("#FF0000"));
            }
            else
            {
                pNeuesProjektButton.SetImageResource(Resource.Drawable.menu_main_button_icon_create_idle);
                pNeuesProjektButtonText.SetTextColor(Color.ParseColor("#C0C0C0"));
            }

            pAnzahlProjekteText.Text = (Konfiguration.OperationalData.Sprache.Common_NumberProjects + String.Format(" : {0:0}", Konfiguration.KonfigData.NumberProjects));
            Konfiguration.OperationalData.pRootLayout.AddView(pAnzahlProjekteText, AnzahlProjekteTextParams);

            // Only slots 0 to NumberProjects-1 are shown, each labelled with that project's name.
            // NumberProjects must not exceed MaxNumberProjects or the Projekt entries, or the
            // indexing throws. With 0 projects, only the heading, the count and the two buttons
            // appear.
            for (int i = 0; i < Konfiguration.KonfigData.NumberProjects; i++)
            {
                Konfiguration.OperationalData.pRootLayout.AddView(pProjektText[i], ProjektTextParams[i]);
                pProjektText[i].Text = Konfiguration.KonfigData.Projekt[i].Projektname;

                // The row text goes into the root layout, while its three buttons go into the
                // button layout, which is laid over the root below.
                Konfiguration.OperationalData.pButtonLayout.AddView(pFolderButton[i], FolderButtonLayoutParams[i]);
                Konfiguration.OperationalData.pButtonLayout.AddView(pEditButton[i], EditButtonLayoutParams[i]);
                Konfiguration.OperationalData.pButtonLayout.AddView(pDeleteButton[i], DeleteButtonLayoutParams[i]);
            }


            // The button layout is added to the root last, centred horizontally, so it and all the
            // buttons added to it appear together.
            RelativeLayout.LayoutParams pButtonTableLayoutParams = new RelativeLayout.LayoutParams(
            LinearLayout.LayoutParams.WrapContent,
            LinearLayout.LayoutParams.WrapContent);
            pButtonTableLayoutParams.AddRule(LayoutRules.CenterHorizontal);

            Konfiguration.OperationalData.pRootLayout.AddView(Konfiguration.OperationalData.pButtonLayout, pButtonTableLayoutParams);

            // The scroll view replaces the content view, so the whole menu can scroll when the
            // rows do not fit. The root layout must have no parent at this point, which the
            // handlers ensure by emptying the scroll view before they leave this screen.
            Konfiguration.OperationalData.pMainActivity.SetContentView(ProjekteScrollView);

            ProjekteScrollView.AddView(Konfiguration.OperationalData.pRootLayout);

            //aktuell immer noch Drawable verwendet.
            ProjekteScrollView.SetBackgroundResource(Resource.Drawable.bildschirm_hintergrund);

        }

        /// <summary>
        /// Opens the edit menu for the next free slot, index NumberProjects, with the flag true.
        /// For example, with 3 of 10 projects it opens slot 3. When the list is full nothing
        /// happens, which matches the greyed button.
        /// </summary>
        private void ButtonNeuesProjektClicked()
        {
                if (Konfiguration.KonfigData.NumberProjects < Konfiguration.KonfigData.MaxNumberProjects)
                {
                    ProjekteScrollView.RemoveAllViews();
                    Konfiguration.OperationalData.MenuEditProjekt.Show(Konfiguration.KonfigData.NumberProjects, true);
                }
        }

        /// <summary>
        /// The Folder0Pressed to Folder9Pressed methods each pass their own fixed index to
        /// ButtonFolderClicked, because the click lambdas cannot use the loop index.
        /// </summary>
        public void Folder0Pressed()
        {
            ButtonFolderClicked(0);
        }
        public void Folder1Pressed()
        {
            ButtonFolderClicked(1);
        }
        public void Folder2Pressed()
        {
            ButtonFolderClicked(2);
        }
        public void Folder3Pressed()
        {
            ButtonFolderClicked(3);
        }
        public void Folder4Pressed()
        {
            ButtonFolderClicked(4);
        }
        public void Folder5Pressed()
        {
            ButtonFolderClicked(5);
        }
        public void Folder6Pressed()
        {
            ButtonFolderClicked(6);
        }
        public void Folder7Pressed()
        {
            ButtonFolderClicked(7);
        }
        public void Folder8Pressed()
        {
            ButtonFolderClicked(8);
        }
        public void Folder9Pressed()
        {
            ButtonFolderClicked(9);
        }
        /// <summary>
        /// Releases the shared root layout from the scroll view, then opens the folder menu for
        /// project Index with the flag true.
        /// </summary>
        private void ButtonFolderClicked(int Index)
        {
            ProjekteScrollView.RemoveAllViews();
            Konfiguration.OperationalData.MenuProjektFolder.Show(Index, true);
        }

        /// <summary>
        /// The Edit0Pressed to Edit9Pressed methods each forward their fixed index to
        /// ButtonEditClicked.
        /// </summary>
        public void Edit0Pressed()
        {
            ButtonEditClicked(0);
        }
        public void Edit1Pressed()
        {
            ButtonEditClicked(1);
        }
        public void Edit2Pressed()
        {
            ButtonEditClicked(2);
        }
        public void Edit3Pressed()
        {
            ButtonEditClicked(3);
        }
        public void Edit4Pressed()
        {
            ButtonEditClicked(4);
        }
        public void Edit5Pressed()
        {
            ButtonEditClicked(5);
        }
        public void Edit6Pressed()
        {
            ButtonEditClicked(6);
        }
        public void Edit7Pressed()
        {
            ButtonEditClicked(7);
        }
        public void Edit8Pressed()
        {
            ButtonEditClicked(8);
        }
        public void Edit9Pressed()
        {
            ButtonEditClicked(9);
        }
        /// <summary>
        /// Opens the same menu used for creating a project, but for the existing slot Index and
        /// with the flag false where creation passes true.
        /// </summary>
        private void ButtonEditClicked(int Index)
        {
            ProjekteScrollView.RemoveAllViews();
            Konfiguration.OperationalData.MenuEditProjekt.Show(Index, false);
        }

        /// <summary>
        /// The Delete0Pressed to Delete9Pressed methods each forward their fixed index to
        /// ButtonDeleteClicked.
        /// </summary>
        public void Delete0Pressed()
        {
            ButtonDeleteClicked(0);
        }
        public void Delete1Pressed()
        {
            ButtonDeleteClicked(1);
        }
        public void Delete2Pressed()
        {
            ButtonDeleteClicked(2);
        }
        public void Delete3Pressed()
        {
            ButtonDeleteClicked(3);
        }
        public void Delete4Pressed()
        {
            ButtonDeleteClicked(4);
        }
        public void Delete5Pressed()
        {
            ButtonDeleteClicked(5);
        }
        public void Delete6Pressed()
        {
            ButtonDeleteClicked(6);
        }
        public void Delete7Pressed()
        {
            ButtonDeleteClicked(7);
        }
        public void Delete8Pressed()
        {
            ButtonDeleteClicked(8);
        }
        public void Delete9Pressed()
        {
            ButtonDeleteClicked(9);
        }
        /// <summary>
        /// Empties the scroll view, then passes only the row index to the delete menu.
        /// </summary>
        private void ButtonDeleteClicked(int Index)
        {
            ProjekteScrollView.RemoveAllViews();
            Konfiguration.OperationalData.MenuDeleteProjekt.Show(Index);
        }

        /// <summary>
        /// Empties the scroll view so the main menu can reuse the shared layouts, then shows the
        /// main menu again.
        /// </summary>
        public void ButtonBackClicked()
        {
            ProjekteScrollView.RemoveAllViews();
            Konfiguration.OperationalData.Menu.Show();
        }
    }
}
