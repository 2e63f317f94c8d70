/*
 * Builds and shows a confirmation screen for removing one stored project entry, and carries out
 * the removal. Prepare creates the heading, the project-name label and two image buttons with text
 * laid over them, sized as percentages of the screen; IsPrepared reports whether that has run.
 * Show stores the chosen index, refills the shared root and button layouts held in
 * Konfiguration.OperationalData with those views, and writes in the project name. Prepare must run
 * before Show, because Show adds the fields Prepare creates. Delete closes the gap in the project
 * data, saves and returns to the project menu; Cancel returns without changing anything.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.IO;


namespace de.norrilin.welsalor
{
    [Activity()]
    public class CMenuDeleteProjekt : Activity
    {
        /// <summary>
        /// Index into Konfiguration.KonfigData.Projekt, set by Show and read by
        /// ButtonDeleteClicked, so a delete always acts on the entry shown most recently.
        /// </summary>
        private int Projektindex;

        private TextView pUeberschriftText;
        private RelativeLayout.LayoutParams UeberschriftEnableTextParams;

        private TextView pProjektnameText;
        private RelativeLayout.LayoutParams ProjektnameTextParams;

        private RelativeLayout DeleteButtonLayout;
        private RelativeLayout.LayoutParams DeleteButtonLayoutParams;

        private RelativeLayout CancelButtonLayout;
        private RelativeLayout.LayoutParams CancelButtonLayoutParams;


        public CMenuDeleteProjekt()
        {
            
        }

        /// <summary>
        /// Views are created once with pMainActivity as their context and reused by every Show
        /// call; calling Prepare again replaces every field with new views.
        /// </summary>
        public void Prepare()
        {
            pUeberschriftText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pUeberschriftText != null)
            {
                pUeberschriftText.Id = 9351;
                pUeberschriftText.Text = Konfiguration.OperationalData.Sprache.Menu_DeleteProjekt;
                pUeberschriftText.SetTypeface(null, TypefaceStyle.Bold);
                pUeberschriftText.SetTextColor(Android.Graphics.Color.ParseColor("#ffaa00"));
                // Text size is 4% of the screen height in pixels, using integer division: a height
                // of 1920 gives 7680 / 100 = 76 px.
                pUeberschriftText.SetTextSize(ComplexUnitType.Px, (Konfiguration.OperationalData.ScreenHeight * 4 / 100));

                UeberschriftEnableTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                UeberschriftEnableTextParams.AddRule(LayoutRules.CenterHorizontal);
                // The heading sits 3% of the height from the top, with a left margin of 10% of the
                // width; at 1080x1920 that is 57 px down and 108 px in.
                int margintop = Konfiguration.OperationalData.ScreenHeight * 3 / 100;
                int marginleft = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
                UeberschriftEnableTextParams.SetMargins(marginleft, margintop, 0, 0);
            }

            pProjektnameText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pProjektnameText != null)
            {
                pProjektnameText.Id = 9352;
                pProjektnameText.SetTypeface(null, TypefaceStyle.Bold);
                pProjektnameText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 3 / 100);
                pProjektnameText.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));

                ProjektnameTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ProjektnameTextParams.AddRule(LayoutRules.CenterHorizontal);
                // The name label sits a quarter of the way down the screen, for example 480 px at
                // a height of 1920.
                int margintop = Konfiguration.OperationalData.ScreenHeight * 25 / 100;
                int marginleft = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
                ProjektnameTextParams.SetMargins(marginleft, margintop, 0, 0);
            }

            ImageButton ButtonDelete1 = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView ButtonDeleteText1 = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (ButtonDelete1 != null && ButtonDeleteText1 != null)
            {
                ButtonDelete1.Id = 9354;
                ButtonDelete1.Click += delegate
                {
                    ButtonDeleteClicked();
                };
                // A long press runs the same delete as a tap.
                ButtonDelete1.LongClick += (sender, args) =>
                {
                    ButtonDeleteClicked();
                };
                ButtonDelete1.SetImageResource(Resource.Drawable.buttonempty);
                // Removing the default button background leaves only the blank image, which the
                // text view placed in the same spot turns into a labelled button.
                ButtonDelete1.Background = null;

                RelativeLayout.LayoutParams ButtonDelete1Param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ButtonDelete1Param.AddRule(LayoutRules.CenterHorizontal);
                ButtonDelete1Param.AddRule(LayoutRules.CenterVertical);


                ButtonDeleteText1.Id = 9355;
                ButtonDeleteText1.Text = Konfiguration.OperationalData.Sprache.Button_Delete;
                ButtonDeleteText1.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                
                RelativeLayout.LayoutParams ButtonDelete1TextParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ButtonDelete1TextParam.AddRule(LayoutRules.CenterHorizontal);
                ButtonDelete1TextParam.AddRule(LayoutRules.CenterVertical);

                // This wrapper centres both the image and its text on the same point, so the text
                // appears on top of the image; the button layout positions the wrapper as one
                // unit.
                DeleteButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                };

                DeleteButtonLayout.AddView(ButtonDelete1, ButtonDelete1Param);
                DeleteButtonLayout.AddView(ButtonDeleteText1, ButtonDelete1TextParam);


                DeleteButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // The Delete wrapper goes to the left edge of pButtonLayout and the Cancel wrapper
                // to the right edge.
                DeleteButtonLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                // The calculation uses double arithmetic and is then truncated, placing the button
                // row 75% of the way down: 1920 * 7.5 / 10 = 1440.
                int margintopOptions = (int)(Konfiguration.OperationalData.ScreenHeight * 7.5 / 10);
                DeleteButtonLayoutParams.SetMargins(0, margintopOptions, 0, 0);
            }

            ImageButton ButtonCancel = new ImageButton(Konfiguration.OperationalData.pMainActivity);
            TextView ButtonCancelText = new TextView(Konfiguration.OperationalData.pMainActivity);

            if (ButtonCancel != null && ButtonCancelText != null)
            {
                ButtonCancel.Id = 9356;
                ButtonCancel.Click += delegate
                {
                    ButtonCancelClicked();
                };
                ButtonCancel.LongClick += (sender, args) =>
                {
                    ButtonCancelClicked();
                };
                ButtonCancel.SetImageResource(Resource.Drawable.buttonempty);
                ButtonCancel.Background = null;

                RelativeLayout.LayoutParams ButtonCancelParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ButtonCancelParam.AddRule(LayoutRules.CenterHorizontal);
                ButtonCancelParam.AddRule(LayoutRules.CenterVertical);



                ButtonCancelText.Id = 9357;
                ButtonCancelText.Text = Konfiguration.OperationalData.Sprache.Button_Cancel;
                ButtonCancelText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));

                RelativeLayout.LayoutParams ButtonCancelTextParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ButtonCancelTextParam.AddRule(LayoutRules.CenterHorizontal);
                ButtonCancelTextParam.AddRule(LayoutRules.CenterVertical);

                CancelButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                };

                CancelButtonLayout.AddView(ButtonCancel, ButtonCancelParam);
                CancelButtonLayout.AddView(ButtonCancelText, ButtonCancelTextParam);


                CancelButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                CancelButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);
                int margintopOptions = (int)(Konfiguration.OperationalData.ScreenHeight * 7.5 / 10);
                CancelButtonLayoutParams.SetMargins(0, margintopOptions, 0, 0);
            }
        }

        /// <summary>
        /// Only the heading is checked, because it is the first view Prepare assigns.
        /// </summary>
        public bool IsPrepared()
        {
            if(pUeberschriftText != null)
            { 
                return true;
            }
            return false;
        }

        /// <summary>
        /// Index is not range-checked here, so the caller must pass a valid project position.
        /// </summary>
        public void Show(int Index)
        {
            Projektindex = Index;

            // Sets the current page value to 5 while this screen is open.
            Konfiguration.OperationalData.MenuSeite = 5;
            Konfiguration.OperationalData.pMainActivity.SetContentView(Resource.Layout.infoLayout);
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
            // Clearing both shared layouts detaches the views added by the previous screen.
            // Android will not add a view that already has a parent, so pButtonLayout and the
            // reused views on this screen can only be added again after these calls.
            Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
            Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();

            Konfiguration.OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftEnableTextParams);
            Konfiguration.OperationalData.pRootLayout.AddView(pProjektnameText, ProjektnameTextParams);

            // The label object is reused, so the name has to be set again on every Show.
            pProjektnameText.Text = Konfiguration.KonfigData.Projekt[Index].Projektname;

            Konfiguration.OperationalData.pButtonLayout.AddView(DeleteButtonLayout, DeleteButtonLayoutParams);
            Konfiguration.OperationalData.pButtonLayout.AddView(CancelButtonLayout, CancelButtonLayoutParams);

            RelativeLayout.LayoutParams ButtonLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            ButtonLayoutParam.AddRule(LayoutRules.CenterHorizontal);
            // The button row is added last, so it is drawn above the heading and name; its own
            // margins place it lower down the screen.
            Konfiguration.OperationalData.pRootLayout.AddView(Konfiguration.OperationalData.pButtonLayout, ButtonLayoutParam);

            Konfiguration.OperationalData.pMainActivity.SetContentView(Konfiguration.OperationalData.pRootLayout);
            // The background was cleared before the views were rebuilt and is set again only once
            // the root layout is shown.
            Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.settingsbg);
        }

        /// <summary>
        /// Removes entry Projektindex by moving every later entry down one slot, then reduces the
        /// count. For example, with NumberProjects 4 and index 1, the loop runs for i = 1 and 2: it
        /// copies 2 into 1 and 3 into 2, and the count becomes 3. Slot 3 still holds its old values
        /// but now lies beyond the count.
        /// </summary>
        private void ButtonDeleteClicked()
        {
            if ((Projektindex + 1) < Konfiguration.KonfigData.NumberProjects)
            {
                for (int i = Projektindex; i < (Konfiguration.KonfigData.NumberProjects - 1); i++)
                {
                    Konfiguration.KonfigData.Projekt[i].Projektname = Konfiguration.KonfigData.Projekt[i + 1].Projektname;
                    Konfiguration.KonfigData.Projekt[i].Username = Konfiguration.KonfigData.Projekt[i + 1].Username;

                    // Passwords are kept in a separate array in SecretData and are shifted in the
                    // same step, so position i still matches project i.
                    Konfiguration.OperationalData.SecretData.UserPasswort[i] = Konfiguration.OperationalData.SecretData.UserPasswort[i + 1];

                    Konfiguration.KonfigData.Projekt[i].Rootpath = Konfiguration.KonfigData.Projekt[i + 1].Rootpath;
                }
                Konfiguration.KonfigData.NumberProjects -= 1;

            }
            else
            {
                // When the last entry is deleted, for example index 3 of 4, nothing needs to move;
                // lowering the count alone drops that entry from the range in use.
                Konfiguration.KonfigData.NumberProjects -= 1;
            }

            // The shifted data and the new count are saved before the project list is shown again.
            Konfiguration.SaveData();

            Konfiguration.OperationalData.MenuProjekte.Show();
        }

        /// <summary>
        /// Returns to the project list without touching the project data or Projektindex.
        /// </summary>
        public void ButtonCancelClicked()
        {
            Konfiguration.OperationalData.MenuProjekte.Show();
        }
    }
}
