/*
 * Shows the folder menu for one project: how many folders the server reports, how many the user
 * has chosen, and buttons to choose all, none or a subset, plus a refresh button that rescans the
 * server. Prepare builds the views once, and Show places them and starts two pool-thread reads:
 * one of the server list file already stored for the project, and one of the saved selection. The
 * server list is kept in a per-project Server_ file and the selection in a Folders_ file, and both
 * go through one shared XML buffer. A busy flag stops the buttons from touching that buffer while
 * a list load runs. On leaving, ButtonCancelClicked compares the selection with the one seen when
 * the menu was first opened and offers to delete the dropped folders under the project's root
 * path.
 */
namespace de.norrilin.welsalor
{
	using Android.App;
	using Android.Content;
	using Android.Graphics;
	using Android.Net;
	using Android.OS;
	using Android.Util;
	using Android.Views;
	using Android.Widget;
	using System;
	using System.IO;
	using System.Threading;
	using EVBERA;

	/// <summary>
	/// Prepare has to run before Show, because Show adds the views and layout parameters that
	/// Prepare creates; IsPrepared tells callers whether that has happened.
	/// </summary>
	public class CMenuProjektFolder : Activity
	{
		private TextView pUeberschriftText;
		private RelativeLayout.LayoutParams UeberschriftTextParams;
		private TextView pProjektnameText;
		private RelativeLayout.LayoutParams ProjektnameTextParams;
		private TextView pAnzahlFolderTotalText;
		private RelativeLayout.LayoutParams AnzahlFolderTotalTextParams;
		private ImageButton pSearchServerButton;
		private RelativeLayout.LayoutParams SearchServerButtonLayoutParams;
		private RelativeLayout SearchServerButtonLayout;
		private TextView pAnzahlFolderSelectedText;
		private RelativeLayout.LayoutParams AnzahlFolderSelectedTextParams;
		private RelativeLayout AllFoldersButtonLayout;
		private RelativeLayout.LayoutParams AllFoldersButtonLayoutParams;
		private RelativeLayout NoFoldersButtonLayout;
		private RelativeLayout.LayoutParams NoFoldersButtonLayoutParams;
		private RelativeLayout SelectFoldersButtonLayout;
		private RelativeLayout.LayoutParams SelectFoldersButtonLayoutParams;
		private TextView pSelectFoldersButtonText;
		/// <summary>
		/// Index into Konfiguration.KonfigData.Projekt. It is set by Show and read by every handler
		/// to find the project's name, selection and root path.
		/// </summary>
		private int ProjektIndex;
		/// <summary>
		/// Number of valid entries in VerzeichnisseServer. HandleServerXML resets it to 0 before
		/// each file read, and every loop over the server list is bounded by it.
		/// </summary>
		private int AnzahlVerzeichnisseServer;
		private string[] VerzeichnisseServer;
		/// <summary>
		/// Snapshot of the selection taken only when Show runs with InitialStart.
		/// ButtonCancelClicked later compares it with the current selection to find deselected
		/// folders.
		/// </summary>
		private int AnzahlSelektierteVerzeichnisseStart;
		private string[] SelektierteVerzeichnisseStart;
		/// <summary>
		/// Busy flag for server list work. It is set before a list read and cleared by
		/// HandleServerXML, and the whole of PrepareSelectFolders keeps it set. The all, none and
		/// select handlers return early while it is true.
		/// </summary>
		private bool LadeServerXML;
		/// <summary>
		/// The one XML buffer used both to parse and read Server_ files and to write Folders_
		/// files, which is why list loads and selection writes must not overlap.
		/// </summary>
		private CXML XMLBuffer;
		public CMenuProjektFolder()
		{
			XMLBuffer = new CXML();
		}
		/// <summary>
		/// Creates every view once, sized from the screen. For example, a 1920 px high screen gets
		/// 57 px heading text (1920 * 3 / 100 with integer division) and 38 px count text.
		/// </summary>
		public void Prepare()
		{
			pUeberschriftText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pUeberschriftText != null)
			{
				pUeberschriftText.Text = Konfiguration.OperationalData.Sprache.Menu_ProjectFolder;
				pUeberschriftText.SetTypeface(null, TypefaceStyle.Bold);
				pUeberschriftText.SetTextColor(Color.ParseColor("#ffaa00"));
				pUeberschriftText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 3 / 100);
				UeberschriftTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				UeberschriftTextParams.AddRule(LayoutRules.CenterHorizontal);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 3 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
				UeberschriftTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}
			pProjektnameText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pProjektnameText != null)
			{
				pProjektnameText.SetTypeface(null, TypefaceStyle.Bold);
				pProjektnameText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 3 / 100);
				pProjektnameText.SetTextColor(Color.ParseColor("#FFFFFF"));
				ProjektnameTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				ProjektnameTextParams.AddRule(LayoutRules.CenterHorizontal);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 10 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				ProjektnameTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}
			AnzahlVerzeichnisseServer = 0;
			pAnzahlFolderTotalText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pAnzahlFolderTotalText != null)
			{
				pAnzahlFolderTotalText.Text = "";
				pAnzahlFolderTotalText.SetTypeface(null, TypefaceStyle.Bold);
				pAnzahlFolderTotalText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
				pAnzahlFolderTotalText.SetTextColor(Color.ParseColor("#ffaa00"));
				AnzahlFolderTotalTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 25 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				AnzahlFolderTotalTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}
			pSearchServerButton = new ImageButton(Konfiguration.OperationalData.pMainActivity);
			if (pSearchServerButton != null)
			{
				// The refresh button only queues work, so the UI thread is not blocked by the
				// network scan.
				pSearchServerButton.Click += delegate (object e, EventArgs i)
				{
					this.SearchServerButtonPressed();
				};
				pSearchServerButton.SetImageResource(Resource.Drawable.round_update_24);
				pSearchServerButton.Background = null;
				RelativeLayout.LayoutParams SearchServerButtonParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				SearchServerButtonParams.AddRule(LayoutRules.CenterHorizontal);
				SearchServerButtonParams.AddRule(LayoutRules.CenterVertical);
				// The image button sits centered inside its own full-size RelativeLayout, and that
				// wrapper is what Show adds to the shared button layout, aligned right.
				SearchServerButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
				SearchServerButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				SearchServerButtonLayout.AddView(pSearchServerButton, SearchServerButtonParams);
				SearchServerButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				SearchServerButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);
				// Places the refresh button 2 % of screen height above the total-count text at 25
				// %. On a 1920 px screen that is 480 - 38 = 442 px.
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 25 / 100 - (Konfiguration.OperationalData.ScreenHeight * 2 / 100);
				SearchServerButtonLayoutParams.SetMargins(0, TopMargin, 0, 0);
			}
			pAnzahlFolderSelectedText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pAnzahlFolderSelectedText != null)
			{
				pAnzahlFolderSelectedText.Text = "";
				pAnzahlFolderSelectedText.SetTypeface(null, TypefaceStyle.Bold);
				pAnzahlFolderSelectedText.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
				pAnzahlFolderSelectedText.SetTextColor(Color.ParseColor("#ffaa00"));
				AnzahlFolderSelectedTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 35 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				AnzahlFolderSelectedTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}
			ImageButton ButtonAllFolders = new ImageButton(Konfiguration.OperationalData.pMainActivity);
			TextView ButtonAllFoldersText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if ((ButtonAllFolders != null) && (ButtonAllFoldersText != null))
			{
				ButtonAllFolders.Click += delegate (object e, EventArgs i)
				{
					this.ButtonAllFoldersClicked();
				};
				// A long click calls the same handler as a click, so holding the button does the
				// same thing as tapping it.
				ButtonAllFolders.LongClick += delegate (object e, View.LongClickEventArgs i)
				{
					this.ButtonAllFoldersClicked();
				};
				ButtonAllFolders.SetImageResource(Resource.Drawable.button_background_wide);
				ButtonAllFolders.Background = null;
				RelativeLayout.LayoutParams ButtonAllFoldersParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				ButtonAllFoldersParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonAllFoldersParams.AddRule(LayoutRules.CenterVertical);
				ButtonAllFoldersText.Text = Konfiguration.OperationalData.Sprache.Button_AllFolders;
				ButtonAllFoldersText.SetTextColor(Color.ParseColor("#FF0000"));
				RelativeLayout.LayoutParams ButtonAllFoldersTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				ButtonAllFoldersTextParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonAllFoldersTextParams.AddRule(LayoutRules.CenterVertical);
				AllFoldersButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
				AllFoldersButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				AllFoldersButtonLayout.AddView(ButtonAllFolders, ButtonAllFoldersParams);
				AllFoldersButtonLayout.AddView(ButtonAllFoldersText, ButtonAllFoldersTextParams);
				AllFoldersButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				AllFoldersButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
				// The three wide buttons are stacked by top margin at 40 %, 60 % and 80 % of
				// screen height, which is 768, 1152 and 1536 px on a 1920 px screen.
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 4 / 10;
				AllFoldersButtonLayoutParams.SetMargins(0, TopMargin, 0, 0);
			}
			ImageButton ButtonNoFolders = new ImageButton(Konfiguration.OperationalData.pMainActivity);
			TextView ButtonNoFoldersText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if ((ButtonNoFolders != null) && (ButtonNoFoldersText != null))
			{
				ButtonNoFolders.Click += delegate (object e, EventArgs i)
				{
					this.ButtonNoFoldersClicked();
				};
				ButtonNoFolders.LongClick += delegate (object e, View.LongClickEventArgs i)
				{
					this.ButtonNoFoldersClicked();
				};
				ButtonNoFolders.SetImageResource(Resource.Drawable.button_background_wide);
				ButtonNoFolders.Background = null;
				RelativeLayout.LayoutParams ButtonNoFoldersParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				ButtonNoFoldersParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonNoFoldersParams.AddRule(LayoutRules.CenterVertical);
				ButtonNoFoldersText.Text = Konfiguration.OperationalData.Sprache.Button_NoFolders;
				ButtonNoFoldersText.SetTextColor(Color.ParseColor("#FF0000"));
				RelativeLayout.LayoutParams ButtonNoFoldersTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				ButtonNoFoldersTextParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonNoFoldersTextParams.AddRule(LayoutRules.CenterVertical);
				NoFoldersButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
				NoFoldersButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				NoFoldersButtonLayout.AddView(ButtonNoFolders, ButtonNoFoldersParams);
				NoFoldersButtonLayout.AddView(ButtonNoFoldersText, ButtonNoFoldersTextParams);
				NoFoldersButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				NoFoldersButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 6 / 10;
				NoFoldersButtonLayoutParams.SetMargins(0, TopMargin, 0, 0);
			}
			ImageButton ButtonSelectFolders = new ImageButton(Konfiguration.OperationalData.pMainActivity);
			pSelectFoldersButtonText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if ((ButtonSelectFolders != null) && (pSelectFoldersButtonText != null))
			{
				ButtonSelectFolders.Click += delegate (object e, EventArgs i)
				{
					this.ButtonSelectFoldersClicked();
				};
				ButtonSelectFolders.LongClick += delegate (object e, View.LongClickEventArgs i)
				{
					this.ButtonSelectFoldersClicked();
				};
				ButtonSelectFolders.SetImageResource(Resource.Drawable.button_background_wide);
				ButtonSelectFolders.Background = null;
				RelativeLayout.LayoutParams ButtonSelectFoldersParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				ButtonSelectFoldersParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonSelectFoldersParams.AddRule(LayoutRules.CenterVertical);
				pSelectFoldersButtonText.Text = Konfiguration.OperationalData.Sprache.Button_SelectFolders;
				pSelectFoldersButtonText.SetTextColor(Color.ParseColor("#FF0000"));
				RelativeLayout.LayoutParams ButtonSelectFoldersTextParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				ButtonSelectFoldersTextParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonSelectFoldersTextParams.AddRule(LayoutRules.CenterVertical);
				SelectFoldersButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
				SelectFoldersButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				SelectFoldersButtonLayout.AddView(ButtonSelectFolders, ButtonSelectFoldersParams);
				SelectFoldersButtonLayout.AddView(pSelectFoldersButtonText, ButtonSelectFoldersTextParams);
				SelectFoldersButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				SelectFoldersButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 8 / 10;
				SelectFoldersButtonLayoutParams.SetMargins(0, TopMargin, 0, 0);
			}
		}
		/// <summary>
		/// Uses the heading view as the marker for the whole set, since Prepare creates it first.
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
		/// Builds the page for project Index. InitialStart decides whether ReadSelectedFolders
		/// takes a new snapshot for ButtonCancelClicked; with false, the snapshot from an earlier
		/// start is kept.
		/// </summary>
		public void Show(int Index, bool InitialStart)
		{
			this.ProjektIndex = Index;
			Konfiguration.OperationalData.MenuSeite = 6;
			Konfiguration.OperationalData.pMainActivity.SetContentView(Resource.Layout.activity_main);
			// Both shared layouts are emptied before views are added, because Android refuses to
			// add a view that still has a parent. Views from the previous menu, or from an earlier
			// Show of this one, would otherwise throw.
			Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
			Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
			Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();
			Konfiguration.OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(pProjektnameText, ProjektnameTextParams);
			// The name is set here and not in Prepare, because the same prepared views are reused
			// for whichever project is shown.
			pProjektnameText.Text = Konfiguration.KonfigData.Projekt[Index].Projektname;
			// The server list and the saved selection are read on pool threads so the UI is not
			// blocked; each one writes its result back through RunOnUiThread. The busy flag is set
			// before queueing; HandleServerXML clears it when the list is read.
			LadeServerXML = true;
			System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
			{
				// Passing false reads the Server_ file already on the device without contacting
				// the server; true for the second argument makes it write progress and the result
				// into the total-count text.
				this.HandleServerXML(false, true);
			}));
			Konfiguration.OperationalData.pRootLayout.AddView(pAnzahlFolderTotalText, AnzahlFolderTotalTextParams);
			System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
			{
				// Runs at the same time as the server list read. The two touch different text
				// views, and this one does not use the XML buffer directly.
				this.ReadSelectedFolders(InitialStart);
			}));
			Konfiguration.OperationalData.pRootLayout.AddView(pAnzahlFolderSelectedText, AnzahlFolderSelectedTextParams);
			Konfiguration.OperationalData.pButtonLayout.AddView(SearchServerButtonLayout, SearchServerButtonLayoutParams);
			Konfiguration.OperationalData.pButtonLayout.AddView(AllFoldersButtonLayout, AllFoldersButtonLayoutParams);
			Konfiguration.OperationalData.pButtonLayout.AddView(NoFoldersButtonLayout, NoFoldersButtonLayoutParams);
			Konfiguration.OperationalData.pButtonLayout.AddView(SelectFoldersButtonLayout, SelectFoldersButtonLayoutParams);
			RelativeLayout.LayoutParams ButtonLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			ButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
			// The button layout is added to the root only after its four children are in place, so
			// it appears complete once the root becomes the content view.
			Konfiguration.OperationalData.pRootLayout.AddView(Konfiguration.OperationalData.pButtonLayout, ButtonLayoutParams);
			Konfiguration.OperationalData.pMainActivity.SetContentView(Konfiguration.OperationalData.pRootLayout);
			Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.background);
		}
		/// <summary>
		/// Selects every folder from the current server list and saves them. It runs on the UI
		/// thread from the click handler, so the RunOnUiThread below updates the text at once.
		/// </summary>
		private void ButtonAllFoldersClicked()
		{
			// Ignored while a server list is loading, as that load resizes the list and uses the
			// XML buffer.
			if (LadeServerXML)
			{
				return;
			}
			if (AnzahlVerzeichnisseServer > 0)
			{
				// The project's selection becomes a copy of the server list, in server order, with
				// the same count.
				Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders = new string[AnzahlVerzeichnisseServer];
				if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders != null)
				{
					for (int i = 0; i < AnzahlVerzeichnisseServer; i++)
					{
						Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i] = VerzeichnisseServer[i];
					}
					Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders = AnzahlVerzeichnisseServer;
					// Each project has its own Folders_ file in the config directory, named after
					// the project name.
					string Filename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Folders_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
					XMLBuffer.CreateNewFile(Filename, "Folders");
					for (int i = 0; i < AnzahlVerzeichnisseServer; i++)
					{
						// Entries are numbered from 1 as Folder1, Folder2, ..., FolderN, each
						// under the Folders node, with one entry per selected folder.
						string ValueName = String.Format("Folder{0:0}", i + 1);
						XMLBuffer.InsertStringValue(1, ValueName, Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i], "Folders", "", "", "", "");
					}
					// If saving fails, the selection is reset to none, so memory does not hold
					// folders that are not on disk. The count shown below is then 0.
					if (!XMLBuffer.SaveFile())
					{
						ButtonNoFoldersClicked();
					}
					this.RunOnUiThread(() => {
						pAnzahlFolderSelectedText.Text = String.Format("{0:s}: {1:0}", Konfiguration.OperationalData.Sprache.Common_SelectedFolders, Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders);
					});
				}
				else
				{
					ButtonNoFoldersClicked();
				}
			}
			else
			{
				// With no server folders known, choosing all is treated the same as choosing none.
				ButtonNoFoldersClicked();
			}
			System.GC.Collect();
		}
		/// <summary>
		/// Clears the selection in memory and writes a Folders_ file with only its Folders root, so
		/// a later load finds zero entries.
		/// </summary>
		private void ButtonNoFoldersClicked()
		{
			// Ignored while a server list is loading, as that load uses the XML buffer.
			if (LadeServerXML)
			{
				return;
			}
			Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders = null;
			Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders = 0;
			String Filename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Folders_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
			XMLBuffer.CreateNewFile(Filename, "Folders");
			XMLBuffer.SaveFile();
			this.RunOnUiThread(() => {
				pAnzahlFolderSelectedText.Text = String.Format("{0:s}: {1:0}", Konfiguration.OperationalData.Sprache.Common_SelectedFolders, Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders);
			});
			System.GC.Collect();
		}
		/// <summary>
		/// Runs on a pool thread after the select button is tapped. It rereads the stored server
		/// list, drops saved folders that the server no longer has, sorts the server list and hands
		/// both lists to the folder selection screen.
		/// </summary>
		private void PrepareSelectFolders()
		{
			// Rereads the stored Server_ file without network and without changing the count text.
			// HandleServerXML clears the busy flag when it ends, so the flag is set again on the
			// next line to cover the rest of this method.
			HandleServerXML(false, false);
			LadeServerXML = true;
			if (AnzahlVerzeichnisseServer > 0)
			{
				// The selection is reloaded from its file here, because the pruning below must
				// work on what is saved, not on what is in memory.
				Konfiguration.LoadFoldersForProject(ProjektIndex);
				bool Changed = false;
				if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders > 0)
				{
					for (int i = 0; i < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; i++)
					{
						bool InServer = false;
						for (int j = 0; j < AnzahlVerzeichnisseServer; j++)
						{
							// Plain string equality, so the match is exact and case-sensitive. A
							// saved "Docs" does not match a server "docs".
							if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i] == VerzeichnisseServer[j])
							{
								InServer = true;
							}
						}
						if (!InServer)
						{
							// A missing folder is blanked in place. NumberSelectedFolders keeps
							// its old value until the reload below, which is why the rewrite loop
							// skips empty slots.
							Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i] = "";
							Changed = true;
						}
					}
					if (Changed)
					{
						// Rewrites the file with only the remaining folders, numbered with no
						// gaps. For example, saved A, B, C with B gone from the server gives
						// Folder1 = A and Folder2 = C.
						string Filename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Folders_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
						XMLBuffer.CreateNewFile(Filename, "Folders");
						int nSel = 0;
						for (int i = 0; i < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; i++)
						{
							if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i] != null)
							{
								if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i].Length > 0)
								{
									string ValueName = String.Format("Folder{0:0}", nSel + 1);
									XMLBuffer.InsertStringValue(1, ValueName, Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i], "Folders", "", "", "", "");
									nSel++;
								}
							}
						}
						XMLBuffer.SaveFile();
						// Reloading brings SelectedFolders and NumberSelectedFolders back in line
						// with the rewritten file, so the blank slots are gone before SetLists.
						Konfiguration.LoadFoldersForProject(ProjektIndex);
					}
				}
				for (int i = 0; i < AnzahlVerzeichnisseServer; i++)
				{
					// The root entry is emptied so it sorts ahead of every name; an empty slot 0 is
					// set back to "RootFolder" after sorting.
					if (VerzeichnisseServer[i] == "RootFolder")
					{
						VerzeichnisseServer[i] = "";
					}
				}
				// Bubble sort that starts the pass over after each swap, comparing names
				// upper-cased character by character. It ends after a full pass with no swap. The
				// result is ascending, with a name ahead of any longer name that begins with it.
				bool Done = false;
				bool Switched = false;
				string Buffer = "";
				do
				{
					Done = false;
					for (int i = 0; i < AnzahlVerzeichnisseServer - 1; i++)
					{
						Switched = false;
						string s = VerzeichnisseServer[i + 1].ToUpper();
						string w = VerzeichnisseServer[i].ToUpper();
						for (int j = 0; j < w.Length; j++)
						{
							// A swap happens when the next name ends first while matching so far,
							// or has a smaller character at the first difference. For example,
							// "b", "A", "" sorts to "", "A", "b": the empty entry always moves
							// forward, because a zero-length current name never swaps.
							if ((j >= s.Length) || (s[j] != w[j]))
							{
								if ((j >= s.Length) || (s[j] < w[j]))
								{
									Switched = true;
								}
								j = w.Length + 1;
							}
						}
						if (Switched)
						{
							Buffer = VerzeichnisseServer[i];
							VerzeichnisseServer[i] = VerzeichnisseServer[i + 1];
							VerzeichnisseServer[i + 1] = Buffer;
							Done = true;
							// Pushing i past the end leaves the for loop after the first swap, and
							// Done makes the do loop scan again from index 0.
							i = AnzahlVerzeichnisseServer;
						}
					}
				} while (Done);
				// Only the root entry is empty, so slot 0 gets the "RootFolder" label back only when
				// the server listed a root entry.
				if (VerzeichnisseServer[0].Length == 0)
				{
					VerzeichnisseServer[0] = "RootFolder";
				}
				// The selection screen is prepared lazily, on the first use in this menu.
				if (!Konfiguration.OperationalData.FolderSelection.IsPrepared())
				{
					Konfiguration.OperationalData.FolderSelection.Prepare();
				}
				// The sorted server list and the pruned selection are passed with their counts.
				// The selection array may be shorter than the server list.
				Konfiguration.OperationalData.FolderSelection.SetLists(VerzeichnisseServer, Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders, AnzahlVerzeichnisseServer, Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders);
				this.RunOnUiThread(() => {
					pSelectFoldersButtonText.Text = Konfiguration.OperationalData.Sprache.Button_SelectFolders;
				});
				LadeServerXML = false;
				// The busy flag is cleared before the selection screen is shown, so this menu
				// accepts taps again when it comes back.
				Konfiguration.OperationalData.FolderSelection.Show(ProjektIndex);
			}
			else
			{
				// An empty or unreadable server list gives an error dialog instead of the
				// selection screen. The dialog is built on the UI thread because this method runs
				// on a pool thread.
				this.RunOnUiThread(() => {
					var alert = new AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
					alert.SetTitle(Konfiguration.OperationalData.Sprache.Error_NoFoldersInServerXML);
					alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) => {
					});
					alert.Show();
				});
				LadeServerXML = false;
			}
		}
		/// <summary>
		/// Shows the wait text at once on the UI thread, then moves the file and sorting work off
		/// it. PrepareSelectFolders sets the button text back when it reaches the selection screen.
		/// </summary>
		private void ButtonSelectFoldersClicked()
		{
			if (!LadeServerXML)
			{
				pSelectFoldersButtonText.Text = Konfiguration.OperationalData.Sprache.Common_PleaseWait;
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
				{
					this.PrepareSelectFolders();
				}));
			}
		}
		/// <summary>
		/// Turns the downloaded temp file into the project's Server_ file and parses it into the
		/// XML buffer. It returns false when no transfer.dat exists, when parsing fails or when any
		/// file operation throws.
		/// </summary>
		private bool HandleReceivedServerXMLFile(int Index)
		{
			bool ResultValue = false;
			try
			{
				String LocalFileName = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml", Konfiguration.KonfigData.Projekt[Index].Projektname);
				String ReceivedFilename = String.Format("{0:s}/transfer.dat", Konfiguration.OperationalData.StorageDirectoryTemp);
				if (File.Exists(ReceivedFilename))
				{
					if (File.Exists(LocalFileName))
					{
						// The old list is deleted first, because File.Move throws when the target
						// already exists.
						File.Delete(LocalFileName);
					}
					File.Move(ReceivedFilename, LocalFileName);
					if (File.Exists(ReceivedFilename))
					{
						File.Delete(ReceivedFilename);
					}
					if (XMLBuffer.ParseXML(LocalFileName, true))
					{
						ResultValue = true;
					}
				}
			}
			catch (Exception e)
			{
				// Any exception leaves ResultValue false, so a failed move or parse is reported to
				// the caller only through the return value.
				e.ToString();
			}
			return ResultValue;
		}
		/// <summary>
		/// Fetches a fresh folder list for project Index from the server: connect, log in, ask for
		/// a rescan, wait for it, then download the result file. It returns true only when every
		/// step succeeds and the file is parsed.
		/// </summary>
		private bool LoadServerXML(int Index)
		{
			bool ResultValue = false;
			CNetwork Network;
			bool LoginGranted = false;
			bool LoginReadOnly = false;
			string Desc = "";
			Network = new CNetwork();
			if (Network != null)
			{
				// The keep-alive flags are set before this connection is used.
				Konfiguration.OperationalData.SendKeepAlive = false;
				Konfiguration.OperationalData.KeepAliveIsIdle = true;
				if (Network.Init(Konfiguration.KonfigData.ServerListenPort))
				{
					// The login uses the project's name, user, stored password, client name and
					// root path. The granted and read-only outputs are not checked further here;
					// only the call's return value is.
					if (Network.Login(Konfiguration.KonfigData.Projekt[Index].Projektname, Konfiguration.KonfigData.Projekt[Index].Username, Konfiguration.OperationalData.SecretData.UserPasswort[Index], Konfiguration.KonfigData.ClientName, Konfiguration.KonfigData.Projekt[Index].Rootpath, ref LoginGranted, ref LoginReadOnly, ref Desc, false))
					{
						if (Network.RescanServer())
						{
							bool Done = false;
							int counts = 0;
							// Polls every 100 ms and gives up after 180 checks, which is about 18
							// seconds of sleep. A scan still running then counts as a failure.
							do
							{
								Done = Network.RescanServerDone();
								if (!Done)
								{
									System.Threading.Thread.Sleep(100);
								}
								counts++;
							} while ((!Done) && (counts < 180));
							if ((Done) && (Network.PrepareResultXML()))
							{
								if (Network.ReceiveFile())
								{
									if (this.HandleReceivedServerXMLFile(Index))
									{
										ResultValue = true;
									}
								}
							}
						}
						// Logout runs after every successful login, whether or not the rescan and
						// download worked.
						Network.Logout();
					}
				}
			}
			return ResultValue;
		}
		/// <summary>
		/// Fills VerzeichnisseServer from the Server_ file. Reload true first downloads a new file
		/// from the server. UpdateAnzeige decides whether progress and the result are written to
		/// the total-count text.
		/// </summary>
		private void HandleServerXML(bool Reload, bool UpdateAnzeige)
		{
			bool ValueLoaded = false;
			LadeServerXML = true;
			if (UpdateAnzeige)
			{
				this.RunOnUiThread(() => {
					pAnzahlFolderTotalText.Text = Konfiguration.OperationalData.Sprache.Common_PleaseWait;
				});
			}
			if (Reload)
			{
				ValueLoaded = LoadServerXML(ProjektIndex);
			}
			else
			{
				ValueLoaded = true;
			}
			// If a reload fails, this block is skipped, so the earlier list and count stay in
			// memory even though the error text is shown.
			if (ValueLoaded)
			{
				AnzahlVerzeichnisseServer = 0;
				bool Done = false;
				int Index = 0;
				string ValueName;
				string ValueData;
				string ServerFilename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
				if (XMLBuffer.LoadFile(ServerFilename))
				{
					// First pass counts entries Folder1, Folder2, ... under Scanresult until the
					// first empty value. With Folder1, Folder2 and Folder4 present, the count is 2
					// and Folder4 is never read.
					do
					{
						ValueName = String.Format("Folder{0:0}", Index + 1);
						ValueData = XMLBuffer.GetStringValue(2, "Foldername", "Scanresult", ValueName, "", "", "");
						if (ValueData.Length > 0)
						{
							AnzahlVerzeichnisseServer++;
							Index++;
						}
						else
						{
							Done = true;
						}
					} while (!Done);
					// Second pass reads the same names into an array of exactly that size. The
					// index check keeps it inside the array if the buffer were to return more
					// entries.
					this.VerzeichnisseServer = new string[AnzahlVerzeichnisseServer];
					if (VerzeichnisseServer != null)
					{
						Index = 0;
						Done = false;
						do
						{
							ValueName = String.Format("Folder{0:0}", Index + 1);
							ValueData = XMLBuffer.GetStringValue(2, "Foldername", "Scanresult", ValueName, "", "", "");
							if ((ValueData.Length > 0) && (Index < AnzahlVerzeichnisseServer))
							{
								VerzeichnisseServer[Index] = ValueData;
								Index++;
							}
							else
							{
								Done = true;
							}
						} while (!Done);
					}
					else
					{
						AnzahlVerzeichnisseServer = 0;
					}
				}
				// A file that loads but lists no folders is reported the same way as a failed
				// load.
				if (AnzahlVerzeichnisseServer > 0)
				{
					ValueLoaded = true;
				}
				else
				{
					ValueLoaded = false;
				}
			}
			// Cleared before the result is shown, so a tap on that result is not ignored.
			LadeServerXML = false;
			if (UpdateAnzeige)
			{
				if (ValueLoaded)
				{
					this.RunOnUiThread(() => {
						pAnzahlFolderTotalText.Text = String.Format("{0:s}: {1:0}", Konfiguration.OperationalData.Sprache.Common_AvailableFolders, AnzahlVerzeichnisseServer);
					});
				}
				else
				{
					this.RunOnUiThread(() => {
						pAnzahlFolderTotalText.Text = Konfiguration.OperationalData.Sprache.Error_CannotLoadServerXML;
					});
				}
			}
		}
		/// <summary>
		/// Loads the saved selection and shows its count. With Start, it also copies the selection
		/// into the snapshot used later by ButtonCancelClicked.
		/// </summary>
		private void ReadSelectedFolders(bool Start)
		{
			this.RunOnUiThread(() => {
				pAnzahlFolderSelectedText.Text = Konfiguration.OperationalData.Sprache.Common_PleaseWait;
			});
			Konfiguration.LoadFoldersForProject(ProjektIndex);
			if (Start)
			{
				this.AnzahlSelektierteVerzeichnisseStart = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders;
				if (AnzahlSelektierteVerzeichnisseStart > 0)
				{
					SelektierteVerzeichnisseStart = new string[AnzahlSelektierteVerzeichnisseStart];
					if (SelektierteVerzeichnisseStart != null)
					{
						for (int i = 0; i < AnzahlSelektierteVerzeichnisseStart; i++)
						{
							// The entries are copied into a new array, so later changes to the
							// project's SelectedFolders do not alter the snapshot.
							SelektierteVerzeichnisseStart[i] = Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[i];
						}
					}
					else
					{
						AnzahlSelektierteVerzeichnisseStart = 0;
					}
				}
			}
			this.RunOnUiThread(() => {
				pAnzahlFolderSelectedText.Text = String.Format("{0:s}: {1:0}", Konfiguration.OperationalData.Sprache.Common_SelectedFolders, Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders);
			});
		}
		/// <summary>
		/// Queues a full server rescan and download. The busy flag itself is set by HandleServerXML
		/// once the queued work starts.
		/// </summary>
		private void SearchServerButtonPressed()
		{
			if (!LadeServerXML)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
				{
					this.HandleServerXML(true, true);
				}));
			}
		}
		/// <summary>
		/// Returns true only when FolderPath resolves to a path strictly inside Rootpath. Root
		/// "/data/p" with "/data/p/a" gives "/data/p/" and "/data/p/a/", so true. "/data/p2" and
		/// "/data/p" itself give false, and so does "/data/p/../x", because GetFullPath resolves
		/// the "..". Any exception gives false.
		/// </summary>
		private bool IsBelowRootpath(string Rootpath, string FolderPath)
		{
			try
			{
				string Root = System.IO.Path.GetFullPath(Rootpath).TrimEnd('/') + "/";
				string Full = System.IO.Path.GetFullPath(FolderPath).TrimEnd('/') + "/";
				return (Full.Length > Root.Length) && Full.StartsWith(Root, StringComparison.Ordinal);
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// For each deselected folder, deletes the files directly inside Rootpath/folder. The
		/// directory itself is removed only if it has no subdirectories left, and files in
		/// subdirectories are not touched. "RootFolder" and empty names are skipped, so the root
		/// path itself is never emptied.
		/// </summary>
		private void DeleteDeselectedFolders(int Anzahl, string[] Folders, string Rootpath)
		{
			string PathToDelete = "";
			if ((Anzahl > 0) && (Folders != null) && (Rootpath.Length > 0))
			{
				for (int i = 0; i < Anzahl; i++)
				{
					if ((Folders[i] != "RootFolder") && (Folders[i].Length > 0))
					{
						PathToDelete = Rootpath + "/" + Folders[i];
						if (IsBelowRootpath(Rootpath, PathToDelete) && Directory.Exists(PathToDelete))
						{
							// Only files at the top level are deleted. A folder with subfolders
							// keeps those subfolders and itself.
							string[] Files = Directory.GetFiles(PathToDelete);
							foreach (string file in Files)
							{
								File.Delete(file);
							}
							int RemainingFolders = Directory.GetDirectories(PathToDelete).Length;
							if (RemainingFolders == 0)
							{
								Directory.Delete(PathToDelete);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Called when this menu is left. If folders selected at the first Show are no longer
		/// selected, it asks whether to delete them under the root path, and then it returns to the
		/// project menu.
		/// </summary>
		public void ButtonCancelClicked()
		{
			int AnzahlAbgewaehlt;
			string[] FoldersDeselected;

			if (AnzahlSelektierteVerzeichnisseStart > 0)
			{
				FoldersDeselected = null;
				Konfiguration.LoadFoldersForProject(ProjektIndex);
				AnzahlAbgewaehlt = 0;
				// An empty current selection means every folder from the snapshot was deselected,
				// so the snapshot array is reused as is.
				if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders == 0)
				{
					AnzahlAbgewaehlt = AnzahlSelektierteVerzeichnisseStart;
					FoldersDeselected = SelektierteVerzeichnisseStart;
				}
				else
				{
					// First pass only counts the snapshot entries missing from the current
					// selection, so the second pass can allocate an array of exactly that size.
					for (int i = 0; i < AnzahlSelektierteVerzeichnisseStart; i++)
					{
						bool InList = false;
						for (int j = 0; j < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; j++)
						{
							if (SelektierteVerzeichnisseStart[i] == Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[j])
							{
								InList = true;
								// Setting j past the count ends the inner loop at the first match.
								j = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders + 1;
							}
						}
						if (!InList)
						{
							AnzahlAbgewaehlt = AnzahlAbgewaehlt + 1;
						}
					}
					int index = 0;
					if (AnzahlAbgewaehlt > 0)
					{
						FoldersDeselected = new string[AnzahlAbgewaehlt];
						if (FoldersDeselected != null)
						{
							for (int i = 0; i < AnzahlSelektierteVerzeichnisseStart; i++)
							{
								bool InList = false;
								for (int j = 0; j < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; j++)
								{
									if (SelektierteVerzeichnisseStart[i] == Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[j])
									{
										InList = true;
										j = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders + 1;
									}
								}
								if (!InList)
								{
									FoldersDeselected[index] = SelektierteVerzeichnisseStart[i];
									index++;
								}
							}
						}
					}
				}
				if (AnzahlAbgewaehlt > 0)
				{
					bool AskToDelete = true;
					// No question is asked when the only deselected entry is the root entry, since
					// DeleteDeselectedFolders would skip it anyway.
					if ((AnzahlAbgewaehlt == 1) && (FoldersDeselected[0] == "RootFolder"))
					{
						AskToDelete = false;
					}
					if (AskToDelete)
					{
						var alert = new AlertDialog.Builder(Konfiguration.OperationalData.pMainActivity);
						alert.SetTitle(Konfiguration.OperationalData.Sprache.Menu_FoldersDeselected);
						alert.SetPositiveButton(Konfiguration.OperationalData.Sprache.Button_OK, (see, ess) => {
							// The delete runs on a pool thread, and only after OK is chosen. The
							// lambda captures the count and array computed above.
							System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
							{
								this.DeleteDeselectedFolders(AnzahlAbgewaehlt, FoldersDeselected, Konfiguration.KonfigData.Projekt[ProjektIndex].Rootpath);
							}));
						});
						alert.SetNegativeButton(Konfiguration.OperationalData.Sprache.Button_Cancel, (see, ess) => {
						});
						alert.Show();
					}
				}
			}
			// The project menu is shown right away and does not wait for the dialog. Any answer is
			// handled later by the dialog's callback.
			Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
			Konfiguration.OperationalData.MenuProjekte.Show();
		}
	}
}
