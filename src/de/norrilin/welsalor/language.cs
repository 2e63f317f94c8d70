/*
 * Supplies the app's user-facing texts in German and English: button captions, menu labels,
 * network status lines, general notices and error messages. Language chooses its texts once, in
 * its constructor, from the integer setting Konfiguration.OperationalData.SystemSprache, and
 * stores them in public instance fields that callers read by name. Language_DE and Language_EN
 * hold the same keys as constants, one class per language. These can be read through the type
 * name, with no instance and without consulting the setting. All three types share one naming
 * scheme: a group prefix (Button_, Menu_, Network_, Common_, Error_) followed by a key. Every text
 * is a plain literal, with no placeholders, loading or caching.
 */
namespace de.norrilin.welsalor
{
	/// <summary>
	/// Keeps one mutable string field per text, filled by the constructor from one of two literal
	/// blocks. The language is chosen only during construction, so an instance keeps the language
	/// that was configured when it was created. After SystemSprache changes, only a newly created
	/// instance shows the other language. The fields are neither readonly nor properties, so any
	/// holder of an instance can overwrite a text.
	/// </summary>
	public class Language
	{
		/// <summary>
		/// Eighteen button captions, declared in the same order in which both constructor branches
		/// assign them. Until a branch runs, every field here and below holds null, the default for
		/// a string field.
		/// </summary>
		public string Button_OK;
		public string Button_Menu;
		public string Button_Save;
		public string Button_Add;
		public string Button_Delete;
		public string Button_Cancel;
		public string Button_ScanQR;
		public string Button_Allgemein;
		public string Button_Projekte;
		public string Button_Create;
		public string Button_Zurueck;
		public string Button_Ping;
		public string Button_Help;
		public string Button_Checkout;
		public string Button_Checkin;
		public string Button_AllFolders;
		public string Button_NoFolders;
		public string Button_SelectFolders;
		/// <summary>
		/// Nineteen labels and prompts. Menu_FoldersDeselected is worded as a yes/no question,
		/// unlike the other plain labels. Some keys carry identical text in both languages:
		/// Menu_ClientName is "Client name" and Menu_Rootpath is "Rootpath" in each branch.
		/// </summary>
		public string Menu_ClientName;
		public string Menu_GlobalKey;
		public string Menu_ScanIntervallProjects;
		public string Menu_UseRelay;
		public string Menu_ServerAdresse;
		public string Menu_ServerListenPort;
		public string Menu_ImportPhotos;
		public string Menu_ImportPhotosVideos;
		public string Menu_ProvidePhotos;
		public string Menu_EditProjekt;
		public string Menu_DeleteProjekt;
		public string Menu_Projektname;
		public string Menu_Username;
		public string Menu_Password;
		public string Menu_Rootpath;
		public string Menu_SelectRootpath;
		public string Menu_QRCodeScanned;
		public string Menu_ProjectFolder;
		public string Menu_FoldersDeselected;
		/// <summary>
		/// Eighteen network status texts. None contains a format placeholder such as {0}, so any
		/// file name or detail shown next to them has to be joined on by concatenation.
		/// </summary>
		public string Network_UnableInit;
		public string Network_NoNetwork;
		public string Network_UnableConnect;
		public string Network_UnableGetSessionKey;
		public string Network_UnableLogin;
		public string Network_UnableLogout;
		public string Network_NoAnswer;
		public string Network_AnswerCorrupt;
		public string Network_InvalidPayload;
		public string Network_PingSuccess;
		public string Network_FilePreparedTX;
		public string Network_FilePreparedRX;
		public string Network_FileReceived;
		public string Network_FileSent;
		public string Network_FileDeleted;
		public string Network_NoWriteAccess;
		public string Network_SyncSuccess;
		public string Network_DeletingServerFile;
		/// <summary>
		/// Twenty-one general notices and confirmation questions. Common_FileCheckedOutAskOverride
		/// and Common_FileAskDelete end with a question mark and read as yes/no prompts.
		/// </summary>
		public string Common_Attention;
		public string Common_MachineIdentifier;
		public string Common_NumberProjects;
		public string Common_PleaseWait;
		public string Common_ServiceStarted;
		public string Common_ServiceStopped;
		public string Common_ServiceRunning;
		public string Common_Scanne;
		public string Common_NewPhotosImported;
		public string Common_GetPermission;
		public string Common_HintAppAutoLaunch;
		public string Common_ServerRescanStarted;
		public string Common_ConnectionRefusedBackup;
		public string Common_FileCheckedOutAskOverride;
		public string Common_FileAskDelete;
		public string Common_FileCheckedOut;
		public string Common_FileCheckedIn;
		public string Common_FileImported;
		public string Common_NoSyncBelow30Percent;
		public string Common_AvailableFolders;
		public string Common_SelectedFolders;
		/// <summary>
		/// Twenty-five error messages. The 101 fields across the five groups are each assigned once
		/// in the German branch and once in the English branch, so a new field has to be added to
		/// both blocks. If it is left out of one block, it stays null whenever that language is
		/// active.
		/// </summary>
		public string Error_FillAllFiels;
		public string Error_InvalidValueScanintervall;
		public string Error_DoesNotExist;
		public string Error_ScanFailed;
		public string Error_SyncFailed;
		public string Error_UnableUnzip;
		public string Error_UnableDelete;
		public string Error_XMLFailure;
		public string Error_LoginRefusedParallelSync;
		public string Error_LoginRefusedNoMoreClients;
		public string Error_NoWriteAccess;
		public string Error_FailedScheduleJob;
		public string Error_ServerReScanFailed;
		public string Error_UnableConnectRelayserver;
		public string Error_RelayserverUnableSetIdentifier;
		public string Error_QRCodeScanFailed;
		public string Error_TooManyProjects;
		public string Error_InvalidConfig;
		public string Error_DuplicateProjectname;
		public string Error_FileCheckout;
		public string Error_FileCheckin;
		public string Error_FileNotCheckedout;
		public string Error_CannotLoadServerXML;
		public string Error_NoFoldersInServerXML;
		public string Error_NoFoldersSelectedForProject;

		/// <summary>
		/// Takes no parameters; the language comes only from the static setting read below. If
		/// SystemSprache matches neither SystemSprachen.Deutsch nor SystemSprachen.Enlisch, neither
		/// block runs and all 101 fields remain null. Concatenating such a field then yields an
		/// empty piece, because C# treats a null string as empty in +, while calling a method such
		/// as Length on it throws NullReferenceException.
		/// </summary>
		public Language()
		{

			// Compares the stored integer against the enum member cast to int, so the match is
			// purely numeric. For example, a setting holding the number of SystemSprachen.Deutsch
			// selects this block, and the test for SystemSprachen.Enlisch below then fails,
			// leaving these German texts in place.
			if (Konfiguration.OperationalData.SystemSprache == (int)SystemSprachen.Deutsch) {

				// "OK" is assigned in both branches, so Button_OK reads the same whichever
				// language is active. The same holds for Button_Ping.
				Button_OK = "OK";
				Button_Menu = "Menü";
				Button_Save = "Speichern";
				Button_Add = "Hinzufügen";
				Button_Delete = "Löschen";
				Button_Cancel = "Abbruch";
				Button_ScanQR = "QR Code";

				// Texts are paired key by key across the two branches. For example, Button_Zurueck
				// gets "Zurück" here and "Back" in the English block, so a caller reading
				// Button_Zurueck needs no language test of its own.
				Button_Allgemein = "Allgemein";
				Button_Projekte = "Projekte";
				Button_Create = "Anlegen";
				Button_Zurueck = "Zurück";
				Button_Ping = "Ping";
				Button_Help = "Hilfe";

				Button_Checkout = "Auschecken";
				Button_Checkin = "Einchecken";

				// These three captions form a set of choices: all, none, or a hand-made selection.
				// Their wording should stay parallel across both branches.
				Button_AllFolders = "Alle";
				Button_NoFolders = "Keines";
				Button_SelectFolders = "Auswahl";

				// Several labels here are left in the same wording as the English block ("Client
				// name", "Listen Port", "Username", "Rootpath"). For these keys, switching the
				// language barely changes what is shown.
				Menu_ClientName = "Client name";
				Menu_GlobalKey = "Global Key";
				Menu_ScanIntervallProjects = "Scan Interv. [min]";
				Menu_UseRelay = "Relais-Server";
				Menu_ServerAdresse = "Server Adresse";
				Menu_ServerListenPort = "Listen Port";
				Menu_ImportPhotos = "Fotos teilen";
				Menu_ImportPhotosVideos = "Fotos & Videos teilen";
				Menu_ProvidePhotos = "Fotos & Videos bereitstellen";
				Menu_EditProjekt = "Projekt editieren";
				Menu_DeleteProjekt = "Projekt löschen";
				Menu_Projektname = "Projektname";
				Menu_Username = "Username";
				Menu_Password = "Passwort";
				Menu_Rootpath = "Rootpath";
				Menu_SelectRootpath = "Verzeichnis Rootpath";
				Menu_QRCodeScanned = "Konfiguration aus QR übernommen";
				Menu_ProjectFolder = "Verzeichnisse verwalten";
				Menu_FoldersDeselected = "Abgewählte Verzeichnisse lokal löschen?";

				// The German network texts start with "Fehler" for failures, while confirmations
				// such as Network_PingSuccess end with "erfolgreich". Anything matching on the
				// text, instead of on the field it came from, would break when the language
				// switches.
				Network_UnableInit = "Fehler Initialisierung Netzwerk";
				Network_NoNetwork = "Kein Netzwerk";
				Network_UnableConnect = "Verbindung Server fehlgeschlagen";
				Network_UnableGetSessionKey = "Fehler Verbindungsverschlüsselung";
				Network_UnableLogin = "Fehler Login am Server";
				Network_UnableLogout = "Fehler Logout am Server";
				Network_NoAnswer = "Keine Antwort erhalten";
				Network_AnswerCorrupt = "Ungültige Antwort vom Server";
				Network_InvalidPayload = "Antwort vom Server: ungültige Daten";
				Network_PingSuccess = "Ping erfolgreich";
				Network_FilePreparedTX = "Datei vorbereitet TX";
				Network_FilePreparedRX = "Datei vorbereitet RX";
				Network_FileReceived = "Datei empfangen";
				Network_FileSent = "Datei gesendet";
				Network_FileDeleted = "Datei gelöscht";
				Network_NoWriteAccess = "Kein Schreibzugriff";
				Network_SyncSuccess = "Sync erfolgreich";
				Network_DeletingServerFile = "Lösche Server Datei";

				// The German notices for this block. Common_Scanne is a single verb form with
				// nothing after it, so any item named alongside it is added outside the string.
				Common_Attention = "Achtung";
				Common_MachineIdentifier = "Maschinen-ID";
				Common_NumberProjects = "Anzahl Projekte";
				Common_PleaseWait = "Bitte warten...";
				Common_ServiceStarted = "Service gestartet";
				Common_ServiceStopped = "Service gestoppt!";
				Common_ServiceRunning = "Service aktiv!";
				Common_Scanne = "Scanne";
				Common_NewPhotosImported = "Neue Fotos importiert";
				Common_GetPermission = "Berechtigungen benötigt, siehe Bedienungsanleitung.";
				// The \n inside the literal splits the message into two lines wherever the text is
				// shown as is. The second line lists settings steps separated by "->".
				Common_HintAppAutoLaunch = "Die App benötigt das Recht zum automatischen Start beim Booten.\nEinstellungen -> Akku -> Autostart-Management -> App-Autostart";
				Common_ServerRescanStarted = "Erneuter Scan auf Server gestartet für Projekt";
				Common_ConnectionRefusedBackup = "Verbindung verweigert, Backup läuft";
				Common_FileCheckedOutAskOverride = "Datei bereits ausgecheckt, überschreiben?";
				Common_FileAskDelete = "Datei wirklich löschen?";
				Common_FileCheckedOut = "Datei ausgecheckt";
				Common_FileCheckedIn = "Datei eingecheckt";
				Common_FileImported = "Datei importiert";
				// The 30% is written into the literal itself and reads no setting. The same figure
				// appears in four places: both constructor branches and both constant classes.
				// Changing the number shown to the user means editing all four.
				Common_NoSyncBelow30Percent = "Keine Synchronisation unter 30% Batterie";
				Common_AvailableFolders = "Verfügbare Verzeichnisse";
				Common_SelectedFolders = "Ausgewählte Verzeichnisse";

				// The German error texts. As in every block, each value is a complete literal with
				// no formatting arguments.
				Error_FillAllFiels = "Bitte alle Felder ausfüllen!";
				// The 15 minutes is likewise part of the text only. It appears in the same four
				// places as the 30% above, and the string itself checks nothing.
				Error_InvalidValueScanintervall = "Scan Interv. [min] muss min. 15 min betragen";
				// Begins in lower case and has no subject, so it reads as the end of a sentence
				// rather than a full message.
				Error_DoesNotExist = "existiert nicht";
				Error_ScanFailed = "Fehler Scan";
				Error_SyncFailed = "Fehler Sync";				
				Error_UnableUnzip = "Fehler Entpacken empfangener Daten";
				Error_UnableDelete = "Fehler beim Löschen von Daten";
				Error_XMLFailure = "Fehler XML-Zugriff";
				Error_LoginRefusedParallelSync = "Login verweigert, parallel Sync";
				Error_LoginRefusedNoMoreClients = "Login verweigert, keine weiteren Clients";
				Error_NoWriteAccess = "Kein Schreibzugriff Rootpath";
				Error_FailedScheduleJob = "Fehler beim Planen der Sync-Jobs";
				// Like Common_ServerRescanStarted, this ends on the word for project and contains
				// no project name.
				Error_ServerReScanFailed = "Server Rescan gescheitert für Projekt";
				Error_UnableConnectRelayserver = "Verbindung mit Relay-Service gescheitert";
				Error_RelayserverUnableSetIdentifier = "Kann Maschinen-Kennung nicht an Relay-Service senden";
				Error_QRCodeScanFailed = "Fehler beim Scannen des QR-Codes";
				Error_TooManyProjects = "Zu viele Projekte";
				Error_InvalidConfig = "Ungültige Konfiguration";
				Error_DuplicateProjectname = "Projektname doppelt vergeben";
				Error_FileCheckout = "Kann Datei nicht auschecken";
				Error_FileCheckin = "Kann Datei nicht einchecken";
				Error_FileNotCheckedout = "Datei aktuell nicht ausgecheckt!";
				// Worded as a question ending in "Wiederholen?", so it reads as a retry prompt
				// rather than a plain error.
				Error_CannotLoadServerXML = "Fehler beim Laden -Wiederholen?";
				Error_NoFoldersInServerXML = "Keine Verzeichnisse gefunden";
				Error_NoFoldersSelectedForProject = "Keine Verzeichnisse ausgewählt";

			}

			// This is a separate if and not an else. For English and German at most one block
			// runs, so the two blocks never overwrite each other.
			if (Konfiguration.OperationalData.SystemSprache == (int)SystemSprachen.Enlisch) {

				// Mirrors the German block above: the same 101 fields in the same order, each
				// given its English text. A field added to the class should be assigned here as
				// well as above.
				Button_OK = "OK";
				Button_Menu = "Menu";
				Button_Save = "Save";
				Button_Add = "Add";
				Button_Delete = "Delete";
				Button_Cancel = "Cancel";
				Button_ScanQR = "QR code";

				// Button_Allgemein and Button_Projekte keep their German key names but receive
				// English captions here. The field name does not tell which language its value is
				// in.
				Button_Allgemein = "Common";
				Button_Projekte = "Projects";
				Button_Create = "Create";
				Button_Zurueck = "Back";
				Button_Ping = "Ping";
				Button_Help = "Help";

				Button_Checkout = "Checkout";
				Button_Checkin = "Checkin";

				Button_AllFolders = "All";
				Button_NoFolders = "None";
				Button_SelectFolders = "Select";

				// Matching the German branch, Menu_ClientName and Menu_Rootpath carry the same
				// text in both languages.
				Menu_ClientName = "Client name";
				Menu_GlobalKey = "Global key";
				Menu_ScanIntervallProjects = "Scan interv. [min]";
				Menu_UseRelay = "Relay service";
				Menu_ServerAdresse = "Server address";
				Menu_ServerListenPort = "Listen port";
				Menu_ImportPhotos = "Share photos";
				Menu_ImportPhotosVideos = "Share photos & videos";
				Menu_ProvidePhotos = "Provide photos & videos";
				Menu_EditProjekt = "Edit project";
				Menu_DeleteProjekt = "Delete project";
				Menu_Projektname = "Project name";
				Menu_Username = "User name";
				Menu_Password = "Password";
				Menu_Rootpath = "Rootpath";
				Menu_SelectRootpath = "Folder rootpath";
				Menu_QRCodeScanned = "Configuration updated from QR";
				Menu_ProjectFolder = "Manage folders";
				Menu_FoldersDeselected = "Delete de-selected folder locally?";

				// The English failure texts start with words such as "Unable" or "Failed", or end
				// in "failed". Confirmations end with "successful".
				Network_UnableInit = "Unable to initialize network";
				Network_NoNetwork = "No netowrk";
				Network_UnableConnect = "Connect to server failed";
				Network_UnableGetSessionKey = "Failed to encrypt connection";
				Network_UnableLogin = "Failed to log in on server";
				Network_UnableLogout = "Failed to log out on server";
				Network_NoAnswer = "No answer from server";
				Network_AnswerCorrupt = "Server answer invalid";
				Network_InvalidPayload = "Server answer: invalid payload";
				Network_PingSuccess = "Ping successful";
				Network_FilePreparedTX = "File prepared TX";
				Network_FilePreparedRX = "File prepared RX";
				Network_FileReceived = "File received";
				Network_FileSent = "File sent";
				Network_FileDeleted = "File deleted";
				Network_NoWriteAccess = "No write access";
				Network_SyncSuccess = "Sync successful";
				Network_DeletingServerFile = "Deleting server file";

				// The English notices. Common_Scanne becomes "Scanning" here, again with nothing
				// after it in the string.
				Common_Attention = "Attention";
				Common_MachineIdentifier = "Machine ID";
				Common_NumberProjects = "Number projects";
				Common_PleaseWait = "Please wait...";
				Common_ServiceStarted = "Service started";
				Common_ServiceStopped = "Service stopped!";
				Common_ServiceRunning = "Service running!";
				Common_Scanne = "Scanning";
				Common_NewPhotosImported = "Imported new photos";
				Common_GetPermission = "Needs permissions, see Manual.";
				// Contains the same \n split as the German version, so this text also shows as two
				// lines. The settings path follows on the second line.
				Common_HintAppAutoLaunch = "This app needs the permission to autostart on reboot.\nSettings -> Battery -> Auto launch management -> App auto launch";
				Common_ServerRescanStarted = "New scan startet on server for project";
				Common_ConnectionRefusedBackup = "Connection refused, Backup running";
				Common_FileCheckedOutAskOverride = "File already checked out, overwrite?";
				Common_FileAskDelete = "Are you sure to delete file?";
				Common_FileCheckedOut = "File checked out";
				Common_FileCheckedIn = "File checked in";
				Common_FileImported = "File imported";
				// The 30% figure is repeated literally here, matching the German branch and both
				// constant classes.
				Common_NoSyncBelow30Percent = "No sync below 30% battery";
				Common_AvailableFolders = "Available folders";
				Common_SelectedFolders = "Selected folders";

				// The English error texts, one per Error_ field.
				Error_FillAllFiels = "Please fill in all fields!";
				// The 15-minute figure is repeated literally, matching its three other copies.
				Error_InvalidValueScanintervall = "Scan interv. [min] must be min. 15 min";
				// As in German, this starts in lower case and has no subject.
				Error_DoesNotExist = "does not exist";
				Error_ScanFailed = "Scan failed";
				Error_SyncFailed = "Sync failed";				
				Error_UnableUnzip = "Failed to unzip received data";
				Error_UnableDelete = "Failed to delete data";
				Error_XMLFailure = "XML access failed";
				Error_LoginRefusedParallelSync = "Login refused, parallel sync";
				Error_LoginRefusedNoMoreClients = "Login refused, no more clients";
				Error_NoWriteAccess = "No write access rootpath";
				Error_FailedScheduleJob = "Failed to schedule the sync jobs";
				Error_ServerReScanFailed = "Server rescan failed for project";
				Error_UnableConnectRelayserver = "Failed to connect to relay service";
				Error_RelayserverUnableSetIdentifier = "Unable to send machine identifier to relay service";
				Error_QRCodeScanFailed = "Failed to scan the QR code";
				Error_TooManyProjects = "Too many projects";
				Error_InvalidConfig = "Invalid configuration";
				Error_DuplicateProjectname = "Project name already in use";
				Error_FileCheckout = "Unable to check out file";
				Error_FileCheckin = "Unable to check in file";
				Error_FileNotCheckedout = "File currently not checked out!";
				// Ends with "retry?", matching the question form of the German text.
				Error_CannotLoadServerXML = "Failed to load -retry?";
				Error_NoFoldersInServerXML = "No folders found";
				Error_NoFoldersSelectedForProject = "No folders selected";

			}
		}
	}

	/// <summary>
	/// Exposes the German texts as public constants. Const members are implicitly static, so they
	/// are read as Language_DE.Key with no instance and no look at SystemSprache. Being
	/// compile-time constants, they can also appear where C# requires constant values, such as
	/// attribute arguments or case labels. The class declares the same 101 key names as the fields
	/// of Language.
	/// </summary>
	public class Language_DE
	{
		
		/// <summary>
		/// Texts in this class stay fixed regardless of the configured language. A caller that
		/// reads from here always gets German, even when Language was constructed for English.
		/// </summary>
		public const string Button_OK = "OK";
		public const string Button_Menu = "Menü";
		public const string Button_Save = "Speichern";
		public const string Button_Add = "Hinzufügen";
		public const string Button_Delete = "Löschen";
		public const string Button_Cancel = "Abbruch";
		public const string Button_ScanQR = "QR Code";
		
		public const string Button_Allgemein = "Allgemein";
		public const string Button_Projekte = "Projekte";
		public const string Button_Create = "Anlegen";
		public const string Button_Zurueck = "Zurück";
		public const string Button_Ping = "Ping";
		public const string Button_Help = "Hilfe";
		
		public const string Button_Checkout = "Auschecken";
		public const string Button_Checkin = "Einchecken";
		
		/// <summary>
		/// The all / none / selection trio, with the same German captions the constructor branch
		/// assigns.
		/// </summary>
		public const string Button_AllFolders = "Alle";
		public const string Button_NoFolders = "Keines";
		public const string Button_SelectFolders = "Auswahl";
		
		/// <summary>
		/// Nineteen Menu_ constants, matching the count and order of the corresponding fields in
		/// Language.
		/// </summary>
		public const string Menu_ClientName = "Client name";
		public const string Menu_GlobalKey = "Global Key";
		public const string Menu_ScanIntervallProjects = "Scan Interv. [min]";
		public const string Menu_UseRelay = "Relais-Server";
		public const string Menu_ServerAdresse = "Server Adresse";
		public const string Menu_ServerListenPort = "Listen Port";
		public const string Menu_ImportPhotos = "Fotos teilen";
		public const string Menu_ImportPhotosVideos = "Fotos & Videos teilen";
		public const string Menu_ProvidePhotos = "Fotos & Videos bereitstellen";
		public const string Menu_EditProjekt = "Projekt editieren";
		public const string Menu_DeleteProjekt = "Projekt löschen";
		public const string Menu_Projektname = "Projektname";
		public const string Menu_Username = "Username";
		public const string Menu_Password = "Passwort";
		public const string Menu_Rootpath = "Rootpath";
		public const string Menu_SelectRootpath = "Verzeichnis Rootpath";
		public const string Menu_QRCodeScanned = "Konfiguration aus QR übernommen";
		public const string Menu_ProjectFolder = "Verzeichnisse verwalten";
		public const string Menu_FoldersDeselected = "Abgewählte Verzeichnisse lokal löschen?";
		
		/// <summary>
		/// Eighteen Network_ constants; none of them contains a formatting placeholder.
		/// </summary>
		public const string Network_UnableInit = "Fehler Initialisierung Netzwerk";
		public const string Network_NoNetwork = "Kein Netzwerk";
		public const string Network_UnableConnect = "Verbindung Server fehlgeschlagen";
		public const string Network_UnableGetSessionKey = "Fehler Verbindungsverschlüsselung";
		public const string Network_UnableLogin = "Fehler Login am Server";
		public const string Network_UnableLogout = "Fehler Logout am Server";
		public const string Network_NoAnswer = "Keine Antwort erhalten";
		public const string Network_AnswerCorrupt = "Ungültige Antwort vom Server";
		public const string Network_InvalidPayload = "Antwort vom Server: ungültige Daten";
		public const string Network_PingSuccess = "Ping erfolgreich";
		public const string Network_FilePreparedTX = "Datei vorbereitet TX";
		public const string Network_FilePreparedRX = "Datei vorbereitet RX";
		public const string Network_FileReceived = "Datei empfangen";
		public const string Network_FileSent = "Datei gesendet";
		public const string Network_FileDeleted = "Datei gelöscht";
		public const string Network_NoWriteAccess = "Kein Schreibzugriff";
		public const string Network_SyncSuccess = "Sync erfolgreich";
		public const string Network_DeletingServerFile = "Lösche Server Datei";
		
		/// <summary>
		/// Twenty-one Common_ constants. Common_HintAppAutoLaunch keeps its \n, so it shows as two
		/// lines here too.
		/// </summary>
		public const string Common_Attention = "Achtung";
		public const string Common_MachineIdentifier = "Maschinen-ID";
		public const string Common_NumberProjects = "Anzahl Projekte";
		public const string Common_PleaseWait = "Bitte warten...";
		public const string Common_ServiceStarted = "Service gestartet";
		public const string Common_ServiceStopped = "Service gestoppt!";
		public const string Common_ServiceRunning = "Service aktiv!";
		public const string Common_Scanne = "Scanne";
		public const string Common_NewPhotosImported = "Neue Fotos importiert";
		public const string Common_GetPermission = "Berechtigungen benötigt, siehe Bedienungsanleitung.";
		public const string Common_HintAppAutoLaunch = "Die App benötigt das Recht zum automatischen Start beim Booten.\nEinstellungen -> Akku -> Autostart-Management -> App-Autostart";
		public const string Common_ServerRescanStarted = "Erneuter Scan auf Server gestartet für Projekt";
		public const string Common_ConnectionRefusedBackup = "Verbindung verweigert, Backup läuft";
		public const string Common_FileCheckedOutAskOverride = "Datei bereits ausgecheckt, überschreiben?";
		public const string Common_FileAskDelete = "Datei wirklich löschen?";
		public const string Common_FileCheckedOut = "Datei ausgecheckt";
		public const string Common_FileCheckedIn = "Datei eingecheckt";
		public const string Common_FileImported = "Datei importiert";
		public const string Common_NoSyncBelow30Percent = "Keine Synchronisation unter 30% Batterie";
		public const string Common_AvailableFolders = "Verfügbare Verzeichnisse";
		public const string Common_SelectedFolders = "Ausgewählte Verzeichnisse";
		
		/// <summary>
		/// Twenty-five Error_ constants, completing the same set of keys as Language.
		/// </summary>
		public const string Error_FillAllFiels = "Bitte alle Felder ausfüllen!";
		public const string Error_InvalidValueScanintervall = "Scan Interv. [min] muss min. 15 min betragen";
		public const string Error_DoesNotExist = "existiert nicht";
		public const string Error_ScanFailed = "Fehler Scan";
		public const string Error_SyncFailed = "Fehler Sync";
		public const string Error_UnableUnzip = "Fehler Entpacken empfangener Daten";
		public const string Error_UnableDelete = "Fehler beim Löschen von Daten";
		public const string Error_XMLFailure = "Fehler XML-Zugriff";
		public const string Error_LoginRefusedParallelSync = "Login verweigert, parallel Sync";
		public const string Error_LoginRefusedNoMoreClients = "Login verweigert, keine weiteren Clients";
		public const string Error_NoWriteAccess = "Kein Schreibzugriff Rootpath";
		public const string Error_FailedScheduleJob = "Fehler beim Planen der Sync-Jobs";
		public const string Error_ServerReScanFailed = "Server Rescan gescheitert für Projekt";
		public const string Error_UnableConnectRelayserver = "Verbindung mit Relay-Service gescheitert";
		public const string Error_RelayserverUnableSetIdentifier = "Kann Maschinen-Kennung nicht an Relay-Service senden";
		public const string Error_QRCodeScanFailed = "Fehler beim Scannen des QR-Codes";
		public const string Error_TooManyProjects = "Zu viele Projekte";
		public const string Error_InvalidConfig = "Ungültige Konfiguration";
		public const string Error_DuplicateProjectname = "Projektname doppelt vergeben";
		public const string Error_FileCheckout = "Kann Datei nicht auschecken";
		public const string Error_FileCheckin = "Kann Datei nicht einchecken";
		public const string Error_FileNotCheckedout = "Datei aktuell nicht ausgecheckt!";
		public const string Error_CannotLoadServerXML = "Fehler beim Laden -Wiederholen?";
		public const string Error_NoFoldersInServerXML = "Keine Verzeichnisse gefunden";
		public const string Error_NoFoldersSelectedForProject = "Keine Verzeichnisse ausgewählt";
		
		
	}
	
	/// <summary>
	/// Holds the English texts as constants, the same 101 keys as Language_DE. It is declared
	/// internal, so unlike the public Language_DE it can be reached only from code in the same
	/// assembly.
	/// </summary>
	internal class Language_EN
	{
		
		/// <summary>
		/// As with the German class, every constant here is implicitly static and always yields
		/// English, whatever SystemSprache holds.
		/// </summary>
		public const string Button_OK = "OK";
		public const string Button_Menu = "Menu";
		public const string Button_Save = "Save";
		public const string Button_Add = "Add";
		public const string Button_Delete = "Delete";
		public const string Button_Cancel = "Cancel";
		public const string Button_ScanQR = "QR code";

		public const string Button_Allgemein = "Common";
		public const string Button_Projekte = "Projects";
		public const string Button_Create = "Create";
		public const string Button_Zurueck = "Back";
		public const string Button_Ping = "Ping";
		public const string Button_Help = "Help";
		
		public const string Button_Checkout = "Checkout";
		public const string Button_Checkin = "Checkin";

		/// <summary>
		/// The English all / none / selection captions, parallel to the German "Alle", "Keines",
		/// "Auswahl".
		/// </summary>
		public const string Button_AllFolders = "All";
		public const string Button_NoFolders = "None";
		public const string Button_SelectFolders = "Select";

		/// <summary>
		/// Nineteen Menu_ constants, in the same order as the Language fields and the German
		/// constants.
		/// </summary>
		public const string Menu_ClientName = "Client name";
		public const string Menu_GlobalKey = "Global key";
		public const string Menu_ScanIntervallProjects = "Scan interv. [min]";
		public const string Menu_UseRelay = "Relay service";
		public const string Menu_ServerAdresse = "Server address";
		public const string Menu_ServerListenPort = "Listen port";
		public const string Menu_ImportPhotos = "Share photos";
		public const string Menu_ImportPhotosVideos = "Share photos & videos";
		public const string Menu_ProvidePhotos = "Provide photos & videos";
		public const string Menu_EditProjekt = "Edit project";
		public const string Menu_DeleteProjekt = "Delete project";
		public const string Menu_Projektname = "Project name";
		public const string Menu_Username = "User name";
		public const string Menu_Password = "Password";
		public const string Menu_Rootpath = "Rootpath";
		public const string Menu_SelectRootpath = "Folder rootpath";
		public const string Menu_QRCodeScanned = "Configuration updated from QR";
		public const string Menu_ProjectFolder = "Manage folders";
		public const string Menu_FoldersDeselected = "Delete de-selected folder locally?";
		
		/// <summary>
		/// Eighteen Network_ constants with the same English wording as the English constructor
		/// branch.
		/// </summary>
		public const string Network_UnableInit = "Unable to initialize network";
		public const string Network_NoNetwork = "No netowrk";
		public const string Network_UnableConnect = "Connect to server failed";
		public const string Network_UnableGetSessionKey = "Failed to encrypt connection";
		public const string Network_UnableLogin = "Failed to log in on server";
		public const string Network_UnableLogout = "Failed to log out on server";
		public const string Network_NoAnswer = "No answer from server";
		public const string Network_AnswerCorrupt = "Server answer invalid";
		public const string Network_InvalidPayload = "Server answer: invalid payload";
		public const string Network_PingSuccess = "Ping successful";
		public const string Network_FilePreparedTX = "File prepared TX";
		public const string Network_FilePreparedRX = "File prepared RX";
		public const string Network_FileReceived = "File received";
		public const string Network_FileSent = "File sent";
		public const string Network_FileDeleted = "File deleted";
		public const string Network_NoWriteAccess = "No write access";
		public const string Network_SyncSuccess = "Sync successful";
		public const string Network_DeletingServerFile = "Deleting server file";
		
		/// <summary>
		/// Twenty-one Common_ constants. The 30% notice and the two-line autostart hint match their
		/// other copies.
		/// </summary>
		public const string Common_Attention = "Attention";
		public const string Common_MachineIdentifier = "Machine ID";
		public const string Common_NumberProjects = "Number projects";
		public const string Common_PleaseWait = "Please wait...";
		public const string Common_ServiceStarted = "Service started";
		public const string Common_ServiceStopped = "Service stopped!";
		public const string Common_ServiceRunning = "Service running!";
		public const string Common_Scanne = "Scanning";
		public const string Common_NewPhotosImported = "Imported new photos";
		public const string Common_GetPermission = "Needs permissions, see Manual.";
		public const string Common_HintAppAutoLaunch = "This app needs the permission to autostart on reboot.\nSettings -> Battery -> Auto launch management -> App auto launch";
		public const string Common_ServerRescanStarted = "New scan startet on server for project";
		public const string Common_ConnectionRefusedBackup = "Connection refused, Backup running";
		public const string Common_FileCheckedOutAskOverride = "File already checked out, overwrite?";
		public const string Common_FileAskDelete = "Are you sure to delete file?";
		public const string Common_FileCheckedOut = "File checked out";
		public const string Common_FileCheckedIn = "File checked in";
		public const string Common_FileImported = "File imported";
		public const string Common_NoSyncBelow30Percent = "No sync below 30% battery";
		public const string Common_AvailableFolders = "Available folders";
		public const string Common_SelectedFolders = "Selected folders";
		
		/// <summary>
		/// Twenty-five Error_ constants. The 15-minute figure in Error_InvalidValueScanintervall is
		/// the fourth literal copy of that number.
		/// </summary>
		public const string Error_FillAllFiels = "Please fill in all fields!";
		public const string Error_InvalidValueScanintervall = "Scan interv. [min] must be min. 15 min";
		public const string Error_DoesNotExist = "does not exist";
		public const string Error_ScanFailed = "Scan failed";
		public const string Error_SyncFailed = "Sync failed";
		public const string Error_UnableUnzip = "Failed to unzip received data";
		public const string Error_UnableDelete = "Failed to delete data";
		public const string Error_XMLFailure = "XML access failed";
		public const string Error_LoginRefusedParallelSync = "Login refused, parallel sync";
		public const string Error_LoginRefusedNoMoreClients = "Login refused, no more clients";
		public const string Error_NoWriteAccess = "No write access rootpath";
		public const string Error_FailedScheduleJob = "Failed to schedule the sync jobs";
		public const string Error_ServerReScanFailed = "Server rescan failed for project";
		public const string Error_UnableConnectRelayserver = "Failed to connect to relay service";
		public const string Error_RelayserverUnableSetIdentifier = "Unable to send machine identifier to relay service";
		public const string Error_QRCodeScanFailed = "Failed to scan the QR code";
		public const string Error_TooManyProjects = "Too many projects";
		public const string Error_InvalidConfig = "Invalid configuration";
		public const string Error_DuplicateProjectname = "Project name already in use";
		public const string Error_FileCheckout = "Unable to check out file";
		public const string Error_FileCheckin = "Unable to check in file";
		public const string Error_FileNotCheckedout = "File currently not checked out!";
		public const string Error_CannotLoadServerXML = "Failed to load -retry?";
		public const string Error_NoFoldersInServerXML = "No folders found";
		public const string Error_NoFoldersSelectedForProject = "No folders selected";
		
		
	}

}
