/*
 * Holds the app-wide configuration, the saved run state of the network service and runtime-only
 * data as static fields, and stores them on external storage. Startup code sets the paths with
 * SetPath and creates them with GeneratePath. OneTimeInit and InitData fill the runtime objects,
 * and RestoreData then loads Config01.bin. InitData must run before SetDefault or RestoreData,
 * because it creates the AES helper, the XML buffer and the project arrays they fill. Passwords
 * and the global key are kept plain in OperationalData.SecretData and encrypted in KonfigData on
 * disk. Folder lists per project live in Folders_<name>.xml files with consecutive Folder1,
 * Folder2, ... tags.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using AndroidX.Work;
using static Android.Provider.Settings;
using EVBERA;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Konfiguration 
    /// </summary>
    public static class Konfiguration
    {
        // 1.1.3 ab hier wird die Versionsnummerierung eingeführt, ermöglicht zukünftig vereinfachtes Update der Konfiguration
        private const int VersionKonfiguration = 1;
        /// <summary>
        /// Size of the project and password arrays created in InitData; NumberProjects counts how
        /// many of these slots are in use.
        /// </summary>
        private const int MaxAnzahlProjekte = 10;
        
        /// <summary>
        /// Konfigurationsdaten
        /// </summary>
        public static Konfig KonfigData;

        /// <summary>
        /// Aktiven Projektdaten
        /// </summary>
        public static CRunningData RunningData;

        /// <summary>
        /// Sonstige Daten die während der Ausführung nötig sind, aber nicht gespeichert werden müssen
        /// </summary>
        public static Operational OperationalData;

        /// <summary>
        /// Klasse zum Verschlüsseln der Passwörter
        /// </summary>
        static CAES AES;

        /// <summary>
        /// Randomgenerator für die MachinenID
        /// </summary>
        static Random random;

        /// <summary>
        /// Xml-Leser und Schreiber für alle Projekte
        /// </summary>
        static CXML XMLBuffer;

        /// <summary>
        /// Lässt beim Lesen von Config01.bin und Running.bin nur die gespeicherten Typen zu
        /// </summary>
        private sealed class KonfigBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// The type name is looked up only in the assembly that declares Konfig, and anything
            /// other than the four listed types raises a SerializationException. RestoreData and
            /// GetRunningData catch that and fall back to defaults or a stopped state.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = typeof(Konfig).Assembly.GetType(typeName);
                if ((type != typeof(Konfig)) && (type != typeof(StructProjekt)) && (type != typeof(StructProjekt[])) && (type != typeof(CRunningData)))
                {
                    throw new System.Runtime.Serialization.SerializationException(typeName);
                }
                return type;
            }
        }

        /// <summary>
        /// Setzt alle Verzeichnispfade
        /// </summary>
        public static void SetPath(Context context)
        {
            Java.IO.File[] Dirs = context.GetExternalMediaDirs();
            // Only the first media directory is used; every other path is built from it with plain
            // string concatenation, so StorageDirectoryPath keeps its trailing slash.
            OperationalData.StorageDirectoryPath = Dirs[0].AbsolutePath + "/";
            OperationalData.StorageDirectoryLogs = OperationalData.StorageDirectoryPath + "logs";
            OperationalData.StorageDirectoryConfig = OperationalData.StorageDirectoryPath + "config";

            // From Android 11 (API 30) projects live under the app's media directory; older
            // versions use a WelsaLor folder in the root of external storage.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                OperationalData.StorageDirectoryProjects = OperationalData.StorageDirectoryPath + "projects";
            }
            else
            {
                OperationalData.StorageDirectoryProjects = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/WelsaLor";
            }

            Dirs = context.GetExternalCacheDirs();
            OperationalData.StorageDirectoryTemp = Dirs[0].AbsolutePath;
        }

        /// <summary>
        /// Leert einen Ordner
        /// </summary>
        public static void ClearFolder(string FolderName)
        {
            // The folder itself is kept and only its contents are removed. Each subfolder is
            // emptied by the recursive call before it is deleted, because Delete without recursion
            // needs an empty folder.
            DirectoryInfo folder = new DirectoryInfo(FolderName);

            foreach (FileInfo file in folder.GetFiles())
            {
                file.Delete();
            }

            foreach (DirectoryInfo SubDir in folder.GetDirectories())
            {
                ClearFolder(SubDir.FullName);
                SubDir.Delete();
            }
        }

        /// <summary>
        /// Prüft Android OS auf erlauben von Dateioperationen (ab SDK 23 von noten)
        /// </summary>
        public static bool CheckPermissions(Context context)
        {

            // Below Android 6 (API 23) permissions are granted at install, so the method returns
            // true there.
            bool ret = false;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                bool allow = true;

                // Each check runs only while every earlier one passed, so the first missing
                // permission decides the result.
                if (allow && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.ReceiveBootCompleted) != Android.Content.PM.Permission.Granted) allow = false;
                if (allow && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.Internet) != Android.Content.PM.Permission.Granted) allow = false;
                if (allow && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted) allow = false;
                if (allow && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted) allow = false;
                if (allow && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted) allow = false;
                // The ForegroundService permission exists only from Android 9 (API 28), so it is
                // checked only there.
                if (allow && (Build.VERSION.SdkInt >= BuildVersionCodes.P) && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.ForegroundService) != Android.Content.PM.Permission.Granted) allow = false;

                ret = allow;
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Checkt weitere notwendige Einstellungsanfragen, wie ua. BatterieOptimierung
        /// </summary>
        public static void CheckAdditionalRequests()
        {
            // While the request flag is false, each call asks the system to exempt this package
            // from battery optimisation. MainActivityBlockStartService is set first so the service
            // is not started while the dialog is open.
            if (KonfigData.BatterieOptimasationRequest == false)
            {
                OperationalData.MainActivityBlockStartService = true;

                Intent request = new Intent();
                string packageName = OperationalData.pMainActivity.PackageName;
                request.SetAction(Settings.ActionRequestIgnoreBatteryOptimizations);
                request.SetData(Android.Net.Uri.Parse("package:" + packageName));
                OperationalData.pMainActivity.StartActivityForResult(request, 0);
            }

            // This runs once: the battery optimisation settings list is opened, the action flag is
            // set and saved at once, so later calls skip it.
            if ( (KonfigData.BatterieOptimasationAction == false) && (KonfigData.BatterieOptimasationRequest == true) )
            {
                Intent request = new Intent();
                request.SetAction(Settings.ActionIgnoreBatteryOptimizationSettings);
                OperationalData.pMainActivity.StartActivity(request);

                KonfigData.BatterieOptimasationAction = true;
                SaveData();
            }
        }

        /// <summary>
        /// Prüft ob die Konfiguration vollständig ist
        /// </summary>
        public static bool IsKonfigValid()
        {
            // The null checks come first because the length checks below would throw on null.
            if ( (KonfigData.PackageName == null) || (KonfigData.MachineUUID == null) ||
                (KonfigData.ClientName == null) || (KonfigData.GlobalKey == null) ||
                (KonfigData.ServerAddress == null) || (KonfigData.MachineIdentifier == null))
            {
                return false;
            }

            if ((KonfigData.PackageName.Length <= 0) || (KonfigData.MachineUUID.Length <= 0) ||
                (KonfigData.ClientName.Length <= 0) || (KonfigData.GlobalKey.Length <= 0) ||
                 (KonfigData.ScanIntervallProjects <= 0))
            {
                return false;
            }

            // At least one of the two addresses is needed: a server address, or a machine
            // identifier.
            if ((KonfigData.ServerAddress.Length <= 0 ) && (KonfigData.MachineIdentifier.Length <= 0 ) )
            {
                return false;
            }

            // A listen port of zero is accepted only when the relay service is used.
            if ((KonfigData.ServerListenPort <= 0) && (KonfigData.UseRelayService == false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prüft ob die Projektdaten vollständig sind
        /// </summary>
        public static bool IsProjectValid()
        {
            // The result stays false when no project exists. Once any field of any used project is
            // empty it stays false for the rest of the loop.
            bool bBuf = false;

            /// Min eins muss vorhanden sein
            if (KonfigData.NumberProjects > 0)
            {
                bBuf = true;

                // Only the first NumberProjects slots are checked; the unused slots up to
                // MaxAnzahlProjekte are ignored.
                for (int i=0; i<KonfigData.NumberProjects; i++)
                {
                    if (bBuf == true)
                    {
                        if (KonfigData.Projekt[i].Projektname.Length == 0)
                        {
                            bBuf = false;
                        }
                    }

                    if (bBuf == true)
                    {
                        if (KonfigData.Projekt[i].Username.Length == 0)
                        {
                            bBuf = false;
                        }
                    }

                    if (bBuf == true)
                    {
                        if (KonfigData.Projekt[i].UserPasswort.Length == 0)
                        {
                            bBuf = false;
                        }
                    }

                    if (bBuf == true)
                    {
                        if (KonfigData.Projekt[i].Rootpath.Length == 0)
                        {
                            bBuf = false;
                        }
                    }
                }
            }

            return bBuf;
        }

        /// <summary>
        /// Generiert sämtliche notwendigen Pfade
        /// </summary>
        public static void GeneratePath()
        {
            // Each directory is created only if it is missing.
            try
            {
                string PathNameBuffer;
                PathNameBuffer = OperationalData.StorageDirectoryPath;
                if (!Directory.Exists(PathNameBuffer))
                {
                    Directory.CreateDirectory(PathNameBuffer);
                }

                PathNameBuffer = OperationalData.StorageDirectoryLogs;
                if (!Directory.Exists(PathNameBuffer))
                {
                    Directory.CreateDirectory(PathNameBuffer);
                }

                PathNameBuffer = OperationalData.StorageDirectoryConfig;
                if (!Directory.Exists(PathNameBuffer))
                {
                    Directory.CreateDirectory(PathNameBuffer);
                }

                PathNameBuffer = OperationalData.StorageDirectoryProjects;
                if (!Directory.Exists(PathNameBuffer))
                {
                    Directory.CreateDirectory(PathNameBuffer);
                }

            }
            catch (Exception e)
            {
                // Any exception is caught and discarded, so a failure on one directory also skips
                // the ones after it, and the caller gets no signal.
                e.ToString();
            }
        }

        /// <summary>
        /// Einmalige Initialisierungen bevor alles generiert wird
        /// </summary>
        public static void OneTimeInit()
        {
            // Screen sizes start at 1, not 0; the views size their text and margins from them by
            // multiplication.
            OperationalData.ScreenHeight = 1;
            OperationalData.ScreenWidth = 1;

            OperationalData.ServiceAktiv = false;

            OperationalData.ServerIP = "";

            OperationalData.RelayServiceServer = "";
            OperationalData.RelayServicePort = 0;

            // Every menu and screen object is created once here, so OperationalData keeps a single
            // instance of each for the whole run.
            OperationalData.Menu = new CMenu();
            OperationalData.MenuAllgemein = new CMenuAllgemein();
            OperationalData.MenuProjekte = new CMenuProjekte();
            OperationalData.MenuEditProjekt = new CMenuEditProjekt();
            OperationalData.MenuDeleteProjekt = new CMenuDeleteProjekt();
            OperationalData.MenuProjektFolder = new CMenuProjektFolder();
            OperationalData.Checkout = new CCheckout();
            OperationalData.FolderSelection = new CFolderSelection();

            OperationalData.WorkManagerRunning = false;
            OperationalData.QRScannerActive = false;
        }

        /// <summary>
        /// Standard Wert initialisieren
        /// </summary>
        public static void InitData(Context context)
        {
            // The XML buffer is shared by all folder-list methods below, so they must not run
            // before this line.
            XMLBuffer = new CXML();
            
            OperationalData.ErrorScanNotificationRaised = false;
            OperationalData.ErrorSyncNotificationRaised = false;
            OperationalData.ScannerActiveOnNetwork = false;


            OperationalData.LogOutputAktiv = false;
            OperationalData.LogOutputDebugAktiv = false;

            KonfigData.MaxNumberProjects = MaxAnzahlProjekte;
            // Both arrays get the fixed size of 10 slots; SetDefault and SaveData index them up to
            // MaxAnzahlProjekte and NumberProjects.
            KonfigData.Projekt = new StructProjekt[MaxAnzahlProjekte];
            OperationalData.SecretData.UserPasswort = new string[MaxAnzahlProjekte];

            OperationalData.QRScannerActive = false;

            OperationalData.TerminateNetwork = false;
            OperationalData.SendKeepAlive = false;
            OperationalData.KeepAliveTerminate = false;
            OperationalData.KeepAliveTerminated = false;
            OperationalData.KeepAliveIsIdle = false;

            AES = new CAES();
            // ECB mode without padding is what EncryptToHex and DecryptFromHex in SaveData and
            // RestoreData work with.
            AES.Init("AES/ECB/NoPadding");

            OperationalData.MainActivityBlockStartService = false;
            OperationalData.BlockWorkManager = false;

            OperationalData.DocumentHandler = new CDocumentHandler();
            // The document handler is created here so the file rows can ask whether a file is
            // checked out.
            OperationalData.DocumentHandler.Init(context);

            OperationalData.PictureHandler = new CPictureHandler();
            OperationalData.PictureHandler.Init(context);
        }

        /// <summary>
        /// Defaultwerte für Konfiguration
        /// </summary>
        public static void SetDefault()
        {
            KonfigData.Version = VersionKonfiguration;

            // The package name is only filled when it is still null and the activity is known; a
            // name that already exists is kept.
            if ((KonfigData.PackageName == null) && (OperationalData.pMainActivity != null))
            {
                KonfigData.PackageName = OperationalData.pMainActivity.PackageName;
            }

            random = new Random();
            // Six random values from 0 to 65534 are joined in lower-case hex with no separator,
            // for example 1a2b, ff, 3 ... gives "1a2bff3...". The MD5 of this seed becomes
            // MachineUUID, so every call to SetDefault creates a new machine identity.
            string Seed = string.Format("{0:x}{1:x}{2:x}{3:x}{4:x}{5:x}", random.Next(0, 65535), random.Next(0, 65535), random.Next(0, 65535), random.Next(0, 65535), random.Next(0, 65535), random.Next(0, 65535));
            CMD5 MD5 = new CMD5();
            KonfigData.MachineUUID = MD5.Generate(Seed);

            KonfigData.ClientName = Build.Model;

            ///Globaler Schlüssel ist für den Benutzer am Gerät nicht sichtbar, nur für den Server
            KonfigData.GlobalKey = "";

            // The scan interval is in minutes; StartWorkManager uses it as the period of the
            // background job.
            KonfigData.ScanIntervallProjects = 15;
            KonfigData.ServerAddress = "";
            KonfigData.MachineIdentifier = "";
            KonfigData.UseRelayService = false;
            KonfigData.ServerListenPort = 50000;

            KonfigData.ServiceEnabled = true;

            KonfigData.BatterieOptimasationRequest = false;
            KonfigData.BatterieOptimasationAction = false;

            KonfigData.ImportPhotos = true;
            KonfigData.ProvidePhotos = true;

            // The license model starts as Invalid until the server reports one.
            KonfigData.ServerLicenseEnum = (int)CNetwork.LicensingModel.Invalid;

            OperationalData.SecretData.GlobalKey = "xxx";
            for(int i=0; i<MaxAnzahlProjekte; i++)
            {
                OperationalData.SecretData.UserPasswort[i] = "";
            }

            // The project count is reset and every slot is given empty strings, so the Length
            // checks in IsProjectValid never meet null in a used slot.
            KonfigData.NumberProjects = 0;
            for (int i = 0; i < MaxAnzahlProjekte; i++)
            {
                KonfigData.Projekt[i].Projektname = "";
                KonfigData.Projekt[i].Username = "";
                KonfigData.Projekt[i].UserPasswort = "";
                KonfigData.Projekt[i].Rootpath = "";
            }
        }

        /// <summary>
        /// Schreibt die Konfigurationsdaten
        /// </summary>
        public static void SaveData()
        {
            try
            {
                // The encrypted forms are written into KonfigData just before serialising. After
                // this call KonfigData holds the encrypted texts and SecretData the plain ones.
                KonfigData.GlobalKey = AES.EncryptToHex(OperationalData.SecretData.GlobalKey, "<CONFIG_KEY>");

                // Only the used project slots are encrypted; unused slots are written as they
                // stand.
                for (int i = 0; i < KonfigData.NumberProjects; i++)
                {
                    KonfigData.Projekt[i].UserPasswort = AES.EncryptToHex(OperationalData.SecretData.UserPasswort[i], "<CONFIG_KEY>");
                }
                
                // FileMode.Create replaces any existing Config01.bin.
                Stream stream = File.Open(OperationalData.StorageDirectoryPath + "Config01.bin", FileMode.Create);
                if (stream != null)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    if (bf != null)
                    {
                        // The marshalled size of the struct is saved with it, so RestoreData can
                        // detect a layout change.
                        KonfigData.StructSize = System.Runtime.InteropServices.Marshal.SizeOf(KonfigData);

                        bf.Serialize(stream, Konfiguration.KonfigData);
                    }
                    stream.Close();
                }
            }
            catch (IOException e)
            {
                // Only IOException is caught; other failures reach the caller.
                e.ToString();
            }
        }

        /// <summary>
        /// Liest die Konfigurationsdaten
        /// </summary>
        public static void RestoreData()
        {
            // Defaults are set first, so a missing or unreadable file leaves a full default
            // configuration.
            SetDefault();

            try
            {
                Stream stream = File.Open(OperationalData.StorageDirectoryPath + "Config01.bin", FileMode.Open);
                if (stream != null)
                {
                    // The binder limits which types the file may create; see KonfigBinder.
                    BinaryFormatter bf = new BinaryFormatter { Binder = new KonfigBinder() };
                    if (bf != null)
                    {
                        try
                        {
                            KonfigData = (Konfig)bf.Deserialize(stream);

                            // Two checks can reset the data: a stored size that differs from the
                            // current struct layout, and a stored version that differs from
                            // VersionKonfiguration. Either check calls SetDefault.
                            if (System.Runtime.InteropServices.Marshal.SizeOf(KonfigData) != KonfigData.StructSize)
                            {
                                SetDefault();
                            }

                            // Hier die Versionsprüfung falls sich das Struct Konfig ändert
                            if (KonfigData.Version != VersionKonfiguration)
                            {
                                SetDefault();
                            }

                            // The plain key and passwords are copied into SecretData. This is the
                            // form the rest of the app reads, while KonfigData is overwritten with
                            // encrypted texts on the next SaveData.
                            Konfiguration.KonfigData.GlobalKey = AES.DecryptFromHex(Konfiguration.KonfigData.GlobalKey, "<CONFIG_KEY>");
                            OperationalData.SecretData.GlobalKey = Konfiguration.KonfigData.GlobalKey;

                            for (int i = 0; i < KonfigData.NumberProjects; i++)
                            {
                                KonfigData.Projekt[i].UserPasswort = AES.DecryptFromHex(KonfigData.Projekt[i].UserPasswort, "<CONFIG_KEY>");
                                OperationalData.SecretData.UserPasswort[i] = KonfigData.Projekt[i].UserPasswort;
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure while deserialising or decrypting falls back to
                            // defaults; the exception is not passed on.
                            e.GetHashCode();
                            SetDefault();
                        }
                    }
                    stream.Close();
                }
            }
            catch (IOException e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// Entfernt nicht mehr existierende Ordner aus der Ordnerliste eines Projekts
        /// </summary>
        public static void VerifyFoldersForProject(int Index, string ProjetRootPath)
        {
            // The list is reloaded from the XML file first, so the check runs on what is stored,
            // not on older data in memory.
            LoadFoldersForProject(Index);

            if (KonfigData.Projekt[Index].NumberSelectedFolders > 0)
            {
                bool bReady = false;
                // Directory.GetLastWriteTime returns a date in 1601 for a path that does not
                // exist. Any date before 1900 therefore marks a folder that is gone.
                DateTime CreationTime = new DateTime(1900,1,1);
                string PathBuffer = "";
                
                // Schritt 1 Ordner dessen Zeit vor "1900-1-1" existieren nicht, daher ungültige Ordner herausfischen
                for (int i = 0; i < KonfigData.Projekt[Index].NumberSelectedFolders; i++)
                {
                    // The name RootFolder stands for the project root itself rather than a
                    // subfolder.
                    if (KonfigData.Projekt[Index].SelectedFolders[i] == "RootFolder")
                    {
                        PathBuffer = ProjetRootPath;
                    }
                    else
                    {
                        PathBuffer = ProjetRootPath + "/" + KonfigData.Projekt[Index].SelectedFolders[i];
                    }

                    if (Directory.GetLastWriteTime(PathBuffer) < CreationTime)
                    {
                        // A missing folder is blanked, not removed, so the count and the array in
                        // memory keep their size until the next load.
                        KonfigData.Projekt[Index].SelectedFolders[i] = "";
                        bReady = true;
                    }
                }

                // schritt 2 wenn nötig xml datei aktualisieren
                if (bReady == true)
                {
                    // The file is rewritten only when something was blanked, and the Folder tags
                    // are renumbered without gaps. For example, Folder1 A, Folder2 B (gone),
                    // Folder3 C become Folder1 A, Folder2 C.
                    string FolderFileString = Konfiguration.OperationalData.StorageDirectoryConfig + string.Format("/Folders_{0:s}.xml", Konfiguration.KonfigData.Projekt[Index].Projektname);
                    string TagString;
                    XMLBuffer.CreateNewFile(FolderFileString, "Folders");

                    int CountPos = 0;
                    for (int i = 0; i < KonfigData.Projekt[Index].NumberSelectedFolders; i++)
                    {
                        if (KonfigData.Projekt[Index].SelectedFolders[i].Length > 0)
                        {
                            TagString = string.Format("Folder{0:0}", CountPos + 1);
                            XMLBuffer.InsertStringValue(1, TagString, KonfigData.Projekt[Index].SelectedFolders[i], "Folders", "", "", "", "");
                            CountPos++;
                        }
                    }

                    XMLBuffer.SaveFile();
                }
            }
        }

        /// <summary>
        /// Neuer Ordner soll zu Foldersliste hinzugefügt werden
        /// </summary>
        public static void AddFolderToFoldersForProject(int Index, string folder)
        {
            string FolderFileString = Konfiguration.OperationalData.StorageDirectoryConfig + string.Format("/Folders_{0:s}.xml", Konfiguration.KonfigData.Projekt[Index].Projektname);

            // Nothing happens when the project's folder file cannot be loaded, so a project with
            // no file gets no entry here.
            if (XMLBuffer.LoadFile(FolderFileString))
            {
                bool bReady = false;
                int CountFolderTags = 0;
                string TagString;

                // The first Folder tag with an empty value ends the count. For example, with
                // Folder1 and Folder2 present the new folder is stored as Folder3. Duplicates are
                // not checked.
                do
                {
                    TagString = string.Format("Folder{0:0}", CountFolderTags + 1);

                    if (XMLBuffer.GetStringValue(1, TagString, "Folders", "", "", "", "").Length > 0)
                    {
                        CountFolderTags++;
                    }
                    else
                    {
                        bReady = true;
                    }
                } while (!bReady);

                TagString = string.Format("Folder{0:0}", CountFolderTags + 1);
                XMLBuffer.InsertStringValue(1, TagString, folder, "Folders", "", "", "", "");

                XMLBuffer.SaveFile();
            }

        }

        /// <summary>
        /// Lädt die Ausgewählten Ordner für ein Index
        /// </summary>
        public static void LoadFoldersForProject(int Index)
        {
            // The count is reset first. When the file does not load it stays 0 and SelectedFolders
            // is left as it was.
            KonfigData.Projekt[Index].NumberSelectedFolders = 0;

            bool bReady = false;
            int CountFolderTags = 0;
            string TagString;
            string TagStringValue;

            string FolderFileString = Konfiguration.OperationalData.StorageDirectoryConfig + string.Format("/Folders_{0:s}.xml", Konfiguration.KonfigData.Projekt[Index].Projektname);

            if (XMLBuffer.LoadFile(FolderFileString))
            {

                // Anzahl bestimmen
                do
                {
                    TagString = string.Format("Folder{0:0}", CountFolderTags + 1);
                    TagStringValue = XMLBuffer.GetStringValue(1, TagString, "Folders", "", "", "", "");

                    if (TagStringValue.Length > 0)
                    {
                        KonfigData.Projekt[Index].NumberSelectedFolders++;
                        CountFolderTags++;
                    }
                    else
                    {
                        bReady = true;
                    }

                } while (!bReady);

                // The array is sized from that count, then a second pass over the same tags fills
                // it.
                KonfigData.Projekt[Index].SelectedFolders = new string[KonfigData.Projekt[Index].NumberSelectedFolders];

                if (KonfigData.Projekt[Index].SelectedFolders != null)
                {
                    CountFolderTags = 0;
                    bReady = false;
                    int i = 0;

                    do
                    {
                        TagString = string.Format("Folder{0:0}", CountFolderTags + 1);
                        TagStringValue = XMLBuffer.GetStringValue(1, TagString, "Folders", "", "", "", "");

                        if (TagStringValue.Length > 0)
                        {
                            // The bound check keeps the fill inside the array even if the second
                            // pass finds more tags than the first.
                            if (i < KonfigData.Projekt[Index].NumberSelectedFolders)
                            {
                                KonfigData.Projekt[Index].SelectedFolders[i] = TagStringValue;
                                i++;
                            }

                            CountFolderTags++;
                        }
                        else
                        {
                            bReady = true;
                        }

                    } while (!bReady);
                }
                else
                {
                    KonfigData.Projekt[Index].NumberSelectedFolders = 0;
                }
            }
        }

        /// <summary>
        /// Status des Network Service's Speichern
        /// </summary>
        public static void SetRunningData(bool Status)
        {
            try
            {
                // The flag is set in memory and then written at once, so the file's write time
                // also marks the time of the last status update.
                RunningData.IsRunning = Status;

                Stream stream = File.Open(OperationalData.StorageDirectoryPath + "Running.bin", FileMode.Create);
                if (stream != null)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    if (bf != null)
                    {
                        // The struct size is stored alongside, so GetRunningData can reject a file
                        // written with another layout.
                        RunningData.StructSize = System.Runtime.InteropServices.Marshal.SizeOf(RunningData);

                        bf.Serialize(stream, RunningData);
                    }
                    stream.Close();
                }
            }
            catch (IOException e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// Liest den gespeicherten Status des Network Service's
        /// </summary>
        public static bool GetRunningData()
        {
            bool bRunning = false;

            // A status older than 240 minutes (four hours) is first overwritten as stopped, so a
            // service that ended without reporting is not seen as running.
            if (GetLastSyncTooOld(240))
            {
                SetRunningData(false);
            }

            try
            {
                Stream stream = File.Open(OperationalData.StorageDirectoryPath + "Running.bin", FileMode.Open);

                if (stream != null)
                {
                    BinaryFormatter bf = new BinaryFormatter { Binder = new KonfigBinder() };
                    if (bf != null)
                    {
                        try
                        {
                            // The result is true only when the file deserialises through the
                            // binder, its stored size matches and IsRunning is set. A missing
                            // file, an IOException or a size mismatch all give false.
                            RunningData = (CRunningData)bf.Deserialize(stream);
                            if (System.Runtime.InteropServices.Marshal.SizeOf(RunningData) == RunningData.StructSize)
                            {
                                bRunning = RunningData.IsRunning;
                            }
                        }
                        catch (Exception e)
                        {
                            e.GetHashCode();
                            // A file that cannot be read is replaced with a stopped status.
                            SetRunningData(false);
                        }
                    }
                    stream.Close();
                }
            }
            catch (IOException e)
            {
                e.ToString();
            }

            return bRunning;
        }

        /// <summary>
        /// Prüft ob die Id in der Datei noch aktuell ist, sollte seit min nicht bearbeitet worden sein
        /// </summary>
        public static bool GetLastSyncTooOld(int Minutes)
        {
            bool bRet = false;

            string BackupFile = OperationalData.StorageDirectoryPath + "Running.bin";

            // File.GetLastWriteTime returns a date in 1601 for a missing file, so a missing
            // Running.bin always counts as too old.
            DateTime Modified = File.GetLastWriteTime(BackupFile);
            DateTime Now = DateTime.Now.ToLocalTime();
            TimeSpan Diff = Now.Subtract(Modified);

            if (Diff.TotalMinutes > Minutes)
            {
                bRet = true;
                // Reporting too old also releases the work manager block as a side effect.
                OperationalData.BlockWorkManager = false;
            }

            return bRet;
        }

        /// <summary>
        /// Prüft den aktuellen Batterieladestand für die Anzeige bzw. fürs Oberflächenupdate im Main
        /// </summary>
        public static int GetBatteryLevel(Context context)
        {
            IntentFilter filter = new IntentFilter(Intent.ActionBatteryChanged);
            Intent battery = context.RegisterReceiver(null, filter);

            // The result is the percentage of level over scale, rounded down. For example, level
            // 45 and scale 50 give 90. The receiver is null, so this only reads the last battery
            // broadcast and registers nothing.
            int Level = battery.GetIntExtra("level", -1);
            int Scale = battery.GetIntExtra("scale", -1);

            return (int)Math.Floor(Level * 100.0 / Scale);
        }

        /// <summary>
        /// Startet den periodischen WorkManager neu
        /// </summary>
        public static void StartWorkManager(Context context)
        {
            // Vorher unbedingt alles alte löschen
            WorkManager.GetInstance(context).CancelAllWorkByTag("JASC");
            // Both tags are cancelled, covering the periodic job and the single run, so no old
            // work stays queued next to the new one.
            WorkManager.GetInstance(context).CancelAllWorkByTag("JASCSingle");

            // The thread waits one second between cancelling and enqueueing.
            System.Threading.Thread.Sleep(1000);
            
            // dann neu starten verzögert
            PeriodicWorkRequest.Builder Builder = PeriodicWorkRequest.Builder.From<PeriodicWorkManager>(KonfigData.ScanIntervallProjects, Java.Util.Concurrent.TimeUnit.Minutes);
            // The period comes from ScanIntervallProjects in minutes; WorkManager raises periods
            // below its 15-minute minimum to 15. A failed run retries with a linear backoff
            // starting at 10001 ms.
            Builder.SetBackoffCriteria(BackoffPolicy.Linear, TimeSpan.FromMilliseconds(10001));
            Builder.SetConstraints(Constraints.None);
            PeriodicWorkRequest _myWork = Builder.AddTag("JASC").Build();

            // The Replace policy for the unique name JASC means a repeated call swaps the job
            // instead of adding a second one.
            WorkManager.GetInstance(context).EnqueueUniquePeriodicWork("JASC", ExistingPeriodicWorkPolicy.Replace, _myWork);

        }
    }
}
