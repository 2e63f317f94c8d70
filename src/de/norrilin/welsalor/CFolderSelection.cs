/*
 * Lets the user tick which server folders belong to a project and writes the ticked names to that
 * project's folder XML file. Prepare must run once to build the heading and the list view.
 * SetLists then hands over the server folder names together with the folders already chosen, and
 * Show is called with the project index. A tap on a row flips the matching entry in FolderSelected
 * and redraws the list through FolderListAdapter. ButtonZurueckClicked saves the ticked names as
 * Folder1, Folder2, ... and returns to the project folder menu. All views are placed into the
 * shared root layout held in Konfiguration.OperationalData.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Android.Graphics;
using Android.Runtime;
using EVBERA;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Its views are built on the main activity from OperationalData, not on this activity's own
    /// context.
    /// </summary>
    public class CFolderSelection: Activity
    {
        private TextView pUeberschriftText;
        private RelativeLayout.LayoutParams UeberschriftTextParams;

        private ListView FileView;
        private RelativeLayout.LayoutParams FileViewParams;

        FolderListAdapter _adapter;

        /// <summary>
        /// Server folder names as passed to SetLists; only the first AnzahlVerzeichnisseServer
        /// entries are read.
        /// </summary>
        string[] VerzeichnisseServer;
        int AnzahlVerzeichnisseServer;

        /// <summary>
        /// Parallel to VerzeichnisseServer: entry i is true when folder i is ticked. The same array
        /// is handed to the adapter, which colours the rows from it.
        /// </summary>
        bool[] FolderSelected;

        /// <summary>
        /// Project whose folder file is written on return; it is set by Show.
        /// </summary>
        int ProjectIndex;

        CXML XMLBuffer;

        /// <summary>
        /// Constructor
        /// </summary>
        public CFolderSelection()
        {
            XMLBuffer = new CXML();
        }

        /// <summary>
        /// Alle Labels, Buttons etc. vorbereiten
        /// </summary>
        public void Prepare()
        {
            // Ueberschrift -------------------------------------------------------------------------
            pUeberschriftText = new TextView(Konfiguration.OperationalData.pMainActivity);
            if (pUeberschriftText != null)
            {

                pUeberschriftText.Text = Konfiguration.OperationalData.Sprache.Button_SelectFolders;
                pUeberschriftText.SetTypeface(null, TypefaceStyle.Bold);
                pUeberschriftText.SetTextColor(Color.ParseColor("#ffaa00"));
                // The size is 4 percent of the screen height in pixels, for example 1920 * 4 / 100
                // = 76 px.
                pUeberschriftText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 4 / 100);

                UeberschriftTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                UeberschriftTextParams.AddRule(LayoutRules.CenterHorizontal);
                int TopMargin = Konfiguration.OperationalData.ScreenHeight * 3 / 100;
                UeberschriftTextParams.SetMargins(0, TopMargin, 0, 0);
            }

            FileView = new ListView(Konfiguration.OperationalData.pMainActivity);
            if (FileView != null)
            {
                // The adapter starts with no rows; RefreshFilesList fills it once the lists are
                // known.
                _adapter = new FolderListAdapter(Konfiguration.OperationalData.pMainActivity, new string[0]);
                FileView.Adapter = _adapter;
                // The row position is used directly as the index into FolderSelected, so rows must
                // stay in the same order as VerzeichnisseServer.
                FileView.ItemClick += (sender, e) => OnListItemClick(e.Position);

                FileViewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                FileViewParams.AddRule(LayoutRules.CenterHorizontal);
                // The list starts 15 percent of the screen height from the top, for example 288 px
                // at 1920, which leaves room for the heading placed at 3 percent.
                int TopMargin = (Konfiguration.OperationalData.ScreenHeight * 15 ) / 100;
                int SideMargin = (Konfiguration.OperationalData.ScreenWidth * 3) / 100;
                FileViewParams.SetMargins(SideMargin, TopMargin, SideMargin, 0);
            }
        }

        /// <summary>
        /// Status ob alle Labels bereits vorbereitet wurden
        /// </summary>
        public bool IsPrepared()
        {
            // Only the heading is checked, because Prepare creates it before the list view.
            if (pUeberschriftText != null)
            {
                return true;
            }

            return false;
        }

        private void OnListItemClick(int position)
        {
            // Flipping works on the shared array, so the redraw below shows the new colour without
            // copying any state.
            FolderSelected[position] = !FolderSelected[position];
            RefreshFilesList();
        }

        /// <summary>
        /// Beide Listen kopieren
        /// </summary>
        public void SetLists(string[] Server, string[] Ausgewaehlt, int ServerAnzahl, int AusgewaehltAnzahl)
        {
            VerzeichnisseServer = Server;
            AnzahlVerzeichnisseServer = ServerAnzahl;

            // Every flag starts false and becomes true only when the server name also appears
            // among the first AusgewaehltAnzahl chosen names. For example, Server {"A","B"} with
            // Ausgewaehlt {"B"} gives {false,true}. Chosen names that are missing on the server
            // are dropped.
            FolderSelected = new bool[ServerAnzahl];

            for (int i=0;i< ServerAnzahl;i++)
            {
                if (AusgewaehltAnzahl > 0)
                {
                    for (int j=0;j< AusgewaehltAnzahl;j++)
                    {
                        if (Server[i] == Ausgewaehlt[j])
                        {
                            FolderSelected[i] = true;
                            // Setting j past the bound ends the inner search after the first
                            // match.
                            j = AusgewaehltAnzahl + 1;
                        }
                    }
                }
                else
                {
                    FolderSelected[i] = false;
                }
                    
            }
        }

        /// <summary>
        /// Anzeige der Dateien aktualisieren
        /// </summary>
        public void RefreshFilesList()
        {
            // The adapter and the list view are touched only on the UI thread.
            RunOnUiThread(() =>
            {
                IList<string> list = new List<string>();

                // A fresh list is built on every call, because AddFolderList clears the adapter
                // and adds every item again.
                for (int i = 0; i < AnzahlVerzeichnisseServer; i++)
                {
                    list.Add(VerzeichnisseServer[i]);
                }

                _adapter.AddFolderList(list, FolderSelected);
                FileView.RefreshDrawableState();
            });
        }

        /// <summary>
        /// Ordnerliste anzeigen
        /// </summary>
        public void Show(int Index)
        {
            // Menu page number recorded for the shared menu state.
            Konfiguration.OperationalData.MenuSeite = 8;

            ProjectIndex = Index;
            RunOnUiThread(() =>
            {
                // The layout resource is set first so that the root and button layouts held in
                // OperationalData exist before they are cleared and refilled. The root layout is
                // then set again as the content view.
                Konfiguration.OperationalData.pMainActivity.SetContentView(Resource.Layout.ItemFilesProperties);
                Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
                Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
                Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();

                Konfiguration.OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftTextParams);
                Konfiguration.OperationalData.pRootLayout.AddView(FileView, FileViewParams);

                Konfiguration.OperationalData.pMainActivity.SetContentView(Konfiguration.OperationalData.pRootLayout);
                Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.Background);
            });

           // This is queued after the layout change above, so the rows are filled once the list is
           // attached.
           RefreshFilesList();
        }

        /// <summary>
        /// Button Zurücknklickverarbeiten
        /// </summary>
        public void ButtonZurueckClicked()
        {
            // The file name is built from the project name, for example
            // "<config>/Folders_Alpha.xml". LoadFoldersForProject and VerifyFoldersForProject in
            // Konfiguration read the same path.
            string FolderFileString = Konfiguration.OperationalData.StorageDirectoryConfig + string.Format("/Folders_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjectIndex].Projektname);
            string TagString;
            // The whole file is recreated, so folders that were unticked disappear from it.
            XMLBuffer.CreateNewFile(FolderFileString, "Folders");

            int CountPos = 0;
            for (int i = 0; i < AnzahlVerzeichnisseServer; i++)
            {
                if (FolderSelected[i] == true)
                {
                    // Tags are numbered by the count of ticked folders, not by server index, so
                    // they stay consecutive. For example, ticks at server index 0 and 3 give
                    // Folder1 and Folder2. The loaders stop at the first missing number.
                    TagString = string.Format("Folder{0:0}", CountPos + 1);
                    XMLBuffer.InsertStringValue(1, TagString, VerzeichnisseServer[i], "Folders", "", "", "", "");
                    CountPos++;
                }
            }

            XMLBuffer.SaveFile();

            // The second argument is passed through as false to the project folder menu.
            Konfiguration.OperationalData.MenuProjektFolder.Show(ProjectIndex, false);
        }
    }
}
