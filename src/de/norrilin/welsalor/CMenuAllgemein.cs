/*
 * Builds a general-settings screen in code and moves values between its input views and the shared
 * Konfiguration data. Prepare creates every label, edit field, checkbox and button once, with
 * sizes and margins taken as percentages of the screen size. SetValues fills the views from the
 * stored settings, and Show attaches them to the shared root and button layouts and starts a
 * one-second timer that blinks the message line. Save validates the fields, writes them back and
 * calls Konfiguration.SaveData, while Ping tests the entered server or relay on a thread-pool
 * thread with settings swapped in for the test. Prepare must run before SetValues or Show, since
 * both use the views it creates.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;

namespace de.norrilin.welsalor
{
	/// <summary>
	/// Each view field is paired with a RelativeLayout.LayoutParams field that Prepare fills and
	/// Show passes to AddView, so the same view objects are reused on every Show instead of being
	/// rebuilt.
	/// </summary>
	public class CMenuAllgemein : Android.App.Activity
	{
		private TextView pUeberschriftText;
		private RelativeLayout.LayoutParams UeberschriftEnableTextParams;

		private TextView pClientNameText;
		private RelativeLayout.LayoutParams ClientNameTextParams;

		private EditText pEditClientName;
		private RelativeLayout.LayoutParams ClientNameEditLayoutParams;

		private TextView pGlobalKeyText;
		private RelativeLayout.LayoutParams GlobalKeyTextParams;

		private EditText pEditGlobalKey;
		private RelativeLayout.LayoutParams GlobalKeyEditLayoutParams;

		private TextView pScanIntervallText;
		private RelativeLayout.LayoutParams ScanIntervallTextParams;

		private EditText pEditScanIntervall;
		private RelativeLayout.LayoutParams ScanIntervallEditLayoutParams;

		private TextView pServerCheckRelayText;
		private RelativeLayout.LayoutParams CheckRelayTextParams;

		/// <summary>
		/// Switches the address row between a server address and a machine identifier; its click
		/// handler is CheckboxRelayClicked.
		/// </summary>
		private CheckBox CheckRelay;
		private RelativeLayout.LayoutParams CheckRelayCheckboxLayoutParams;

		private TextView pServerAdresseText;
		private RelativeLayout.LayoutParams ServerAdresseTextParams;

		private EditText pEditServerAdresse;
		private RelativeLayout.LayoutParams ServerAdresseEditLayoutParams;

		private TextView pServerListenPortText;
		private RelativeLayout.LayoutParams ServerListenPortTextParams;

		private EditText pEditServerListenPort;
		private RelativeLayout.LayoutParams ServerListenPortEditLayoutParams;

		private TextView pCheckImportPhotosText;
		private RelativeLayout.LayoutParams CheckImportPhotosTextParams;

		private CheckBox CheckImportPhotos;
		private RelativeLayout.LayoutParams CheckImportPhotosCheckboxLayoutParams;

		private TextView pCheckProvidePhotosText;
		private RelativeLayout.LayoutParams CheckProvidePhotosTextParams;

		private CheckBox CheckProvidePhotos;
		private RelativeLayout.LayoutParams CheckProvidePhotosCheckboxLayoutParams;

		private TextView pFehlerText;
		private RelativeLayout.LayoutParams FehlerTextParams;

		/// <summary>
		/// Wrapper layout that holds an image button with a centred text label over it; Show adds
		/// it to the shared button layout.
		/// </summary>
		private RelativeLayout SaveButtonLayout;
		private RelativeLayout.LayoutParams SaveButtonLayoutParams;


		private RelativeLayout CancelButtonLayout;
		private RelativeLayout.LayoutParams CancelButtonLayoutParams;


		private RelativeLayout PingButtonLayout;
		private RelativeLayout.LayoutParams PingButtonLayoutParams;

		/// <summary>
		/// A new timer is created in each Show, and it is stopped and disposed only in the
		/// successful save path and in ButtonCancelClicked; its Elapsed events arrive on a
		/// thread-pool thread.
		/// </summary>
		private System.Timers.Timer MenuAllgemeinTimer;
		/// <summary>
		/// Flipped on every timer tick, and decides whether the next tick hides or shows the
		/// message text.
		/// </summary>
		private bool FehlertextVisible;
		/// <summary>
		/// Holds the MachineIdentifier value from before a ping so ExecutePing can put it back
		/// after the test; ButtonPingClicked sets it before the work item is queued.
		/// </summary>
		private string OldMachineIdentifier;

		/// <summary>
		/// Does no setup; all views are built in Prepare, which must be called first.
		/// </summary>
		public CMenuAllgemein ()
		{
		}

		/// <summary>
		/// Creates all views with the main activity as context and computes their sizes and
		/// positions from ScreenHeight and ScreenWidth using integer arithmetic. Labels sit at 5 %
		/// of the width, and the rows are 8 % of the height apart, from 15 % down to 71 %. For
		/// ScreenHeight 2000 the heading text is 80 px, the labels are 40 px, and the client name
		/// label sits 300 px from the top. Views are only created here and are not yet added to any
		/// layout.
		/// </summary>
		public void Prepare()
		{
			pUeberschriftText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pUeberschriftText != null)
			{
				// Ids from 9201 upwards identify the views inside the RelativeLayout; none of the
				// layout rules used here refer to other views by Id.
				pUeberschriftText.Id = 9201;
				pUeberschriftText.Text = Konfiguration.OperationalData.Sprache.Button_Allgemein;
				pUeberschriftText.SetTypeface(null, TypefaceStyle.Bold);
				pUeberschriftText.SetTextColor(Color.ParseColor("#ffaa00"));
				// The size is in pixels, 4 % of the screen height, so it scales with the display
				// instead of with the font setting.
				pUeberschriftText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*4/100);
				UeberschriftEnableTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				UeberschriftEnableTextParams.AddRule(LayoutRules.CenterHorizontal);
				// Left margin 10 % and top margin 3 %; for ScreenWidth 1080 and ScreenHeight 2000
				// that is 108 and 60 px.
				int TopMargin = Konfiguration.OperationalData.ScreenHeight*3/100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth *10/100;
				UeberschriftEnableTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			pClientNameText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pClientNameText != null)
			{
				pClientNameText.Id = 9202;
				pClientNameText.Text = Konfiguration.OperationalData.Sprache.Menu_ClientName;
				pClientNameText.SetTypeface(null, TypefaceStyle.Bold);
				pClientNameText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pClientNameText.SetTextColor(Color.ParseColor("#ffaa00"));
				ClientNameTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				// Row position of the first label; each following label adds 8 % of the height
				// (23, 31, 39 and so on).
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 15 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				ClientNameTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);

			}

			pEditClientName = new EditText(Konfiguration.OperationalData.pMainActivity);
			if (pEditClientName != null)
			{
				pEditClientName.Id = 9203;
				// Starts empty; SetValues fills it from ClientName.
				pEditClientName.Text = "";
				pEditClientName.Gravity = GravityFlags.Center;
				pEditClientName.SetSingleLine(true);
				// The length filter cuts input at 30 characters; the other edit fields allow 40 or
				// 10.
				pEditClientName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(30) });
				ClientNameEditLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				// The width is 48 % of the screen width, and with the 50 % left margin the field
				// ends at 98 %. For ScreenWidth 1080 that is (int)518.4 = 518 px, starting at 540
				// px. Each edit field sits 2 % of the height above its label, here 13 % against 15
				// %.
				pEditClientName.SetWidth((int)(Konfiguration.OperationalData.ScreenWidth*4.8/10));
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 13 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
				ClientNameEditLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				pEditClientName.Visibility = ViewStates.Visible;
			}


			pGlobalKeyText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pGlobalKeyText != null)
			{
				pGlobalKeyText.Id = 9204;
				pGlobalKeyText.Text = Konfiguration.OperationalData.Sprache.Menu_GlobalKey;
				pGlobalKeyText.SetTypeface(null, TypefaceStyle.Bold);
				pGlobalKeyText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pGlobalKeyText.SetTextColor(Color.ParseColor("#ffaa00"));
				GlobalKeyTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 23 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				GlobalKeyTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			pEditGlobalKey = new EditText(Konfiguration.OperationalData.pMainActivity);
			if (pEditGlobalKey != null)
			{
				pEditGlobalKey.Id = 9205;
				pEditGlobalKey.Text = "";
				pEditGlobalKey.Gravity = GravityFlags.Center;
				pEditGlobalKey.SetSingleLine(true);
				// The global key accepts up to 40 characters.
				pEditGlobalKey.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(40) });
				GlobalKeyEditLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				pEditGlobalKey.SetWidth((int)(Konfiguration.OperationalData.ScreenWidth * 4.8 / 10));
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 21 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
				GlobalKeyEditLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				pEditGlobalKey.Visibility = ViewStates.Visible;
			}


			pScanIntervallText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pScanIntervallText != null)
			{
				pScanIntervallText.Id = 9206;
				pScanIntervallText.Text = Konfiguration.OperationalData.Sprache.Menu_ScanIntervallProjects;
				pScanIntervallText.SetTypeface(null, TypefaceStyle.Bold);
				pScanIntervallText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pScanIntervallText.SetTextColor(Color.ParseColor("#ffaa00"));
				ScanIntervallTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 31 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				ScanIntervallTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			pEditScanIntervall = new EditText(Konfiguration.OperationalData.pMainActivity);
			if (pEditScanIntervall != null)
			{
				pEditScanIntervall.Id = 9207;
				pEditScanIntervall.Text = "";
				// ClassNumber asks for a numeric keyboard. The text is still parsed with
				// UInt16.TryParse at save time, so values above 65535 are rejected there.
				pEditScanIntervall.InputType = Android.Text.InputTypes.ClassNumber;
				pEditScanIntervall.Gravity = GravityFlags.Center;
				pEditScanIntervall.SetSingleLine(true);
				// Allows up to 10 characters, more than any UInt16 needs, so the range check
				// happens only at parse time.
				pEditScanIntervall.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(10) });
				ScanIntervallEditLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				pEditScanIntervall.SetWidth((int)(Konfiguration.OperationalData.ScreenWidth * 4.8 / 10));
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 29 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
				ScanIntervallEditLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				pEditScanIntervall.Visibility = ViewStates.Visible;
			}

			pServerCheckRelayText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pServerCheckRelayText != null)
			{
				pServerCheckRelayText.Id = 9210;
				pServerCheckRelayText.Text = Konfiguration.OperationalData.Sprache.Menu_UseRelay;
				pServerCheckRelayText.SetTypeface(null, TypefaceStyle.Bold);
				pServerCheckRelayText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pServerCheckRelayText.SetTextColor(Color.ParseColor("#ffaa00"));
				CheckRelayTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 39 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				CheckRelayTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			CheckRelay = new CheckBox(Konfiguration.OperationalData.pMainActivity);
			if (CheckRelay != null)
			{
				CheckRelay.Id = 9211;
				// Starts unchecked; SetValues sets it from UseRelayService.
				CheckRelay.Checked = false;
				// A tap only swaps the address row; nothing is stored until ButtonSaveClicked.
				CheckRelay.Click += delegate
				{
					CheckboxRelayClicked();
				};
				CheckRelayCheckboxLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 37 / 100;
				// Checkboxes start at 70 % of the width and, like the edit fields, sit 2 % of the
				// height above their label row.
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 70 / 100;
				CheckRelayCheckboxLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				CheckRelay.Visibility = ViewStates.Visible;
			}


			pServerAdresseText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pServerAdresseText != null)
			{
				pServerAdresseText.Id = 9212;
				pServerAdresseText.Text = Konfiguration.OperationalData.Sprache.Menu_ServerAdresse;
				pServerAdresseText.SetTypeface(null, TypefaceStyle.Bold);
				pServerAdresseText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pServerAdresseText.SetTextColor(Color.ParseColor("#ffaa00"));
				ServerAdresseTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 47 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				ServerAdresseTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			// Holds either the server address or, in relay mode, the machine identifier;
			// CheckboxRelayClicked swaps both its label and its content.
			pEditServerAdresse = new EditText(Konfiguration.OperationalData.pMainActivity);
			if (pEditServerAdresse != null)
			{
				pEditServerAdresse.Id = 9213;
				pEditServerAdresse.Text = "";
				pEditServerAdresse.Gravity = GravityFlags.Center;
				pEditServerAdresse.SetSingleLine(true);
				pEditServerAdresse.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(40) });
				ServerAdresseEditLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				pEditServerAdresse.SetWidth((int)(Konfiguration.OperationalData.ScreenWidth * 4.8 / 10));
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 45 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
				ServerAdresseEditLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				pEditServerAdresse.Visibility = ViewStates.Visible;
			}
			
			
			pServerListenPortText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pServerListenPortText != null)
			{
				pServerListenPortText.Id = 9214;
				pServerListenPortText.Text = Konfiguration.OperationalData.Sprache.Menu_ServerListenPort;
				pServerListenPortText.SetTypeface(null, TypefaceStyle.Bold);
				pServerListenPortText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pServerListenPortText.SetTextColor(Color.ParseColor("#ffaa00"));
				ServerListenPortTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 55 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				ServerListenPortTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			pEditServerListenPort = new EditText(Konfiguration.OperationalData.pMainActivity);
			if (pEditServerListenPort != null)
			{
				pEditServerListenPort.Id = 9215;
				pEditServerListenPort.Text = "";
				// Numeric like the scan interval; CheckboxRelayClicked disables this field in
				// relay mode.
				pEditServerListenPort.InputType = Android.Text.InputTypes.ClassNumber;
				pEditServerListenPort.Gravity = GravityFlags.Center;
				pEditServerListenPort.SetSingleLine(true);
				pEditServerListenPort.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(10) });
				ServerListenPortEditLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				pEditServerListenPort.SetWidth((int)(Konfiguration.OperationalData.ScreenWidth * 4.8 / 10));
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 53 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 50 / 100;
				ServerListenPortEditLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				pEditServerListenPort.Visibility = ViewStates.Visible;
			}

			pCheckImportPhotosText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pCheckImportPhotosText != null)
			{
				// The label text depends on whether ServerLicenseEnum is 1 or 5. Show repeats this
				// choice, so a value that changes after Prepare is still picked up.
				if ((Konfiguration.KonfigData.ServerLicenseEnum == 1) || 
					(Konfiguration.KonfigData.ServerLicenseEnum == 5))
				{
					pCheckImportPhotosText.Text = Konfiguration.OperationalData.Sprache.Menu_ImportPhotosVideos;
				}
				else
				{
					pCheckImportPhotosText.Text = Konfiguration.OperationalData.Sprache.Menu_ImportPhotos;
				}
				pCheckImportPhotosText.SetTypeface(null, TypefaceStyle.Bold);
				pCheckImportPhotosText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pCheckImportPhotosText.SetTextColor(Color.ParseColor("#ffaa00"));
				CheckImportPhotosTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 63 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				CheckImportPhotosTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			// Its state is read only in ButtonSaveClicked; unlike the relay checkbox it has no
			// click handler.
			CheckImportPhotos = new CheckBox(Konfiguration.OperationalData.pMainActivity);
			if (CheckImportPhotos != null)
			{
				CheckImportPhotos.Checked = false;
				CheckImportPhotosCheckboxLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 61 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 70 / 100;
				CheckImportPhotosCheckboxLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				CheckImportPhotos.Visibility = ViewStates.Visible;
			}

			pCheckProvidePhotosText = new TextView(Konfiguration.OperationalData.pMainActivity);
			if (pCheckProvidePhotosText != null)
			{
				pCheckProvidePhotosText.Text = Konfiguration.OperationalData.Sprache.Menu_ProvidePhotos;
				pCheckProvidePhotosText.SetTypeface(null, TypefaceStyle.Bold);
				pCheckProvidePhotosText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight*2/100);
				pCheckProvidePhotosText.SetTextColor(Color.ParseColor("#ffaa00"));
				CheckProvidePhotosTextParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 71 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 5 / 100;
				CheckProvidePhotosTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			// This row is attached in Show only on Android R or later, but ButtonSaveClicked
			// always writes its state to ProvidePhotos.
			CheckProvidePhotos = new CheckBox(Konfiguration.OperationalData.pMainActivity);
			if (CheckProvidePhotos != null)
			{
				CheckProvidePhotos.Checked = false;
				CheckProvidePhotosCheckboxLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 69 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 70 / 100;
				CheckProvidePhotosCheckboxLayoutParams.SetMargins(LeftMargin, TopMargin, 0, 0);
				CheckProvidePhotos.Visibility = ViewStates.Visible;
			}

			// Shared message line for validation errors, the please-wait notice and ping results;
			// the timer toggles its visibility every second.
			pFehlerText = new TextView(Konfiguration.OperationalData.pMainActivity);


			if (pFehlerText != null)
			{
				pFehlerText.Id = 9216;
				pFehlerText.Text = "";
				pFehlerText.SetTypeface(null, TypefaceStyle.Bold);
				pFehlerText.SetTextSize(Android.Util.ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
				pFehlerText.SetTextColor(Color.ParseColor("#FFAA00"));
				FehlerTextParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				FehlerTextParams.AddRule(LayoutRules.CenterHorizontal);
				// Sits at 75 % of the height, just above the buttons at 80 %.
				int TopMargin = Konfiguration.OperationalData.ScreenHeight * 75 / 100;
				int LeftMargin = Konfiguration.OperationalData.ScreenWidth * 10 / 100;
				FehlerTextParams.SetMargins(LeftMargin, TopMargin, 0, 0);
			}

			// Each button is a transparent ImageButton with a TextView laid over it in its own
			// RelativeLayout, both centred, so the label shows through the frame image.
			var ButtonSave = new ImageButton(Konfiguration.OperationalData.pMainActivity);
			var ButtonSaveText = new TextView(Konfiguration.OperationalData.pMainActivity);

			if (ButtonSave != null && ButtonSaveText != null)
			{
				ButtonSave.Id = 9217;
				// Click and LongClick both call the same handler, so a long press also saves.
				ButtonSave.Click += delegate
				{
					ButtonSaveClicked();
				};

				ButtonSave.LongClick += delegate
				{
					ButtonSaveClicked();
				};

				// TransparentFrame supplies the visible frame, and the null background removes the
				// default button background behind it.
				ButtonSave.SetImageResource(Resource.Drawable.TransparentFrame);
				ButtonSave.Background = null;

				RelativeLayout.LayoutParams ButtonSaveParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				ButtonSaveParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonSaveParams.AddRule(LayoutRules.CenterVertical);

				ButtonSaveText.Id = 9218;
				ButtonSaveText.Text = Konfiguration.OperationalData.Sprache.Button_Save;
				ButtonSaveText.SetTextColor(Color.ParseColor("#FF0000"));

				RelativeLayout.LayoutParams ButtonSaveTextParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				ButtonSaveTextParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonSaveTextParams.AddRule(LayoutRules.CenterVertical);

				SaveButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
				// These MatchParent params are replaced when Show calls AddView with
				// SaveButtonLayoutParams.
				SaveButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				SaveButtonLayout.AddView(ButtonSave, ButtonSaveParams);
				SaveButtonLayout.AddView(ButtonSaveText, ButtonSaveTextParams);

				SaveButtonLayoutParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				// Save is aligned left, Cancel right and Ping centred, all with a top margin of 80
				// % of the height inside the button layout; for ScreenHeight 2000 that is 1600 px.
				SaveButtonLayoutParams.AddRule(LayoutRules.AlignParentLeft);

				int HeightButtonMargin = (int)(Konfiguration.OperationalData.ScreenHeight*8.0 / 10.0);
				SaveButtonLayoutParams.SetMargins(0, HeightButtonMargin, 0, 0);
			}

			var ButtonCancel = new ImageButton(Konfiguration.OperationalData.pMainActivity);
			var ButtonCancelText = new TextView(Konfiguration.OperationalData.pMainActivity);

			if (ButtonCancel != null && ButtonCancelText != null)
			{
				ButtonCancel.Id = 9219;
				ButtonCancel.Click += delegate
				{
					ButtonCancelClicked();
				};

				ButtonCancel.LongClick += delegate
				{
					ButtonCancelClicked();
				};

				ButtonCancel.SetImageResource(Resource.Drawable.TransparentFrame);
				ButtonCancel.Background = null;

				RelativeLayout.LayoutParams ButtonCancelParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				ButtonCancelParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonCancelParams.AddRule(LayoutRules.CenterVertical);

				ButtonCancelText.Id = 9220;
				ButtonCancelText.Text = Konfiguration.OperationalData.Sprache.Button_Cancel;
				ButtonCancelText.SetTextColor(Color.ParseColor("#FF0000"));

				RelativeLayout.LayoutParams ButtonCancelTextParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				ButtonCancelTextParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonCancelTextParams.AddRule(LayoutRules.CenterVertical);

				CancelButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
				CancelButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				CancelButtonLayout.AddView(ButtonCancel, ButtonCancelParams);
				CancelButtonLayout.AddView(ButtonCancelText, ButtonCancelTextParams);


				CancelButtonLayoutParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				CancelButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);

				int HeightButtonMargin = (int)(Konfiguration.OperationalData.ScreenHeight * 8.0 / 10.0);
				CancelButtonLayoutParams.SetMargins(0, HeightButtonMargin, 0, 0);
			}

			var ButtonPing = new ImageButton(Konfiguration.OperationalData.pMainActivity);
			var ButtonPingText = new TextView(Konfiguration.OperationalData.pMainActivity);

			if (ButtonPing != null && ButtonPingText != null)
			{
				ButtonPing.Id = 9221;
				ButtonPing.Click += delegate
				{
					ButtonPingClicked();
				};

				// The ping handler hands the network test to a thread-pool thread, so the UI
				// thread is not blocked.
				ButtonPing.LongClick += delegate
				{
					ButtonPingClicked();
				};

				ButtonPing.SetImageResource(Resource.Drawable.TransparentFrame);
				ButtonPing.Background = null;

				RelativeLayout.LayoutParams ButtonPingParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				ButtonPingParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonPingParams.AddRule(LayoutRules.CenterVertical);

				ButtonPingText.Id = 9222;
				ButtonPingText.Text = Konfiguration.OperationalData.Sprache.Button_Ping;
				ButtonPingText.SetTextColor(Color.ParseColor("#FF0000"));

				RelativeLayout.LayoutParams ButtonPingTextParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				ButtonPingTextParams.AddRule(LayoutRules.CenterHorizontal);
				ButtonPingTextParams.AddRule(LayoutRules.CenterVertical);

				PingButtonLayout = new RelativeLayout(Konfiguration.OperationalData.pMainActivity);
				PingButtonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				PingButtonLayout.AddView(ButtonPing, ButtonPingParams);
				PingButtonLayout.AddView(ButtonPingText, ButtonPingTextParams);


				PingButtonLayoutParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);
				PingButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);

				int HeightButtonMargin = (int)(Konfiguration.OperationalData.ScreenHeight *8.0/10.0);
				PingButtonLayoutParams.SetMargins(0, HeightButtonMargin, 0, 0);
			}
		}

		/// <summary>
		/// Copies the stored settings into the views, and must run after Prepare because it writes
		/// to the views Prepare creates. Numbers are formatted with a leading space, so 30 becomes
		/// " 30"; RemoveBlanks strips the space again before anything is parsed.
		/// </summary>
		public void SetValues()
		{
			pEditGlobalKey.Text = Konfiguration.OperationalData.SecretData.GlobalKey;
			pEditClientName.Text = Konfiguration.KonfigData.ClientName;
			pEditScanIntervall.Text = String.Format(" {0:0}", Konfiguration.KonfigData.ScanIntervallProjects);
			if (Konfiguration.KonfigData.UseRelayService)
			{
				CheckRelay.Checked = true;
			}
			else
			{
				CheckRelay.Checked = false;
			}
			// Applies the relay state to the address label, the address text and the enabled state
			// of the port field; the branch below then sets the address text again from the same
			// source.
			CheckboxRelayClicked();
			if (CheckRelay.Checked)
			{
				pEditServerAdresse.Text = Konfiguration.KonfigData.MachineIdentifier;
			}
			else
			{
				pEditServerAdresse.Text = Konfiguration.KonfigData.ServerAddress;
			}
			pEditServerListenPort.Text = String.Format(" {0:0}", Konfiguration.KonfigData.ServerListenPort);
			if (Konfiguration.KonfigData.ImportPhotos)
			{
				CheckImportPhotos.Checked = true;
			}
			else
			{
				CheckImportPhotos.Checked = false;
			}
			if (Konfiguration.KonfigData.ProvidePhotos)
			{
				CheckProvidePhotos.Checked = true;
			}
			else
			{
				CheckProvidePhotos.Checked = false;
			}
		}

		/// <summary>
		/// Uses the heading view as a marker that Prepare has run, since Prepare assigns it first.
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
		/// Rebuilds the screen from the views created in Prepare. The root and button layouts are
		/// shared with other screens, so they are emptied first; Android does not allow a view that
		/// still has a parent to be added again. A new blink timer is started on each call.
		/// </summary>
		public void Show()
		{
			Konfiguration.OperationalData.MenuSeite = 2;
			// Content is switched to an empty layout while the root layout is cleared and
			// refilled, and set back to the root layout at the end.
			Konfiguration.OperationalData.pMainActivity.SetContentView(Resource.Layout.activity_clear);

			Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(0);
			Konfiguration.OperationalData.pRootLayout.RemoveAllViews();
			Konfiguration.OperationalData.pButtonLayout.RemoveAllViews();

			// Clears any message left from an earlier visit.
			pFehlerText.Text = "";
			
			MenuAllgemeinTimer = new System.Timers.Timer();
			// 1000 ms per tick, and each tick flips visibility, so the message is shown for one
			// second and hidden for the next.
			MenuAllgemeinTimer.Interval = 1000;
			MenuAllgemeinTimer.Elapsed += new System.Timers.ElapsedEventHandler(MenuAllgemeinTimerHandler);
			MenuAllgemeinTimer.Start();


			Konfiguration.OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftEnableTextParams);

			Konfiguration.OperationalData.pRootLayout.AddView(pClientNameText, ClientNameTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(pEditClientName, ClientNameEditLayoutParams);

			Konfiguration.OperationalData.pRootLayout.AddView(pGlobalKeyText, GlobalKeyTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(pEditGlobalKey, GlobalKeyEditLayoutParams);

			Konfiguration.OperationalData.pRootLayout.AddView(pScanIntervallText, ScanIntervallTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(pEditScanIntervall, ScanIntervallEditLayoutParams);

			Konfiguration.OperationalData.pRootLayout.AddView(pServerCheckRelayText, CheckRelayTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(CheckRelay, CheckRelayCheckboxLayoutParams);

			Konfiguration.OperationalData.pRootLayout.AddView(pServerAdresseText, ServerAdresseTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(pEditServerAdresse, ServerAdresseEditLayoutParams);

			Konfiguration.OperationalData.pRootLayout.AddView(pServerListenPortText, ServerListenPortTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(pEditServerListenPort, ServerListenPortEditLayoutParams);

			Konfiguration.OperationalData.pRootLayout.AddView(pCheckImportPhotosText, CheckImportPhotosTextParams);
			Konfiguration.OperationalData.pRootLayout.AddView(CheckImportPhotos, CheckImportPhotosCheckboxLayoutParams);

			// The provide-photos row is added only on API level 30 (Android R) or later.
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.R)
			{
				Konfiguration.OperationalData.pRootLayout.AddView(pCheckProvidePhotosText, CheckProvidePhotosTextParams);
				Konfiguration.OperationalData.pRootLayout.AddView(CheckProvidePhotos, CheckProvidePhotosCheckboxLayoutParams);
			}

			Konfiguration.OperationalData.pRootLayout.AddView(pFehlerText, FehlerTextParams);

			Konfiguration.OperationalData.pButtonLayout.AddView(SaveButtonLayout, SaveButtonLayoutParams);

			Konfiguration.OperationalData.pButtonLayout.AddView(CancelButtonLayout, CancelButtonLayoutParams);

			Konfiguration.OperationalData.pButtonLayout.AddView(PingButtonLayout, PingButtonLayoutParams);

			RelativeLayout.LayoutParams ButtonlayoutParams = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.WrapContent,
				RelativeLayout.LayoutParams.WrapContent);

			ButtonlayoutParams.AddRule(LayoutRules.CenterHorizontal);

			// pButtonLayout, which holds the three buttons, is itself added to the root layout and
			// centred horizontally; the button offsets set in Prepare apply inside it.
			Konfiguration.OperationalData.pRootLayout.AddView(Konfiguration.OperationalData.pButtonLayout, ButtonlayoutParams);

			Konfiguration.OperationalData.pMainActivity.SetContentView(Konfiguration.OperationalData.pRootLayout);
			Konfiguration.OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.Background);

			// Re-applies the relay state. This also overwrites the address field with the stored
			// server address or machine identifier.
			CheckboxRelayClicked();
			if ((Konfiguration.KonfigData.ServerLicenseEnum == 1) ||
				(Konfiguration.KonfigData.ServerLicenseEnum == 5))
			{
				pCheckImportPhotosText.Text = Konfiguration.OperationalData.Sprache.Menu_ImportPhotosVideos;
			}
			else
			{
				pCheckImportPhotosText.Text = Konfiguration.OperationalData.Sprache.Menu_ImportPhotos;
			}
		}


		/// <summary>
		/// Elapsed runs on a thread-pool thread, so the visibility change is posted to the UI
		/// thread. Each tick flips FehlertextVisible, which gives one second on and one second off;
		/// an empty message blinks without being seen.
		/// </summary>
		private void MenuAllgemeinTimerHandler(object sender, System.Timers.ElapsedEventArgs e)
		{
			RunOnUiThread(() => {

				if (FehlertextVisible)
				{
					pFehlerText.Visibility = ViewStates.Invisible;
				}
				else
				{
					pFehlerText.Visibility = ViewStates.Visible;
				}
				FehlertextVisible = !FehlertextVisible;
			});
		}

		/// <summary>
		/// Removes leading spaces and then trailing spaces, one character at a time; only ' '
		/// counts, not tabs or other whitespace. For "  ab c " the first loop gives "ab c " and the
		/// second gives "ab c". An empty string, or one made only of spaces, returns "".
		/// </summary>
		private String TrimBlanks(String Value)
		{
			bool ExitLoop;
			String Result = Value;
			if (Result.Length > 0)
			{
				ExitLoop = false;
				do
				{
					if (Result[0] == ' ')
					{
						Result = Result.Substring(1, Result.Length - 1);
					}
					else
					{
						ExitLoop = true;
					}
					// Ends the loop once every character has been removed, so Result[0] is never
					// read on an empty string.
					if (Result.Length == 0)
					{
						ExitLoop = true;
					}
				}
				while (!ExitLoop);

				ExitLoop = false;
				// Skipped when the first loop has already removed the whole string.
				if (Result.Length > 0)
				{
					do
					{
						if (Result[Result.Length - 1] == ' ')
						{
							Result = Result.Substring(0, Result.Length - 1);
						}
						else
						{
							ExitLoop = true;
						}
						if (Result.Length == 0)
						{
							ExitLoop = true;
						}
					}
					while (!ExitLoop);
				}
			}
			return Result;
		}

		/// <summary>
		/// Writes the trimmed text back into the five edit fields, so the values checked by save
		/// and ping are the ones on screen.
		/// </summary>
		private void RemoveBlanks()
		{
			pEditClientName.Text = TrimBlanks(pEditClientName.Text);
			pEditGlobalKey.Text = TrimBlanks(pEditGlobalKey.Text);
			pEditScanIntervall.Text = TrimBlanks(pEditScanIntervall.Text);
			pEditServerAdresse.Text = TrimBlanks(pEditServerAdresse.Text);
			pEditServerListenPort.Text = TrimBlanks(pEditServerListenPort.Text);
			// In relay mode the address field holds the machine identifier, which is upper-cased
			// here before save or ping; "ab12" becomes "AB12".
			if (CheckRelay.Checked)
			{
				pEditServerAdresse.Text = pEditServerAdresse.Text.ToUpper();
			}
		}

		/// <summary>
		/// Switches the address row between relay and direct mode. Any text typed into the address
		/// field is replaced by the stored value for the chosen mode, so toggling twice loses
		/// unsaved edits. The port field is disabled in relay mode, and in that mode
		/// ButtonSaveClicked does not store the port.
		/// </summary>
		private void CheckboxRelayClicked()
		{
			if (CheckRelay.Checked)
			{
				pServerAdresseText.Text = Konfiguration.OperationalData.Sprache.Common_MachineIdentifier;
				pEditServerAdresse.Text = Konfiguration.KonfigData.MachineIdentifier;
				pEditServerListenPort.Enabled = false;
			}
			else
			{
				pServerAdresseText.Text = Konfiguration.OperationalData.Sprache.Menu_ServerAdresse;
				pEditServerAdresse.Text = Konfiguration.KonfigData.ServerAddress;
				pEditServerListenPort.Enabled = true;
			}
		}

		/// <summary>
		/// Validates the form and, on success, writes all values to Konfiguration, persists them
		/// and returns to the main menu. Checks run in order: any empty field gives
		/// Error_FillAllFiels, a non-numeric interval or port gives Error_InvalidConfig, and an
		/// interval below 15 gives Error_InvalidValueScanintervall. For example, " 10" trims to
		/// "10", parses, and is rejected, while "15" is accepted.
		/// </summary>
		private void ButtonSaveClicked()
		{
			RemoveBlanks();
			if ((pEditClientName.Text.Length > 0) && (pEditGlobalKey.Text.Length > 0) && (pEditScanIntervall.Text.Length > 0) &&
				(pEditServerAdresse.Text.Length > 0) && (pEditServerListenPort.Text.Length > 0))
			{
				// UInt16.TryParse fails on non-digits or on values above 65535, for example "70000";
				// then an error text is shown and nothing is stored.
				UInt16 ScanIntervall;
				UInt16 ServerListenPort;
				if (!UInt16.TryParse(pEditScanIntervall.Text, out ScanIntervall) || !UInt16.TryParse(pEditServerListenPort.Text, out ServerListenPort))
				{
					pFehlerText.Text = Konfiguration.OperationalData.Sprache.Error_InvalidConfig;
				}
				else if (ScanIntervall >= 15)
				{
					// Reached only when both numbers parsed and the interval is at least 15.
					Konfiguration.KonfigData.ClientName = pEditClientName.Text;
					Konfiguration.OperationalData.SecretData.GlobalKey = pEditGlobalKey.Text;
					// Stored as parsed; " 30" on screen becomes 30.
					Konfiguration.KonfigData.ScanIntervallProjects = ScanIntervall;
					// In relay mode only MachineIdentifier is written. Otherwise only
					// ServerAddress and the port are written, and the other values keep their
					// stored content.
					if (CheckRelay.Checked)
					{
						Konfiguration.KonfigData.UseRelayService = true;
						Konfiguration.KonfigData.MachineIdentifier = pEditServerAdresse.Text;
					}
					else
					{
						Konfiguration.KonfigData.UseRelayService = false;
						Konfiguration.KonfigData.ServerAddress = pEditServerAdresse.Text;
						Konfiguration.KonfigData.ServerListenPort = ServerListenPort;
					}
					if (CheckImportPhotos.Checked)
					{
						Konfiguration.KonfigData.ImportPhotos = true;
					}
					else
					{
						Konfiguration.KonfigData.ImportPhotos = false;
					}
					if (CheckProvidePhotos.Checked)
					{
						Konfiguration.KonfigData.ProvidePhotos = true;
					}
					else
					{
						Konfiguration.KonfigData.ProvidePhotos = false;
					}
					// Stops the blink timer before handing over to the menu; after a validation
					// error it keeps running, so the message keeps blinking.
					MenuAllgemeinTimer.Stop();
					MenuAllgemeinTimer.Dispose();
					// SaveData persists the values just written, and Menu.Show then shows the main
					// menu.
					Konfiguration.SaveData();
					Konfiguration.OperationalData.Menu.Show();
				}
				else
				{
					pFehlerText.Text = Konfiguration.OperationalData.Sprache.Error_InvalidValueScanintervall;
				}
			}
			else
			{
				pFehlerText.Text = Konfiguration.OperationalData.Sprache.Error_FillAllFiels;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread queued by ButtonPingClicked. It sets UseRelayService to the
		/// checkbox state for the test and restores it at the end, together with the
		/// MachineIdentifier kept in OldMachineIdentifier. Other code that reads Konfiguration
		/// during the test sees the temporary values. Every write to the message view is posted
		/// with RunOnUiThread.
		/// </summary>
		void ExecutePing()
		{
			bool OldServerRelayService;

			OldServerRelayService = Konfiguration.KonfigData.UseRelayService;
			Konfiguration.KonfigData.UseRelayService = CheckRelay.Checked;
			CNetwork Network = new CNetwork();
			// Requires an address plus either a port or relay mode.
			if (((pEditServerAdresse.Text.Length > 0) && (pEditServerListenPort.Text.Length > 0)) ||
				((pEditServerAdresse.Text.Length > 0) && (CheckRelay.Checked)))
			{
				// Relay mode passes the field as a machine identifier to GetRelayServer; direct
				// mode passes it as the server address.
				if (CheckRelay.Checked)
				{
					Network.GetRelayServer(pEditServerAdresse.Text);
				}
				else
				{
					Network.UpdateServerAddress(pEditServerAdresse.Text);
				}
				// The port is parsed in relay mode as well, so a non-numeric or oversized value
				// fails here too and shows the init error.
				UInt16 ServerListenPort;

				if (UInt16.TryParse(pEditServerListenPort.Text, out ServerListenPort) && Network.Init(ServerListenPort))
				{
					// The ping result is read from Network.Fehlertext and shown in the message
					// line.
					Network.Ping();
					RunOnUiThread(() => {
						pFehlerText.Text = Network.Fehlertext;
					});
				}
				else
				{
					RunOnUiThread(() => {
						pFehlerText.Text = Konfiguration.OperationalData.Sprache.Network_UnableInit;
					});
				}
			}
			else
			{
				RunOnUiThread(() => {
					pFehlerText.Text = Konfiguration.OperationalData.Sprache.Error_FillAllFiels;
				});
			}
			// Every branch above ends here, so the flag and the identifier are restored whether
			// the test ran, init failed or fields were empty.
			Konfiguration.KonfigData.UseRelayService = OldServerRelayService;
			Konfiguration.KonfigData.MachineIdentifier = OldMachineIdentifier;
		}

		/// <summary>
		/// Checks the same five fields as save, then queues the test on the thread pool. The
		/// address field is copied into MachineIdentifier before queueing, in direct mode as well,
		/// and the old value is kept in OldMachineIdentifier for ExecutePing to restore. Nothing is
		/// saved.
		/// </summary>
		private void ButtonPingClicked()
		{
			RemoveBlanks();
			if ((pEditClientName.Text.Length > 0) && (pEditGlobalKey.Text.Length > 0) && (pEditScanIntervall.Text.Length > 0) &&
				(pEditServerAdresse.Text.Length > 0) && (pEditServerListenPort.Text.Length > 0))
			{
				// Shown at once; ExecutePing later replaces it with the result.
				pFehlerText.Text = Konfiguration.OperationalData.Sprache.Common_PleaseWait;

				OldMachineIdentifier = Konfiguration.KonfigData.MachineIdentifier;
				Konfiguration.KonfigData.MachineIdentifier = pEditServerAdresse.Text;
				System.Threading.ThreadPool.QueueUserWorkItem(o => ExecutePing());
			}
			else
			{
				pFehlerText.Text = Konfiguration.OperationalData.Sprache.Error_FillAllFiels;
			}
		}


		/// <summary>
		/// Puts the stored values back into the edit fields, stops and disposes the timer, and
		/// returns to the menu without saving. The address field gets ServerAddress even when relay
		/// mode is stored, and the checkboxes are left as they are; SetValues refills all of them.
		/// </summary>
		public void ButtonCancelClicked()
		{
			pEditClientName.Text = Konfiguration.KonfigData.ClientName;
			pEditGlobalKey.Text = Konfiguration.OperationalData.SecretData.GlobalKey;
			pEditScanIntervall.Text = String.Format(" {0:0}", Konfiguration.KonfigData.ScanIntervallProjects);
			pEditServerAdresse.Text = Konfiguration.KonfigData.ServerAddress;
			pEditServerListenPort.Text = String.Format(" {0:0}", Konfiguration.KonfigData.ServerListenPort);
			MenuAllgemeinTimer.Stop();
			MenuAllgemeinTimer.Dispose();

			Konfiguration.OperationalData.Menu.Show();
		}

	}
}
