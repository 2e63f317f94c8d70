/*
 * Keeps one configured project folder in step with a server. ScanProjekt walks the local tree and
 * writes a scan result XML holding a hash per folder and one total hash; when asked, it first
 * imports camera media into a per-client subfolder. SyncProject logs in and compares that total
 * hash with the server's. On a mismatch it has the server rescan, downloads the server's XML and
 * transfers files in both directions. Both XMLs list folders as Folder1, Folder2, … and files as
 * File1, File2, …, and every lookup walks these keys until the first empty name. Copies saved as
 * .old after a complete sync are the baseline that tells a deleted file from a new one, while
 * ProvidePhotos hands photos of other clients to the picture handler.
 */
using Android;
using Android.Annotation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using System;
using System.Linq;
using EVBERA;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// One instance serves the project chosen by SetzeIndex. The scan and sync methods share
    /// counters, hash buffers and XML objects held in fields. ScanProjekt must have run before
    /// SyncProject, because only ScanProjekt assigns Rootpath, which the transfer and path checks
    /// use.
    /// </summary>
    class CProjekt
    {
        /// <summary>
        /// Counted in NumberFilesSynced, which rises on each transfer but not on a deletion.
        /// DoSync's loops stop once it is reached, and SyncProject then skips the closing server
        /// refresh and the .old baseline update, so the remaining files are handled on a later run.
        /// </summary>
        const int MaxFilePerSync = 250;                 //Max file to sync during one pass
        /// <summary>
        /// Size threshold in bytes (32 KiB). Smaller files always use the plain transfer; files at
        /// or above it may use the multi-file mode when the relay service is on and the licence is
        /// Pro or Advanced.
        /// </summary>
        const long MinFileSizeParallelTransfer = 32768; //Min filesize for parallel transfer connection

        /// <summary>
        /// Gives string hashes for three uses: file and folder names (only to fix their processing
        /// order), the per-folder FolderHash and the project's TotalHash.
        /// </summary>
        private CMD5 MD5;
        /// <summary>
        /// Stays -1 until SetzeIndex is called. Nearly every method indexes
        /// Konfiguration.KonfigData.Projekt with it, so SetzeIndex has to come first.
        /// </summary>
        private int ProjektIndex;
        /// <summary>
        /// Copied from the project configuration by ScanProjekt. All folder names in the XMLs are
        /// relative to it, and "RootFolder" names the path itself.
        /// </summary>
        private String Rootpath;

        /// <summary>
        /// Receives the fresh scan result. It is recreated and saved to
        /// Scanresult_&lt;project&gt;.xml on every pass of ScanProjekt's loop.
        /// </summary>
        private CXML ScanResultXML;
        /// <summary>
        /// Used only by HandleReceivedServerXMLFile to parse a freshly received server XML.
        /// </summary>
        private CXML XMLBuffer;

        /// <summary>
        /// Set by ProcessFile once any file was written in the current pass. Until then a folder
        /// change does not advance Folderindex, so the first folder with files still lands in
        /// Folder1.
        /// </summary>
        private bool FirstFileFound;
        /// <summary>
        /// The 1-based number of the Folder node currently being filled in ScanResultXML;
        /// ScanFolders resets it to 1.
        /// </summary>
        private int Folderindex;
        /// <summary>
        /// Concatenation of folder name, file name and both time halves for each file of the
        /// current folder. Its MD5 becomes that folder's FolderHash, and it is emptied when the
        /// folder is closed.
        /// </summary>
        private String FolderHashRaw;
        /// <summary>
        /// Positions from which GetClientFolderHash and GetServerFolderHash resume their searches.
        /// DoSync resets both to 0 before its loops.
        /// </summary>
        private int IndexGetClientFolderHash;
        private int IndexGetServerFolderHash;
        /// <summary>
        /// Concatenation of all folder hashes in the order they were written; its MD5 is the
        /// project's TotalHash.
        /// </summary>
        private String TotalHashRaw;
        /// <summary>
        /// The 1-based number of the next File node within the current folder. ScanFilesFromFolder
        /// resets it to 1 for each folder.
        /// </summary>
        private int Fileindex;
        /// <summary>
        /// Last folder a file or skipped entry was written for. ProcessFile compares it with the
        /// current folder's full path to notice a folder change.
        /// </summary>
        private String LastFoldername;

        /// <summary>
        /// Transfers made in the current SyncProject call, checked against MaxFilePerSync.
        /// </summary>
        private int NumberFilesSynced;

        /// <summary>
        /// Holds Server_&lt;project&gt;.xml as received. ServerXMLOld is the .old copy kept from
        /// the last complete sync, and ServerXMLOldExist says whether it loaded. DoSyncClientFile
        /// needs that flag to tell a file deleted on the server from a new local one.
        /// </summary>
        private CXML ServerXML;
        private CXML ServerXMLOld;
        private bool ServerXMLOldExist;

        /// <summary>
        /// Holds Scanresult_&lt;project&gt;.xml from the latest local scan. The .old copy and its
        /// flag let DoSyncServerFile tell a file deleted locally from one that is new on the
        /// server.
        /// </summary>
        private CXML ClientXML;
        private CXML ClientXMLOld;
        private bool ClientXMLOldExist;

        /// <summary>
        /// True after ScanFiles wrote a folder entry taken from the server XML, which has already
        /// advanced Folderindex. It stops the next folder change from closing or advancing again; a
        /// selected folder with at least one recorded file clears it.
        /// </summary>
        private bool LastFolderSkipped;
        /// <summary>
        /// Set by ProcessDirectory when it added a local folder unknown to the server to the
        /// selection; ScanProjekt then runs another pass.
        /// </summary>
        private bool NewFolderFound;

        /// <summary>
        /// Creates the helper and XML objects. Rootpath stays unset until ScanProjekt runs, and
        /// ProjektIndex stays -1 until SetzeIndex.
        /// </summary>
        public CProjekt()
        {
            MD5 = new CMD5();
            ProjektIndex = -1;
            ScanResultXML = new CXML();
            XMLBuffer = new CXML();
            ServerXML = new CXML();
            ServerXMLOld = new CXML();
            ClientXML = new CXML();
            ClientXMLOld = new CXML();
            ServerXMLOldExist = false;
            ClientXMLOldExist = false;
            LastFolderSkipped = false;
        }

        /// <summary>
        /// Selects the entry in Konfiguration.KonfigData.Projekt that all other methods work on; no
        /// range check is made here.
        /// </summary>
        public void SetzeIndex(int Index)
        {
            this.ProjektIndex = Index;
        }

        private void LogOutput(String Text, bool LogFileEnabled)
        {
            MainActivity.LogOutput(Text, LogFileEnabled);
        }

        /// <summary>
        /// Builds a fresh scan result for the project and reports whether it was written. It
        /// returns false in these cases: an empty root path, a missing root folder (logged), a
        /// failed walk, an XML that could not be saved, or an exception (logged with its full
        /// text). With no selected folders it warns once and still returns true.
        /// </summary>
        public bool ScanProjekt(bool DoLogoutput, bool ImportPhotosOnScan)
        {
            bool Erfolg = false;

            // Refreshed on every scan; the transfer, deletion and path checks of the sync methods
            // use this value later.
            Rootpath = Konfiguration.KonfigData.Projekt[ProjektIndex].Rootpath;

            try
            {
                // An empty root path skips everything, and the method returns false without a log
                // entry.
                if (Rootpath.Length > 0)
                {
                    if (System.IO.Directory.Exists(Rootpath) == true)
                    {
                        // Photo import runs only when the caller asks for it, the configuration
                        // enables it and a client name is set; its result only decides whether a
                        // log line is written.
                        if (ImportPhotosOnScan == true)
                        {
                            if (Konfiguration.KonfigData.ImportPhotos == true)
                            {
                                if (Konfiguration.KonfigData.ClientName.Length > 0)
                                {
                                    // Returns true when at least one camera file was copied in. An
                                    // exception inside it leaves this block and is caught below.
                                    if (ImportPhotos() == true)
                                    {
                                        if (DoLogoutput == true)
                                        {
                                            LogOutput(Konfiguration.OperationalData.Sprache.Common_NewPhotosImported + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname, true);
                                        }
                                    }
                                }
                            }
                        }

                        if (DoLogoutput == true)
                        {
                            LogOutput(Konfiguration.OperationalData.Sprache.Common_Scanne + " " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + " ...", false);
                        }

                        bool SelectedFoldersInfo = false;
                        do
                        {
                            // Reloads the selection on each pass, so folders added during the
                            // previous pass count as selected now.
                            Konfiguration.LoadFoldersForProject(ProjektIndex);

                            if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders > 0)
                            {
                                // The same path is read back by SyncProject, DoSync and
                                // ProvidePhotos; the project name is inserted as it stands.
                                String ScanresultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Scanresult_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                                // Starts an empty document, so entries from an earlier scan never
                                // carry over into this one.
                                ScanResultXML.CreateNewFile(ScanresultPath, "Scanresult");

                                // FirstFileFound and NewFolderFound are per pass. Resetting them
                                // keeps folder numbering starting at Folder1 and keeps a flag from
                                // the previous pass from causing another loop.
                                FirstFileFound = false;

                                NewFolderFound = false;
                                // Fills ScanResultXML with folder and file entries and the
                                // TotalHash; it may set NewFolderFound on the way.
                                Erfolg = ScanFolders();
                                // The result is saved even after a failed walk. A failed save
                                // makes the whole scan count as failed.
                                if (ScanResultXML.SaveFile() == false)
                                {
                                    Erfolg = false;
                                }
                            }
                            else  //No folders to sync for project
                            {
                                // SelectedFoldersInfo limits the warning and the notification to
                                // once per call, even if the loop repeats.
                                if (SelectedFoldersInfo == false)
                                {
                                    LogOutput(Konfiguration.OperationalData.Sprache.Error_NoFoldersSelectedForProject + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname, true);
                                    if (Konfiguration.OperationalData.Notification != null)
                                    {
                                        Konfiguration.OperationalData.Notification.Notify(Konfiguration.OperationalData.Sprache.Error_NoFoldersSelectedForProject + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                                    }
                                    SelectedFoldersInfo = true;
                                }
                                // Having nothing selected counts as success.
                                Erfolg = true;
                            }
                            //Because of selecting now new folder could be found while scanning, we have to scan once more!
                        } while (NewFolderFound == true && Erfolg == true);
                    }
                    else
                    {
                        LogOutput(Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + " " + Konfiguration.OperationalData.Sprache.Error_DoesNotExist, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the import, the folder walk or the XML handling all end up here
                // and go to the log file.
                String ExString = ex.ToString();
                LogOutput(ExString, true);
            }

            if (Erfolg == true)
            {
                // Clearing the flag lets FehlerScan raise a notification again on the next
                // failure.
                Konfiguration.OperationalData.ErrorScanNotificationRaised = false;
            }
            return Erfolg;
        }

        /// <summary>
        /// Mirrors the files that other clients placed under Smartphone/ into the picture handler:
        /// new ones are provided, and handler entries of this project that are no longer listed are
        /// deleted. It runs only on API 30 (R) or later, with providing enabled, a client name set
        /// and no network termination pending. The list of files comes from the saved scan result,
        /// not from the disk.
        /// </summary>
        public void ProvidePhotos()
        {
            if (Konfiguration.KonfigData.ProvidePhotos == true)
            {
                if (Konfiguration.KonfigData.ClientName.Length > 0)
                {
                    if (Konfiguration.OperationalData.TerminateNetwork == false)
                    {
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                        {
                            String Photofolder = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/Smartphone/";
                            int Number = 0;
                            String[] Filenames = null;
                            String[] Folders = null;

                            // Without a Smartphone folder in the project nothing is provided or
                            // removed.
                            if (System.IO.Directory.Exists(Photofolder) == true)
                            {
                                String ScanresultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Scanresult_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                                // Reads the latest saved scan result; if it cannot be loaded,
                                // Number stays 0.
                                if (ClientXML.LoadFile(ScanresultPath) == true)
                                {
                                    // Folders below this prefix hold this device's own imports and
                                    // are left out; every other folder starting with "Smartphone/"
                                    // is taken. Example: with user "u" and client "c",
                                    // "Smartphone/u/c" is skipped and "Smartphone/u/d" is taken.
                                    String ClientPhotoFolder = "Smartphone/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Username + "/" + Konfiguration.KonfigData.ClientName;
                                    bool NoMoreFolder = false;
                                    bool NoMoreFile;
                                    int IndexFolder = 0;
                                    String Foldername = "";
                                    String Filename = "";
                                    String XMLFoldername;
                                    // The first pass only counts matching files so the arrays can
                                    // be sized. Folders and files are walked by their 1-based
                                    // keys, e.g. index 0 gives "Folder1", until the first empty
                                    // name.
                                    do
                                    {
                                        Foldername = String.Format("Folder{0:0}", IndexFolder + 1);
                                        XMLFoldername = ClientXML.GetStringValue(2, "Foldername", "Scanresult", Foldername, "", "", "");
                                        if (XMLFoldername.Length > 0)
                                        {
                                            if (XMLFoldername.StartsWith("Smartphone/") && (!XMLFoldername.StartsWith(ClientPhotoFolder)))
                                            {
                                                int IndexFile = 0;
                                                NoMoreFile = false;
                                                do
                                                {
                                                    Filename = String.Format("File{0:0}", IndexFile + 1);
                                                    String XMLFilename = ClientXML.GetStringValue(3, "Filename", "Scanresult", Foldername, Filename, "", "");
                                                    if (XMLFilename.Length > 0)
                                                    {
                                                        Number = Number + 1;
                                                    }
                                                    else
                                                    {
                                                        NoMoreFile = true;
                                                    }
                                                    IndexFile = IndexFile + 1;
                                                } while (NoMoreFile == false);
                                            }
                                        }
                                        else
                                        {
                                            NoMoreFolder = true;
                                        }
                                        IndexFolder = IndexFolder + 1;
                                    } while (NoMoreFolder == false);

                                    // The second pass repeats the same walk and fills Filenames
                                    // and Folders as parallel entries. Both arrays get one spare
                                    // slot that stays null.
                                    if (Number > 0)
                                    {
                                        IndexFolder = 0;
                                        NoMoreFolder = false;

                                        Filenames = new String[Number + 1];
                                        Folders = new String[Number + 1];
                                        int FilenamesIndex = 0;
                                        do
                                        {
                                            Foldername = String.Format("Folder{0:0}", IndexFolder + 1);
                                            XMLFoldername = ClientXML.GetStringValue(2, "Foldername", "Scanresult", Foldername, "", "", "");
                                            if (XMLFoldername.Length > 0)
                                            {
                                                if (XMLFoldername.StartsWith("Smartphone/") && (!XMLFoldername.StartsWith(ClientPhotoFolder)))
                                                {
                                                    int IndexFile = 0;
                                                    NoMoreFile = false;
                                                    do
                                                    {
                                                        Filename = String.Format("File{0:0}", IndexFile + 1);
                                                        String XMLFilename = ClientXML.GetStringValue(3, "Filename", "Scanresult", Foldername, Filename, "", "");
                                                        if (XMLFilename.Length > 0)
                                                        {
                                                            Filenames[FilenamesIndex] = XMLFilename;
                                                            Folders[FilenamesIndex] = XMLFoldername;
                                                            FilenamesIndex = FilenamesIndex + 1;
                                                        }
                                                        else
                                                        {
                                                            NoMoreFile = true;
                                                        }
                                                        IndexFile = IndexFile + 1;
                                                    } while (NoMoreFile == false);
                                                }
                                            }
                                            else
                                            {
                                                NoMoreFolder = true;
                                            }
                                            IndexFolder = IndexFolder + 1;
                                        } while (NoMoreFolder == false);
                                    }
                                }

                                // This block is also entered with Number 0 when the handler still
                                // holds entries. In that case every entry of this project is
                                // removed.
                                if ((Number > 0) || (Konfiguration.OperationalData.PictureHandler.GetCount() > 0))
                                {
                                    String NewFilename = "";
                                    String ExistFullname = "";
                                    bool ExistFound = false;
                                    int Existcount;
                                    for (int Index = 0; Index < Number; Index++)
                                    {
                                        // Handler entries are keyed by full path on disk: projects
                                        // directory, project name, the folder as recorded in the
                                        // scan result, and the file name.
                                        ExistFullname = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/" + Folders[Index] + "/" + Filenames[Index];
                                        // Files already handed over are skipped, so repeated calls
                                        // only add new ones.
                                        if (!Konfiguration.OperationalData.PictureHandler.GetFileAlreadyProvided(ExistFullname))
                                        {
                                            Konfiguration.OperationalData.PictureHandler.Provide(ExistFullname, Filenames[Index]);
                                        }
                                    }

                                    Existcount = Konfiguration.OperationalData.PictureHandler.GetCount();
                                    if (Existcount > 0)
                                    {
                                        // Counting down keeps the indices not yet visited valid if
                                        // Delete removes an entry from the handler.
                                        for (int ExistIndex = Existcount - 1; ExistIndex >= 0; ExistIndex--)
                                        {
                                            NewFilename = Konfiguration.OperationalData.PictureHandler.GetFullFilename(ExistIndex);
                                            // Only entries under this project's directory are
                                            // compared, so entries of other projects stay
                                            // untouched.
                                            if (NewFilename.StartsWith(Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/"))
                                            {
                                                ExistFound = false;
                                                // Linear search through the current list; an entry
                                                // is kept only if some listed file has exactly the
                                                // same full path.
                                                for (int Index = 0; Index < Number; Index++)
                                                {
                                                    ExistFullname = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/" + Folders[Index] + "/" + Filenames[Index];
                                                    if (ExistFullname == NewFilename)
                                                    {
                                                        ExistFound = true;
                                                    }
                                                }
                                                if (!ExistFound)
                                                {
                                                    // Delete gets the full path and the bare file name,
                                                    // the same pair Provide received.
                                                    Konfiguration.OperationalData.PictureHandler.Delete(NewFilename, System.IO.Path.GetFileName(NewFilename));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies camera media that is not yet in
        /// &lt;projects&gt;/&lt;project&gt;/Smartphone/&lt;user&gt;/&lt;client&gt; into that
        /// folder, and deletes copies whose source is gone, so the folder mirrors the camera roll.
        /// Returns true if at least one file was copied. On API 30 or later it reads MediaStore,
        /// with videos only for Pro or Advanced licences; before that it reads the DCIM camera
        /// folder. Only directory creation is guarded here; other exceptions reach ScanProjekt's
        /// handler.
        /// </summary>
        private bool ImportPhotos()
        {
            bool Erfolg = false;
            int Index = 0;
            int NextIndex = 0;

            //Create path
            String SourceFolder = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/Smartphone/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Username + "/" + Konfiguration.KonfigData.ClientName;
            // Each level is created on its own. A failure is swallowed and then shows up below as
            // a missing SourceFolder, which skips the whole import.
            try
            {
                String NewFolder = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname;
                if (!System.IO.Directory.Exists(NewFolder))
                {
                    System.IO.Directory.CreateDirectory(NewFolder);
                }

                NewFolder = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/Smartphone/";
                if (!System.IO.Directory.Exists(NewFolder))
                {
                    System.IO.Directory.CreateDirectory(NewFolder);
                }

                NewFolder = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/Smartphone/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Username;
                if (!System.IO.Directory.Exists(NewFolder))
                {
                    System.IO.Directory.CreateDirectory(NewFolder);
                }

                NewFolder = Konfiguration.OperationalData.StorageDirectoryProjects + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname + "/Smartphone/" + Konfiguration.KonfigData.Projekt[ProjektIndex].Username + "/" + Konfiguration.KonfigData.ClientName;
                if (!System.IO.Directory.Exists(NewFolder))
                {
                    System.IO.Directory.CreateDirectory(NewFolder);
                }
            }
            catch (System.Exception excep)
            {
                excep.ToString();
            }

            if (System.IO.Directory.Exists(SourceFolder))
            {
                // Only the files already imported on earlier runs are listed; they decide what is
                // copied and what may be deleted.
                String[] Foldercontent = System.IO.Directory.GetFiles(SourceFolder);
                int Filecount = Foldercontent.Length;
                String[] SourceFiles = new String[Filecount + 1];
                if (Filecount > 0)
                {
                    int ProjektSubStringLength = SourceFolder.Length;
                    for (Index = 0; Index < Filecount; Index++)
                    {
                        // Keeps only the name: the folder prefix and the separator are cut off,
                        // e.g. "<SourceFolder>/IMG_1.jpg" becomes "IMG_1.jpg".
                        SourceFiles[Index] = Foldercontent[Index].Substring(ProjektSubStringLength + 1, Foldercontent[Index].Length - ProjektSubStringLength - 1);
                    }
                }

                // API 30 and newer.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    int NumberPhoto = 0;
                    int NumberVideo = 0;
                    String[] SourceFilesPhoto = null;
                    String[] SourceFilesVideo = null;

                    Android.Net.Uri Col;
                    Android.Database.ICursor Cur;
                    bool FileFound = false;

                    //Handling Files in Cameraroll
                    Col = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    // Queries all images without projection or filter. Each row supplies display
                    // name, id, size, owner package and date taken.
                    Cur = Konfiguration.OperationalData.context.ContentResolver.Query(Col, null, null, null, null);
                    // With an empty result the image loop is skipped and SourceFilesPhoto stays
                    // null, which the deletion step below checks.
                    if (Cur.Count > 0)
                    {
                        String FilenameStr = "";
                        String FilesizeStr = "";
                        String IDStr = "";
                        String Packagename = "";
                        String Timestamp = "";
                        String LoadFilenameStr = "";
                        String SaveFilenameStr = "";
                        Android.Net.Uri Img = null;
                        SourceFilesPhoto = new String[Cur.Count + 1];
                        while (Cur.MoveToNext())
                        {
                            FilenameStr = Cur.GetString(Cur.GetColumnIndex("_display_name"));
                            IDStr = Cur.GetString(Cur.GetColumnIndex("_id"));
                            FilesizeStr = Cur.GetString(Cur.GetColumnIndex("_size"));
                            Packagename = Cur.GetString(Cur.GetColumnIndex("owner_package_name"));
                            Timestamp = Cur.GetString(Cur.GetColumnIndex("datetaken"));

                            // Rows missing any of these values are ignored. So are rows whose
                            // owner package is this app's own, which keeps such files from being
                            // imported.
                            if ((FilenameStr != null) && (IDStr != null) && (FilesizeStr != null) && (Packagename != Konfiguration.KonfigData.PackageName) && (Timestamp != null))
                            {
                                // Every accepted name is remembered, even one already imported,
                                // because the deletion step compares the folder against this list.
                                SourceFilesPhoto[NumberPhoto] = FilenameStr;
                                NumberPhoto++;

                                FileFound = false;
                                Index = 0;
                                if (Filecount > 0)
                                {
                                    do
                                    {
                                        // Linear search by display name. A camera item counts as
                                        // imported when a file of the same name exists in
                                        // SourceFolder, whatever its content.
                                        if (SourceFiles[Index] == FilenameStr)
                                        {
                                            FileFound = true;
                                        }
                                        Index++;
                                    } while ((FileFound == false) && (Index < Filecount));
                                }

                                if (FileFound == false)
                                {
                                    // The item's content URI is the collection URI followed by "/"
                                    // and the row id.
                                    Img = Android.Net.Uri.Parse(String.Format("{0:s}/{1:s}", Col, IDStr));
                                    LoadFilenameStr = Konfiguration.OperationalData.StorageDirectoryTemp + "/" + SourceFilesPhoto[NextIndex];
                                    SaveFilenameStr = SourceFolder + "/" + FilenameStr;

                                    if (Img != null)
                                    {
                                        System.IO.Stream FileInStream = Konfiguration.OperationalData.context.ContentResolver.OpenInputStream(Img);
                                        if (FileInStream != null)
                                        {
                                            // The copy is written to the temp directory first. It
                                            // is moved into SourceFolder only after it is complete
                                            // and its times are set.
                                            System.IO.Stream FileOutStream = System.IO.File.Open(LoadFilenameStr, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                            if (FileOutStream != null)
                                            {
                                                System.IO.BinaryWriter BinWriter = new System.IO.BinaryWriter(FileOutStream);
                                                // Copies in 10240-byte chunks until Read returns 0.
                                                byte[] BufStream = new byte[10240];
                                                int BytesRead = 0;
                                                if (BinWriter != null)
                                                {
                                                    do
                                                    {
                                                        BytesRead = FileInStream.Read(BufStream, 0, 10240);
                                                        if (BytesRead > 0)
                                                        {
                                                            BinWriter.Write(BufStream, 0, BytesRead);
                                                        }
                                                    } while (BytesRead > 0);
                                                    BinWriter.Close();
                                                    BinWriter.DisposeAsync();
                                                }
                                                Erfolg = true;
                                            }
                                            FileInStream.Close();

                                            // datetaken holds milliseconds since the Unix epoch.
                                            // Java formats it in the device's default time zone,
                                            // and the string is parsed back as a DateTime of
                                            // unspecified kind, so the file times show the local
                                            // time the photo was taken.
                                            Java.Util.Date TakenTimestamp = new Java.Util.Date(Convert.ToInt64(Timestamp));
                                            DateTime dateParsed = DateTime.ParseExact(new Java.Text.SimpleDateFormat("dd.MM.yyyy HH:mm:ss").Format(TakenTimestamp), "dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                            System.IO.File.SetCreationTime(LoadFilenameStr, dateParsed);
                                            System.IO.File.SetLastWriteTime(LoadFilenameStr, dateParsed);
                                            System.IO.File.SetLastAccessTime(LoadFilenameStr, dateParsed);
                                            // The finished copy lands in SourceFolder under its
                                            // display name, the name the duplicate check above
                                            // compares.
                                            System.IO.File.Move(LoadFilenameStr, SaveFilenameStr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Cur.Close();

                    // Videos are imported only for Pro and Advanced server licences, with the same
                    // steps as the images above.
                    if ((Konfiguration.KonfigData.ServerLicenseEnum == (int)CNetwork.LicensingModel.Pro) || (Konfiguration.KonfigData.ServerLicenseEnum == (int)CNetwork.LicensingModel.Advanced))
                    {
                        //Handling Files in Cameraroll
                        Col = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                        Cur = Konfiguration.OperationalData.context.ContentResolver.Query(Col, null, null, null, null);
                        if (Cur.Count > 0)
                        {
                            String FilenameStr = "";
                            String FilesizeStr = "";
                            String IDStr = "";
                            String Packagename = "";
                            String Timestamp = "";
                            String LoadFilenameStr = "";
                            String SaveFilenameStr = "";
                            Android.Net.Uri Img = null;
                            // Sized from the query's row count plus one spare slot; only
                            // NumberVideo of the slots are filled.
                            SourceFilesVideo = new String[Cur.Count + 1];
                            while (Cur.MoveToNext())
                            {
                                FilenameStr = Cur.GetString(Cur.GetColumnIndex("_display_name"));
                                IDStr = Cur.GetString(Cur.GetColumnIndex("_id"));
                                FilesizeStr = Cur.GetString(Cur.GetColumnIndex("_size"));
                                Packagename = Cur.GetString(Cur.GetColumnIndex("owner_package_name"));
                                Timestamp = Cur.GetString(Cur.GetColumnIndex("datetaken"));

                                if ((FilenameStr != null) && (IDStr != null) && (FilesizeStr != null) && (Packagename != Konfiguration.KonfigData.PackageName) && (Timestamp != null))
                                {
                                    SourceFilesVideo[NumberVideo] = FilenameStr;
                                    NumberVideo++;

                                    FileFound = false;
                                    Index = 0;
                                    if (Filecount > 0)
                                    {
                                        do
                                        {
                                            if (SourceFiles[Index] == FilenameStr)
                                            {
                                                FileFound = true;
                                            }
                                            Index++;
                                        } while ((FileFound == false) && (Index < Filecount));
                                    }

                                    if (FileFound == false)
                                    {
                                        Img = Android.Net.Uri.Parse(String.Format("{0:s}/{1:s}", Col, IDStr));
                                        LoadFilenameStr = Konfiguration.OperationalData.StorageDirectoryTemp + "/" + SourceFilesVideo[NextIndex];
                                        SaveFilenameStr = SourceFolder + "/" + FilenameStr;

                                        if (Img != null)
                                        {
                                            System.IO.Stream FileInStream = Konfiguration.OperationalData.context.ContentResolver.OpenInputStream(Img);
                                            if (FileInStream != null)
                                            {
                                                System.IO.Stream FileOutStream = System.IO.File.Open(LoadFilenameStr, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                                if (FileOutStream != null)
                                                {
                                                    System.IO.BinaryWriter BinWriter = new System.IO.BinaryWriter(FileOutStream);
                                                    byte[] BufStream = new byte[10240];
                                                    int BytesRead = 0;
                                                    if (BinWriter != null)
                                                    {
                                                        do
                                                        {
                                                            BytesRead = FileInStream.Read(BufStream, 0, 10240);
                                                            if (BytesRead > 0)
                                                            {
                                                                BinWriter.Write(BufStream, 0, BytesRead);
                                                            }
                                                        } while (BytesRead > 0);
                                                        BinWriter.Close();
                                                        BinWriter.DisposeAsync();
                                                    }
                                                    Erfolg = true;
                                                }
                                                FileInStream.Close();

                                                Java.Util.Date TakenTimestamp = new Java.Util.Date(Convert.ToInt64(Timestamp));
                                                DateTime dateParsed = DateTime.ParseExact(new Java.Text.SimpleDateFormat("dd.MM.yyyy HH:mm:ss").Format(TakenTimestamp), "dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                                System.IO.File.SetCreationTime(LoadFilenameStr, dateParsed);
                                                System.IO.File.SetLastWriteTime(LoadFilenameStr, dateParsed);
                                                System.IO.File.SetLastAccessTime(LoadFilenameStr, dateParsed);
                                                System.IO.File.Move(LoadFilenameStr, SaveFilenameStr);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        Cur.Close();
                    }

                    //Delete missing photos in cam roll
                    if (Filecount > 0)
                    {
                        // Each previously imported file is kept only if its name matches an
                        // accepted image or video row. With video import off, every file that is
                        // not a listed image is deleted, and an empty image query deletes
                        // everything.
                        for (Index = 0; Index < Filecount; Index++)
                        {
                            FileFound = false;
                            NextIndex = 0;
                            if (NumberPhoto > 0)
                            {
                                if (SourceFilesPhoto != null)
                                {
                                    do
                                    {
                                        if (SourceFilesPhoto[NextIndex] == SourceFiles[Index])
                                        {
                                            FileFound = true;
                                        }
                                        NextIndex++;
                                    } while ((FileFound == false) && (NextIndex < NumberPhoto));
                                }
                            }

                            // The video names are searched only when the image names gave no
                            // match.
                            if (FileFound == false)
                            {
                                NextIndex = 0;
                                if (NumberVideo > 0)
                                {
                                    if (SourceFilesVideo != null)
                                    {
                                        do
                                        {
                                            if (SourceFilesVideo[NextIndex] == SourceFiles[Index])
                                            {
                                                FileFound = true;
                                            }
                                            NextIndex++;
                                        } while ((FileFound == false) && (NextIndex < NumberVideo));
                                    }
                                }
                            }

                            if (FileFound == false)
                            {
                                // The path is rebuilt from SourceFolder and the stored name, so
                                // only files directly in that folder are affected.
                                System.IO.File.Delete(SourceFolder + "/" + SourceFiles[Index]);
                            }
                        }
                    }
                }
                else
                {
                    //Handling Files in Dcim/Camera:

                    String CamerarollFolder = "";
                    bool FileFound;
                    String Filename = "";
                    String TargetPath = "";

                    // Before API 30 the camera folder under external storage's DCIM directory is
                    // read directly, by file name.
                    CamerarollFolder = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDcim) + "/camera";
                    if (System.IO.Directory.Exists(CamerarollFolder))
                    {
                        String[] CamerarollFolderContent = System.IO.Directory.GetFiles(CamerarollFolder);
                        int CamerarollFilecount = CamerarollFolderContent.Length;
                        // Names only, built the same way as SourceFiles; one spare slot stays
                        // null.
                        String[] CamerarollSourceFiles = new String[CamerarollFilecount + 1];
                        int CamerarollIndex;
                        if (CamerarollFilecount > 0)
                        {
                            int ProjektSubStringLength = CamerarollFolder.Length;
                            for (CamerarollIndex = 0; CamerarollIndex < CamerarollFilecount; CamerarollIndex++)
                            {
                                CamerarollSourceFiles[CamerarollIndex] = CamerarollFolderContent[CamerarollIndex].Substring(ProjektSubStringLength + 1, CamerarollFolderContent[CamerarollIndex].Length - ProjektSubStringLength - 1);
                            }
                        }

                        // Each camera file not yet in SourceFolder is copied to temp and given the
                        // camera file's last-write time as its creation, write and access time. It
                        // is then moved into place.
                        if (CamerarollFilecount > 0)
                        {
                            NextIndex = 0;
                            for (CamerarollIndex = 0; CamerarollIndex < CamerarollFilecount; CamerarollIndex++)
                            {
                                FileFound = false;
                                Index = 0;
                                if (Filecount > 0)
                                {
                                    do
                                    {
                                        if (SourceFiles[Index] == CamerarollSourceFiles[CamerarollIndex])
                                        {
                                            FileFound = true;
                                        }
                                        Index++;
                                    } while ((FileFound == false) && (Index < Filecount));
                                }

                                if (FileFound == false)
                                {
                                    Filename = Konfiguration.OperationalData.StorageDirectoryTemp + "/" + CamerarollSourceFiles[CamerarollIndex];
                                    TargetPath = SourceFolder + "/" + CamerarollSourceFiles[CamerarollIndex];

                                    String OldCamerarollFilename = CamerarollFolder + "/" + CamerarollSourceFiles[CamerarollIndex];
                                    // The time is read before copying, so the source's time is
                                    // kept rather than the time of the copy.
                                    DateTime Timestamp = System.IO.File.GetLastWriteTime(OldCamerarollFilename);

                                    System.IO.File.Copy(OldCamerarollFilename, Filename);
                                    System.IO.File.SetCreationTime(Filename, Timestamp);
                                    System.IO.File.SetLastWriteTime(Filename, Timestamp);
                                    System.IO.File.SetLastAccessTime(Filename, Timestamp);

                                    System.IO.File.Move(Filename, TargetPath);
                                    // Each copied file marks the import as having brought
                                    // something new.
                                    Erfolg = true;
                                }
                            }
                        }

                        //Delete missing photos in cam roll
                        if (Filecount > 0)
                        {
                            // Imported files whose name no longer appears in the camera folder are
                            // deleted, so removals from the camera roll carry over.
                            for (Index = 0; Index < Filecount; Index++)
                            {
                                NextIndex = 0;
                                FileFound = false;
                                if (CamerarollFilecount > 0)
                                {
                                    do
                                    {
                                        if (CamerarollSourceFiles[NextIndex] == SourceFiles[Index])
                                        {
                                            FileFound = true;
                                        }
                                        NextIndex++;
                                    } while ((FileFound == false) && (NextIndex < CamerarollFilecount));
                                }

                                if (FileFound == false)
                                {
                                    TargetPath = SourceFolder + "/" + SourceFiles[Index];
                                    System.IO.File.Delete(TargetPath);
                                }
                            }
                        }
                    }
                }
            }
            return Erfolg;
        }

        /// <summary>
        /// Walks the root folder and then every subfolder depth-first, writing folder and file
        /// entries through ScanFiles and ProcessDirectory, and then closes the last folder and
        /// writes TotalHash. It returns false once a file fails; later siblings are then not
        /// processed.
        /// </summary>
        private bool ScanFolders()
        {
            bool Erfolg = true;

            // Resets the per-scan hash state. Folderindex starts at 1 so the first folder written
            // is Folder1.
            this.Folderindex = 1;
            this.FolderHashRaw = "";
            this.TotalHashRaw = "";

            //Load Server XML
            String ServerResultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
            // The server XML from the last sync supplies the hashes of unselected folders and the
            // old total hash.
            this.ServerXML.LoadFile(ServerResultPath);

            String FolderMd5;
            String FolderKeyLabel;
            String NewTotalMd5;
            String OldTotalHash;

            // The root's files come first, and its subfolders are walked only if that succeeded.
            if (ScanFiles(Rootpath) == true)
            {
                LastFoldername = Rootpath;
                String[] Foldercontent = System.IO.Directory.GetDirectories(Rootpath);
                int Filecount = Foldercontent.Length;
                String[] SourceFiles = new String[Filecount];
                String[] SourceFilesMd5 = new String[Filecount];
                int ProjektSubStringLength = Rootpath.Length;
                for (int Index = 0; Index < Filecount; Index++)
                {
                    // Relative name of each subfolder, e.g. "<Rootpath>/Docs" gives "Docs".
                    SourceFiles[Index] = Foldercontent[Index].Substring(ProjektSubStringLength + 1, Foldercontent[Index].Length - ProjektSubStringLength - 1);
                    // The name hashes give a sort key. The folder order, and with it the numbering
                    // and TotalHash, then does not depend on the order the file system lists
                    // entries in.
                    SourceFilesMd5[Index] = MD5.Generate(SourceFiles[Index]);
                }

                // Sorts the hash strings ascending, character by character. Each pass scans
                // adjacent pairs, swaps the first pair out of order and starts over;
                // FinishedSorting is set when a swap happened, and the loop ends after a pass
                // without one. Example: ["b3","a9"] becomes ["a9","b3"], and the next pass swaps
                // nothing; with 0 or 1 entries nothing is compared.
                bool FinishedSorting = false;
                bool ReplaceCharacters = false;
                String Buffer = "";
                do
                {
                    FinishedSorting = false;
                    for (int Index = 0; Index < (Filecount - 1); Index++)
                    {
                        ReplaceCharacters = false;
                        for (int CharIndex = 0; CharIndex < SourceFilesMd5[Index].Length; CharIndex++)
                        {
                            if (SourceFilesMd5[Index + 1][CharIndex] != SourceFilesMd5[Index][CharIndex])
                            {
                                if (SourceFilesMd5[Index + 1][CharIndex] < SourceFilesMd5[Index][CharIndex])
                                {
                                    ReplaceCharacters = true;
                                }
                                // Moving the index past the end stops the character loop at the
                                // first differing character; equal strings are never swapped.
                                CharIndex = SourceFilesMd5[Index].Length + 1;
                            }
                        }

                        if (ReplaceCharacters == true)
                        {
                            Buffer = SourceFilesMd5[Index];
                            SourceFilesMd5[Index] = SourceFilesMd5[Index + 1];
                            SourceFilesMd5[Index + 1] = Buffer;
                            FinishedSorting = true;
                            // Ends the pass after a single swap.
                            Index = Filecount;
                        }
                    }
                } while (FinishedSorting == true);

                if (Filecount > 0)
                {
                    // Each sorted hash is mapped back to its name by hashing every name again, so
                    // subfolders are processed in hash order.
                    for (int ScanIndex = 0; ScanIndex < Filecount; ScanIndex++)
                    {
                        String SourceFile = "";
                        String SourceMd5 = SourceFilesMd5[ScanIndex];
                        for (int SourceIndex = 0; SourceIndex < Filecount; SourceIndex++)
                        {
                            if (SourceMd5 == MD5.Generate(SourceFiles[SourceIndex]))
                            {
                                SourceFile = SourceFiles[SourceIndex];
                            }
                        }

                        if (SourceFile.Length > 0)
                        {
                            String Fullname = String.Format("{0:s}/{1:s}", Rootpath, SourceFile);
                            System.IO.DirectoryInfo NewDirectoryEntry = new System.IO.DirectoryInfo(Fullname);
                            if (Erfolg == true)
                            {
                                // After the first failure no further subfolder is processed, but
                                // the loop still runs to its end.
                                Erfolg = ProcessDirectory(Fullname, NewDirectoryEntry.Name);
                            }
                        }
                        // Moving ScanIndex past the end stops the walk when network termination is
                        // requested. What was written so far is still closed and saved.
                        if (Konfiguration.OperationalData.TerminateNetwork == true)
                        {
                            ScanIndex = Filecount + 1;
                        }
                    }
                }
            }

            //Handling for the last folder
            FolderKeyLabel = String.Format("Folder{0:0}", Folderindex);
            // A following folder change never closes the last folder, so its hash is written here.
            // Nothing is added when no file entries are pending.
            if (FolderHashRaw.Length > 0)
            {
                FolderMd5 = MD5.Generate(FolderHashRaw);
                ScanResultXML.InsertStringValue(2, "FolderHash", FolderMd5, "Scanresult", FolderKeyLabel, "", "", "");

                TotalHashRaw += FolderMd5;
            }

            // Chains the folder hashes: two folders with hashes H1 and H2 give TotalHash = MD5(H1
            // + H2).
            NewTotalMd5 = MD5.Generate(TotalHashRaw);
            OldTotalHash = ServerXML.GetStringValue(1, "TotalHash", "Scanresult", "", "", "", "");
            // When the totals match, the server's value is stored unchanged.
            if (NewTotalMd5 == OldTotalHash)
            {
                ScanResultXML.InsertStringValue(1, "TotalHash", NewTotalMd5, "Scanresult", "", "", "", "");
            }
            else
            {
                //Are all selected folders the same?
                bool FoldersSame = true;
                String OldSyncHash = "";
                String ActSyncHash = "";

                // Otherwise the server's hash of each selected folder is compared with the hash
                // this scan wrote for it. A selected folder missing in both yields two empty
                // strings and counts as equal.
                if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders > 0)
                {
                    for (int Index = 0; Index < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; Index++)
                    {
                        // Each lookup restarts at Folder1 of the server XML, so the order of
                        // SelectedFolders does not matter.
                        ActSyncHash = GetServerFolderHash(Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[Index], true);

                        OldSyncHash = "";
                        bool NoMoreFolder = false;
                        int FolderIndex = 0;
                        do
                        {
                            FolderKeyLabel = String.Format("Folder{0:0}", FolderIndex + 1);
                            // Searches the scan result being built, so the hash compared is the
                            // one this scan wrote.
                            String XMLFolder = ScanResultXML.GetStringValue(2, "Foldername", "Scanresult", FolderKeyLabel, "", "", "");
                            if (XMLFolder.Length > 0)
                            {
                                if (XMLFolder == Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[Index])
                                {
                                    OldSyncHash = ScanResultXML.GetStringValue(2, "FolderHash", "Scanresult", FolderKeyLabel, "", "", "");
                                    NoMoreFolder = true;
                                }
                            }
                            else
                            {
                                NoMoreFolder = true;
                            }
                            FolderIndex = FolderIndex + 1;
                        } while (NoMoreFolder == false);

                        if (ActSyncHash != OldSyncHash)
                        {
                            FoldersSame = false;
                            // Moving the index past the end stops at the first difference.
                            Index = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders + 1;
                        }
                    }
                }

                // When every selected folder matches, the server's old total is stored, so
                // SyncProject's comparison with the server total reports no change.
                if (FoldersSame == true)
                {
                    ScanResultXML.InsertStringValue(1, "TotalHash", OldTotalHash, "Scanresult", "", "", "", "");
                }
                else
                {
                    ScanResultXML.InsertStringValue(1, "TotalHash", NewTotalMd5, "Scanresult", "", "", "", "");
                }
            }

            return Erfolg;
        }

        /// <summary>
        /// Handles one subfolder. If it holds files directly, the server lists no hash for it and
        /// it is not selected yet, it is added to the project's selection and NewFolderFound is
        /// set. Its files are then recorded through ScanFiles, and its own subfolders are processed
        /// recursively in name-hash order.
        /// </summary>
        private bool ProcessDirectory(String Foldername, String FolderWOPath)
        {
            bool Erfolg = true;

            // Only files directly inside count, so a folder holding nothing but subfolders is
            // never added to the selection.
            String[] FolderEmptyCheck = System.IO.Directory.GetFiles(Foldername);
            if (FolderEmptyCheck.Length > 0)
            {
                // Relative path, e.g. "<Rootpath>/A/B" gives "A/B", the form used in
                // SelectedFolders and in the XMLs.
                String LocalPath = Foldername.Substring(Rootpath.Length + 1, Foldername.Length - Rootpath.Length - 1);

                // An empty hash means the server XML has no folder of this name.
                String ServerHash = GetServerFolderHash(LocalPath, true);
                if (ServerHash.Length == 0)
                {
                    bool FolderFound = false;
                    if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders > 0)
                    {
                        for (int Index = 0; Index < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; Index++)
                        {
                            if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[Index] == LocalPath)
                            {
                                FolderFound = true;
                                // Moving the index to the end stops the search at the first match.
                                Index = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders;
                            }
                        }
                    }

                    if (!FolderFound)
                    {
                        NewFolderFound = true;
                        // NewFolderFound makes ScanProjekt run another pass with the reloaded
                        // selection.
                        Konfiguration.AddFolderToFoldersForProject(ProjektIndex, LocalPath);
                    }
                }
            }

            // ScanFiles returns true for unselected folders too, so subfolders are walked either
            // way.
            if (ScanFiles(Foldername) == true)
            {
                String[] Foldercontent = System.IO.Directory.GetDirectories(Foldername);
                int Filecount = Foldercontent.Length;
                String[] SourceFiles = new String[Filecount];
                String[] SourceFilesMd5 = new String[Filecount];
                int ProjektSubStringLength = Foldername.Length;
                for (int Index = 0; Index < Filecount; Index++)
                {
                    // Same relative naming and name-hash ordering as in ScanFolders, applied to
                    // this folder's subfolders.
                    SourceFiles[Index] = Foldercontent[Index].Substring(ProjektSubStringLength + 1, Foldercontent[Index].Length - ProjektSubStringLength - 1);
                    SourceFilesMd5[Index] = MD5.Generate(SourceFiles[Index]);
                }

                bool FinishedSorting = false;
                bool ReplaceCharacters = false;
                String Buffer = "";
                do
                {
                    FinishedSorting = false;
                    for (int Index = 0; Index < (Filecount - 1); Index++)
                    {
                        ReplaceCharacters = false;
                        for (int CharIndex = 0; CharIndex < SourceFilesMd5[Index].Length; CharIndex++)
                        {
                            if (SourceFilesMd5[Index + 1][CharIndex] != SourceFilesMd5[Index][CharIndex])
                            {
                                if (SourceFilesMd5[Index + 1][CharIndex] < SourceFilesMd5[Index][CharIndex])
                                {
                                    ReplaceCharacters = true;
                                }
                                CharIndex = SourceFilesMd5[Index].Length + 1;
                            }
                        }

                        if (ReplaceCharacters == true)
                        {
                            Buffer = SourceFilesMd5[Index];
                            SourceFilesMd5[Index] = SourceFilesMd5[Index + 1];
                            SourceFilesMd5[Index + 1] = Buffer;
                            FinishedSorting = true;
                            Index = Filecount;
                        }
                    }
                } while (FinishedSorting == true);

                if (Filecount > 0)
                {
                    for (int ScanIndex = 0; ScanIndex < Filecount; ScanIndex++)
                    {
                        String SourceFile = "";
                        String SourceMd5 = SourceFilesMd5[ScanIndex];
                        for (int SourceIndex = 0; SourceIndex < Filecount; SourceIndex++)
                        {
                            if (SourceMd5 == MD5.Generate(SourceFiles[SourceIndex]))
                            {
                                SourceFile = SourceFiles[SourceIndex];
                            }
                        }

                        if (SourceFile.Length > 0)
                        {
                            String Fullname = String.Format("{0:s}/{1:s}", Foldername, SourceFile);
                            System.IO.DirectoryInfo NewDirectoryEntry = new System.IO.DirectoryInfo(Fullname);
                            if (Erfolg == true)
                            {
                                // The recursion follows the same order, so the whole tree is
                                // written depth-first in hash order.
                                Erfolg = ProcessDirectory(Fullname, NewDirectoryEntry.Name);
                            }
                        }
                        if (Konfiguration.OperationalData.TerminateNetwork == true)
                        {
                            ScanIndex = Filecount + 1;
                        }
                    }
                }
            }

            return Erfolg;
        }

        /// <summary>
        /// For a selected folder it records every file through ScanFilesFromFolder; "RootFolder" in
        /// the selection stands for Rootpath. For an unselected folder it copies the server's
        /// folder hash into a Folder entry without files, so TotalHash can still match the
        /// server's, and writes nothing when the server does not list the folder. That branch
        /// always returns true.
        /// </summary>
        private bool ScanFiles(String folder)
        {
            bool Erfolg = false;

            //Check if folder is in selected folder list
            bool FolderFound = false;
            if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders > 0)
            {
                for (int Index = 0; Index < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; Index++)
                {
                    if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[Index] == "RootFolder")
                    {
                        if (folder == Rootpath)
                        {
                            FolderFound = true;
                            Index = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders;
                        }
                    }
                    else
                    {
                        // Selected names are relative and compared exactly, e.g. selection "A/B"
                        // matches only "<Rootpath>/A/B", not its subfolders.
                        if ((Rootpath + "/" + Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[Index]) == folder)
                        {
                            FolderFound = true;
                            Index = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders;
                        }
                    }
                }
            }

            if (FolderFound == true)
            {
                Erfolg = ScanFilesFromFolder(folder);
                // Fileindex above 1 means at least one file was written, so the next folder change
                // may again close and advance.
                if (Fileindex > 1)
                {
                    LastFolderSkipped = false;
                }
            }
            else
            {
                //Optimiziation: If folder is not in selected sync list,
                //        do not scan for files, but transfer it from the
                //        server XML if the Folder exists in the XML
                String FolderWOPath = "";
                if (folder == Rootpath)
                {
                    FolderWOPath = "RootFolder";
                }
                else
                {
                    FolderWOPath = folder.Substring(Rootpath.Length + 1, folder.Length - Rootpath.Length - 1);
                }
                // Restarts at Folder1 of the server XML, so the order of earlier lookups does not
                // matter here.
                String ServerHash = GetServerFolderHash(FolderWOPath, true);
                if (ServerHash.Length > 0)
                {
                    String Md5;
                    String FolderKeyLabel;
                    // The root never closes a previous folder, because it is scanned first.
                    if (folder != Rootpath)
                    {
                        FolderKeyLabel = String.Format("Folder{0:0}", Folderindex);
                        // Closes a pending selected folder in the same way ProcessFile does.
                        // Folderindex then advances only if that folder was actually written and
                        // not already advanced by a skip.
                        if (FolderHashRaw.Length > 0)
                        {
                            Md5 = MD5.Generate(FolderHashRaw);
                            FolderHashRaw = "";
                            ScanResultXML.InsertStringValue(2, "FolderHash", Md5, "Scanresult", FolderKeyLabel, "", "", "");

                            TotalHashRaw += Md5;
                        }

                        if ((FirstFileFound == true) && (LastFolderSkipped == false))
                        {
                            Folderindex++;
                        }
                        LastFoldername = FolderWOPath;
                    }

                    FolderKeyLabel = String.Format("Folder{0:0}", Folderindex);
                    // The entry gets only Foldername and FolderHash, with no File nodes, and
                    // TotalHash includes the server's hash for it.
                    ScanResultXML.InsertNode(2, FolderKeyLabel, "Scanresult", FolderKeyLabel, "", "", "");
                    ScanResultXML.InsertStringValue(2, "Foldername", FolderWOPath, "Scanresult", FolderKeyLabel, "", "", "");

                    Md5 = ServerHash;

                    FolderHashRaw = "";
                    ScanResultXML.InsertStringValue(2, "FolderHash", Md5, "Scanresult", FolderKeyLabel, "", "", "");

                    TotalHashRaw += Md5;

                    // Advanced here because no later folder change will close this entry.
                    // LastFolderSkipped keeps that change from advancing a second time.
                    Folderindex++;
                    LastFoldername = FolderWOPath;
                    LastFolderSkipped = true;

                }
                Erfolg = true;
            }

            return Erfolg;
        }

        /// <summary>
        /// Records the files directly inside one folder, in name-hash order, through ProcessFile.
        /// It stops calling ProcessFile after the first failure and then returns false; an empty
        /// folder returns true.
        /// </summary>
        private bool ScanFilesFromFolder(String folder)
        {
            bool Erfolg = true;

            // Fresh file numbering per folder: its first file becomes File1.
            this.Fileindex = 1;

            String[] Foldercontent = System.IO.Directory.GetFiles(folder);
            int Filecount = Foldercontent.Length;
            String[] SourceFiles = new String[Filecount];
            String[] SourceFilesMd5 = new String[Filecount];
            int ProjektSubStringLength = folder.Length;
            for (int Index = 0; Index < Filecount; Index++)
            {
                // Names only, e.g. "<folder>/a.txt" gives "a.txt"; the following sort is the same
                // as in ScanFolders.
                SourceFiles[Index] = Foldercontent[Index].Substring(ProjektSubStringLength + 1, Foldercontent[Index].Length - ProjektSubStringLength - 1);
                SourceFilesMd5[Index] = MD5.Generate(SourceFiles[Index]);

            }

            bool FinishedSorting = false;
            bool ReplaceCharacters = false;
            String Buffer = "";
            do
            {
                FinishedSorting = false;
                for (int Index = 0; Index < (Filecount - 1); Index++)
                {
                    ReplaceCharacters = false;
                    for (int CharIndex = 0; CharIndex < SourceFilesMd5[Index].Length; CharIndex++)
                    {
                        if (SourceFilesMd5[Index + 1][CharIndex] != SourceFilesMd5[Index][CharIndex])
                        {
                            if (SourceFilesMd5[Index + 1][CharIndex] < SourceFilesMd5[Index][CharIndex])
                            {
                                ReplaceCharacters = true;
                            }
                            CharIndex = SourceFilesMd5[Index].Length + 1;
                        }
                    }

                    if (ReplaceCharacters == true)
                    {
                        Buffer = SourceFilesMd5[Index];
                        SourceFilesMd5[Index] = SourceFilesMd5[Index + 1];
                        SourceFilesMd5[Index + 1] = Buffer;
                        FinishedSorting = true;
                        Index = Filecount;
                    }
                }
            } while (FinishedSorting == true);

            if (Filecount > 0)
            {
                for (int ScanIndex = 0; ScanIndex < Filecount; ScanIndex++)
                {
                    String SourceFile = "";
                    String SourceMd5 = SourceFilesMd5[ScanIndex];
                    for (int SourceIndex = 0; SourceIndex < Filecount; SourceIndex++)
                    {
                        if (SourceMd5 == MD5.Generate(SourceFiles[SourceIndex]))
                        {
                            SourceFile = SourceFiles[SourceIndex];
                        }
                    }

                    if (SourceFile.Length > 0)
                    {
                        String Fullname = String.Format("{0:s}/{1:s}", folder, SourceFile);
                        System.IO.FileInfo NewFile = new System.IO.FileInfo(Fullname);
                        // Zero-byte files are never recorded, so they do not enter the folder hash
                        // and are not synced.
                        if (NewFile.Length > 0)
                        {
                            if (Erfolg == true)
                            {
                                // FileInfo.DirectoryName gives the folder's full path, which
                                // ProcessFile compares with Rootpath and LastFoldername.
                                Erfolg = ProcessFile(NewFile.DirectoryName, NewFile.Name, Fullname);
                            }
                        }
                    }
                    if (Konfiguration.OperationalData.TerminateNetwork == true)
                    {
                        ScanIndex = Filecount + 1;
                    }
                }
            }

            return Erfolg;
        }

        /// <summary>
        /// Writes one File entry under the current Folder node: the name and the last-write time
        /// split into TimeLow and TimeHigh. It also appends to FolderHashRaw. When the folder has
        /// changed, it first closes the previous folder's hash. Names beginning with "~" are
        /// skipped but count as success, and an exception returns false.
        /// </summary>
        private bool ProcessFile(String Foldername, String Filename, String Fullname)
        {
            bool Erfolg = false;

            try
            {
                if (Filename.StartsWith("~") == false)
                {
                    int ProjektSubStringLength = Rootpath.Length;
                    String FolderWOPath = "";
                    String Subfoldername = "";

                    // Files directly in the root are filed under "RootFolder", others under their
                    // path relative to Rootpath. Subfoldername keeps the full path to detect
                    // folder changes and stays empty for the root.
                    if (Foldername == Rootpath)
                    {
                        FolderWOPath = "RootFolder";
                    }
                    else
                    {
                        Subfoldername = Foldername;
                        // E.g. "<Rootpath>/A/B" gives "A/B".
                        FolderWOPath = Foldername.Substring(ProjektSubStringLength + 1);
                    }

                    if (LastFoldername != Subfoldername)
                    {
                        // The root never closes a folder, and after a skipped server entry the
                        // index was already advanced.
                        if ((Foldername != Rootpath) && (LastFolderSkipped == false))
                        {
                            String Md5;
                            String FolderKeyLabel = String.Format("Folder{0:0}", Folderindex);
                            if (FolderHashRaw.Length > 0)
                            {
                                Md5 = MD5.Generate(FolderHashRaw);
                                FolderHashRaw = "";
                                ScanResultXML.InsertStringValue(2, "FolderHash", Md5, "Scanresult", FolderKeyLabel, "", "", "");

                                TotalHashRaw += Md5;
                            }

                            // Before the first file of the scan, Folderindex stays at 1.
                            if (FirstFileFound == true)
                            {
                                Folderindex++;
                            }

                            LastFoldername = Subfoldername;
                        }
                    }

                    // From here on, folder changes advance Folderindex.
                    FirstFileFound = true;

                    String FolderKeyLabel2 = String.Format("Folder{0:0}", Folderindex);
                    String FileKeyLabel = String.Format("File{0:0}", Fileindex);

                    // Depth 2 with one key addresses a folder's values and depth 3 with two keys a
                    // file's values, both below the Scanresult node.
                    ScanResultXML.InsertNode(2, FolderKeyLabel2, "Scanresult", FolderKeyLabel2, "", "", "");
                    ScanResultXML.InsertStringValue(2, "Foldername", FolderWOPath, "Scanresult", FolderKeyLabel2, "", "", "");

                    ScanResultXML.InsertNode(3, FileKeyLabel, "Scanresult", FolderKeyLabel2, FileKeyLabel, "", "");
                    ScanResultXML.InsertStringValue(3, "Filename", Filename, "Scanresult", FolderKeyLabel2, FileKeyLabel, "", "");

                    // Local last-write time; ToFileTime converts it to a UTC file time.
                    DateTime Filetime = System.IO.File.GetLastWriteTime(Fullname);
                    // ToFileTime counts 100-ns ticks, and dividing and multiplying by 10,000,000
                    // drops the sub-second part. Example: 132,000,000,012,345,678 becomes
                    // 132,000,000,010,000,000.
                    long temp64 = Filetime.ToFileTime() / 10000000 * 10000000;
                    // These are the low and high 32 bits stored as TimeLow and TimeHigh.
                    // DoSyncServerFile joins them back as high shifted left by 32 plus low.
                    uint FiletimeLow = (uint)(temp64 & 0xffffffff);
                    uint FiletimeHigh = (uint)(temp64 >> 32);

                    String StrValue = String.Format("{0:0}", FiletimeLow);
                    ScanResultXML.InsertStringValue(3, "TimeLow", StrValue, "Scanresult", FolderKeyLabel2, FileKeyLabel, "", "");

                    StrValue = String.Format("{0:0}", FiletimeHigh);
                    ScanResultXML.InsertStringValue(3, "TimeHigh", StrValue, "Scanresult", FolderKeyLabel2, FileKeyLabel, "", "");

                    // The "{0:0}" format leaves strings unchanged, so the entry is folder, name,
                    // low and high written together. Example: "RootFolder", "a.txt", 5 and 1 give
                    // "RootFoldera.txt51".
                    String FolderFileEntry = String.Format("{0:0}{1:0}{2:0}{3:0}", FolderWOPath, Filename, FiletimeLow, FiletimeHigh);
                    FolderHashRaw += FolderFileEntry;
                    Erfolg = true;

                    // The next file of the same folder gets the next File number.
                    Fileindex++;
                }
                else
                {
                    Erfolg = true;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return Erfolg;
        }

        /// <summary>
        /// Runs on a thread-pool thread for the duration of SyncProject. About every 6 seconds it
        /// calls KeepAlive on the shared network object if SendKeepAlive is set, with
        /// KeepAliveIsIdle false during the call. When KeepAliveTerminate is raised it sets
        /// KeepAliveTerminated, which SyncProject waits for.
        /// </summary>
        private void KeepAliveThread()
        {
            //This routine handles the keepalive message in the server connection
            int WaitTime = 0;

            Konfiguration.OperationalData.KeepAliveIsIdle = true;
            do
            {
                // WaitTime counts 1-second sleeps, and the check fires on the pass after the sixth
                // sleep. Sends are therefore at least 6 seconds apart, and termination is noticed
                // within about a second unless a KeepAlive call is in progress.
                if (WaitTime > 5)
                {
                    WaitTime = 0;
                    if (Konfiguration.OperationalData.SendKeepAlive == true)
                    {
                        Konfiguration.OperationalData.KeepAliveIsIdle = false;
                        Konfiguration.OperationalData.NetworkKeepAlive.KeepAlive();
                        Konfiguration.OperationalData.KeepAliveIsIdle = true;
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                    WaitTime = WaitTime + 1;
                }
            } while (Konfiguration.OperationalData.KeepAliveTerminate == false);
            Konfiguration.OperationalData.KeepAliveTerminated = true;
        }

        /// <summary>
        /// Opens a connection, starts the keep-alive thread and logs in. When the stored local
        /// TotalHash differs from the server's, it runs a server rescan, a download of the server
        /// XML, DoSync and a local rescan. Unless the transfer limit was hit or termination was
        /// requested, a second server rescan and download follows, so the stored server XML
        /// reflects the result. NoNetwork reports a failed Init, DataChanged reports differing
        /// hashes, and temp files are deleted at the end in every case.
        /// </summary>
        public bool SyncProject(ref bool NoNetwork, ref bool DataChanged, Context context, bool DoLogoutput)
        {
            bool Erfolg = false;

            bool IAmParallelSync = false;
            bool NoMoreClients = false;

            CNetwork Netzwerk = new CNetwork();

            // DataChanged and NumberFilesSynced start fresh for each call.
            DataChanged = false;

            NumberFilesSynced = 0;

            // Cleared first, so FehlerSync only sees values set by a failed login in this call.
            Konfiguration.KonfigData.Projekt[ProjektIndex].ParallelSync = false;
            Konfiguration.KonfigData.Projekt[ProjektIndex].NoMoreClients = false;

            if (Netzwerk != null)
            {
                NoNetwork = false;
                if (Netzwerk.Init(Konfiguration.KonfigData.ServerListenPort) == true)
                {
                    // The flags are reset before the thread starts, so a terminate flag left from
                    // the previous run does not end the new thread at once.
                    Konfiguration.OperationalData.KeepAliveTerminate = false;
                    Konfiguration.OperationalData.KeepAliveTerminated = false;
                    Konfiguration.OperationalData.SendKeepAlive = false;
                    Konfiguration.OperationalData.KeepAliveIsIdle = true;
                    Konfiguration.OperationalData.NetworkKeepAlive = Netzwerk;
                    // Runs until KeepAliveTerminate is raised below. The thread and this method
                    // talk only through the flags in Konfiguration.OperationalData.
                    System.Threading.ThreadPool.QueueUserWorkItem(o => { KeepAliveThread(); });

                    String ScanresultPath = "";
                    String ComputeSvrHash = "";

                    ScanresultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Scanresult_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                    // If no scan result exists, ComputeSvrHash stays empty and the comparison
                    // after login treats the data as changed unless the server's hash is empty
                    // too.
                    if (ClientXML.LoadFile(ScanresultPath) == true)
                    {
                        ComputeSvrHash = ClientXML.GetStringValue(1, "TotalHash", "Scanresult", "", "", "", "");
                    }

                    //Login
                    String ServerSvrHash = "";
                    // Besides the result, Login fills IAmParallelSync, NoMoreClients and the
                    // server's total hash through the refs.
                    if (Netzwerk.Login(Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname, Konfiguration.KonfigData.Projekt[ProjektIndex].Username, Konfiguration.OperationalData.SecretData.UserPasswort[ProjektIndex], Konfiguration.KonfigData.ClientName, Konfiguration.KonfigData.Projekt[ProjektIndex].Rootpath, ref IAmParallelSync, ref NoMoreClients, ref ServerSvrHash, false) == true)
                    {
                        if (ComputeSvrHash != ServerSvrHash)
                        {
                            // Set as soon as the hashes differ, before any transfer, even if later
                            // steps fail.
                            DataChanged = true;

                            //Tell the server hash differs, so the server should rescan while we are waiting
                            if (Netzwerk.RescanServer() == true)
                            {
                                bool ServerIsReady = false;
                                int Counter = 0;
                                // Polls up to 180 times with 100 ms pauses, about 18 seconds plus
                                // call time. If the server is not ready by then, the sync fails.
                                do
                                {
                                    ServerIsReady = Netzwerk.RescanServerDone();
                                    if (!ServerIsReady)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                    }
                                    Counter++;
                                } while ((ServerIsReady == false) && (Counter < 180));

                                if (ServerIsReady == true)
                                {
                                    if (Netzwerk.PrepareResultXML() == true)
                                    {
                                        if (Netzwerk.ReceiveFile() == true)
                                        {
                                            // HandleReceivedServerXMLFile takes the download from
                                            // transfer.dat in the temp directory and moves it to
                                            // Server_<project>.xml, which DoSync then loads.
                                            if (HandleReceivedServerXMLFile() == true)
                                            {
                                                if (DoSync(Netzwerk) == true)
                                                {
                                                    //Rescan
                                                    if (ScanProjekt(false, false) == true)
                                                    {
                                                        // After the local rescan the server is rescanned and
                                                        // its XML fetched again, so both stored XMLs
                                                        // describe the state after the transfers. This step
                                                        // is skipped when the limit was reached or
                                                        // termination was requested.
                                                        if ((!Konfiguration.OperationalData.TerminateNetwork) && (NumberFilesSynced < MaxFilePerSync))
                                                        {
                                                            ServerIsReady = false;
                                                            if (Netzwerk.RescanServer() == true)
                                                            {
                                                                Counter = 0;
                                                                do
                                                                {
                                                                    ServerIsReady = Netzwerk.RescanServerDone();
                                                                    if (!ServerIsReady)
                                                                    {
                                                                        System.Threading.Thread.Sleep(100);
                                                                    }
                                                                    Counter++;
                                                                } while ((ServerIsReady == false) && (Counter < 180));
                                                            }

                                                            if (ServerIsReady == true)
                                                            {
                                                                if (Netzwerk.PrepareResultXML() == true)
                                                                {
                                                                    if (Netzwerk.ReceiveFile() == true)
                                                                    {
                                                                        // The sync counts as successful only if this second
                                                                        // server XML arrived and parsed.
                                                                        Erfolg = HandleReceivedServerXMLFile();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Stopped by the limit or termination, the pass
                                                            // still counts as successful; the remaining files
                                                            // wait for the next run.
                                                            Erfolg = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Equal hashes mean nothing to transfer, which counts as success.
                            Erfolg = true;
                        }
                        // Logout follows both success and failure of the sync steps.
                        Netzwerk.Logout();

                        if (Erfolg == true)
                        {
                            if (DoLogoutput == true)
                            {
                                LogOutput(Konfiguration.OperationalData.Sprache.Network_SyncSuccess + " - " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname, false);
                            }
                        }

                        if (Erfolg)
                        {
                            // Only a complete pass refreshes the .old baselines that DoSync uses
                            // to detect deletions. After a pass cut short by the limit or
                            // termination, the earlier baselines stay.
                            if ((!Konfiguration.OperationalData.TerminateNetwork) && (NumberFilesSynced < MaxFilePerSync))
                            {
                                String RealScanresultFilename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Scanresult_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                                String OldScanresultFilename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Scanresult_{0:s}.xml.old", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                                if (System.IO.File.Exists(OldScanresultFilename))
                                {
                                    System.IO.File.Delete(OldScanresultFilename);
                                }
                                if (System.IO.File.Exists(RealScanresultFilename))
                                {
                                    // A copy, not a move: the current files remain for the next
                                    // comparison.
                                    System.IO.File.Copy(RealScanresultFilename, OldScanresultFilename, false);
                                }

                                RealScanresultFilename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                                OldScanresultFilename = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml.old", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                                if (System.IO.File.Exists(OldScanresultFilename))
                                {
                                    System.IO.File.Delete(OldScanresultFilename);
                                }
                                if (System.IO.File.Exists(RealScanresultFilename))
                                {
                                    System.IO.File.Copy(RealScanresultFilename, OldScanresultFilename, false);
                                }
                                Konfiguration.VerifyFoldersForProject(ProjektIndex, Rootpath);
                            }
                        }
                    }
                    else
                    {
                        // Stored for FehlerSync, which stays silent in these two cases.
                        Konfiguration.KonfigData.Projekt[ProjektIndex].ParallelSync = IAmParallelSync;
                        Konfiguration.KonfigData.Projekt[ProjektIndex].NoMoreClients = NoMoreClients;

                        if (!IAmParallelSync && !NoMoreClients)
                        {
                            String LogText = Konfiguration.OperationalData.Sprache.Network_UnableLogin + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname;
                            if (LogText.Length > 0)
                            {
                                LogOutput(LogText, true);
                            }
                        }
                    }

                    // Stops the keep-alive thread and waits in 50 ms steps until it confirms, so
                    // that thread no longer uses the network object after this method returns.
                    Konfiguration.OperationalData.SendKeepAlive = false;
                    Konfiguration.OperationalData.KeepAliveTerminate = true;
                    do
                    {
                        System.Threading.Thread.Sleep(50);
                    } while (Konfiguration.OperationalData.KeepAliveTerminated == false);
                }
                else
                {
                    // Init failed; the caller learns this through NoNetwork and FehlerSync words
                    // the message for it.
                    NoNetwork = true;
                }
            }

            if (Erfolg == true)
            {
                // Clearing this flag follows the same pattern as ErrorScanNotificationRaised in
                // ScanProjekt.
                Konfiguration.OperationalData.ErrorSyncNotificationRaised = false;
            }

            //Cleaning up
            var files = new System.IO.DirectoryInfo(Konfiguration.OperationalData.StorageDirectoryTemp).GetFiles();
            foreach (var file in files)
            {
                file.Delete();
            }
            GC.Collect();

            return Erfolg;
        }

        /// <summary>
        /// Compares the stored server XML with the local scan result and transfers file by file:
        /// first over the server's folders through DoSyncServerFile, then over the local ones
        /// through DoSyncClientFile. Only selected folders whose hashes differ are examined file by
        /// file. Equal totals return true at once. If either XML fails to load, an XML error is
        /// logged and false is returned.
        /// </summary>
        private bool DoSync(CNetwork Network)
        {
            //Erfolggswert
            bool Erfolg = false;

            String ServerResultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
            String OldServerResultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml.old", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);

            String ScanresultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Scanresult_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
            String OldScanresultPath = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Scanresult_{0:s}.xml.old", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);

            if (ServerXML.LoadFile(ServerResultPath) == true)
            {
                if (ClientXML.LoadFile(ScanresultPath) == true)
                {
                    Erfolg = false;
                    String ServerSvrHash = ServerXML.GetStringValue(1, "TotalHash", "Scanresult", "", "", "", "");
                    String ComputeSvrHash = ClientXML.GetStringValue(1, "TotalHash", "Scanresult", "", "", "", "");
                    if (ServerSvrHash == ComputeSvrHash)
                    {
                        Erfolg = true;
                    }
                    else
                    {
                        // The .old copies are missing before the first complete sync. The Exist
                        // flags then make every unmatched file count as new rather than deleted.
                        ServerXMLOldExist = ServerXMLOld.LoadFile(OldServerResultPath);
                        ClientXMLOldExist = ClientXMLOld.LoadFile(OldScanresultPath);

                        bool NoMoreFolder = false;
                        bool NoMoreFile;
                        int IndexFolder = 0;
                        int IndexFile = 0;
                        String FolderKeylabel = "";
                        String Foldername = "";
                        String FileKeylabel = "";
                        String Filename = "";
                        String ServerFileTimestampLow = "";
                        String ServerFileTimestampHigh = "";
                        long ServerFileSize = 0;
                        // The folder-hash searches start over for this call.
                        IndexGetClientFolderHash = 0;
                        IndexGetServerFolderHash = 0;

                        bool FolderWriteable;

                        DateTime CurrentDateTime = DateTime.Now;
                        // A keep-alive is sent whenever the clock's minute changes, so at most
                        // about once a minute, checked between files and between folders.
                        int PrevMinute = CurrentDateTime.Minute;
                        int CurrentMinute = -1;
                        bool FolderFound = false;
                        do
                        {
                            FolderKeylabel = String.Format("Folder{0:0}", IndexFolder + 1);
                            Foldername = ServerXML.GetStringValue(2, "Foldername", "Scanresult", FolderKeylabel, "", "", "");

                            if (Foldername.Length > 0)
                            {
                                IndexFile = 0;
                                NoMoreFile = false;

                                FolderFound = false;

                                //Check if selected for sync
                                if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders > 0)
                                {
                                    // Moving the index past the end stops the search at the first
                                    // match; unselected folders are not synced at all.
                                    for (int Index = 0; Index < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; Index++)
                                    {
                                        if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[Index] == Foldername)
                                        {
                                            FolderFound = true;
                                            Index = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders + 1;
                                        }
                                    }
                                }

                                if (FolderFound == true)
                                {
                                    //Optimization, check for folderhash, only if not matching start reading the files
                                    String ServerHash = ServerXML.GetStringValue(2, "FolderHash", "Scanresult", FolderKeylabel, "", "", "");
                                    // GetClientFolderHash searches onward from where its previous
                                    // call stopped, not from Folder1.
                                    String ClientHash = GetClientFolderHash(Foldername);
                                    if (ServerHash == ClientHash)
                                    {
                                        //Hashes match, nothing todo!
                                        FolderFound = false;
                                    }
                                }

                                // Unselected and matching folders count as success for the loop
                                // condition.
                                if (FolderFound == false)
                                {
                                    Erfolg = true;
                                }
                                else
                                {
                                    do
                                    {
                                        FileKeylabel = String.Format("File{0:0}", IndexFile + 1);
                                        Filename = ServerXML.GetStringValue(3, "Filename", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                        ServerFileTimestampLow = ServerXML.GetStringValue(3, "TimeLow", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                        ServerFileTimestampHigh = ServerXML.GetStringValue(3, "TimeHigh", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                        // Size defaults to 0 when missing; it only chooses the
                                        // transfer mode in ReceiveFile.
                                        ServerFileSize = ServerXML.GetInt64Value(3, "Size", 0, "Scanresult", FolderKeylabel, FileKeylabel, "", "");

                                        // Writability comes from the server XML's FolderWrite
                                        // value; a missing value counts as writable.
                                        FolderWriteable = CheckServerXMLFolderWrite(Foldername);
                                        // The file loop ends at the first entry that lacks a name
                                        // or either time half.
                                        if ((Filename.Length > 0) && (ServerFileTimestampLow.Length > 0) && (ServerFileTimestampHigh.Length > 0))
                                        {
                                            Erfolg = DoSyncServerFile(Network, Foldername, Filename, ServerFileTimestampLow, ServerFileTimestampHigh, FolderWriteable, ServerFileSize);
                                            if (Erfolg == false)
                                            {
                                                // A failed file is tried once more unless
                                                // termination was requested. A second failure ends
                                                // both loops with false.
                                                if (Konfiguration.OperationalData.TerminateNetwork == false)
                                                {
                                                    Erfolg = DoSyncServerFile(Network, Foldername, Filename, ServerFileTimestampLow, ServerFileTimestampHigh, FolderWriteable, ServerFileSize);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            NoMoreFile = true;
                                        }
                                        IndexFile = IndexFile + 1;

                                        CurrentDateTime = DateTime.Now;
                                        CurrentMinute = CurrentDateTime.Minute;
                                        if (PrevMinute != CurrentMinute)
                                        {
                                            PrevMinute = CurrentMinute;
                                            Network.KeepAlive();
                                        }

                                    } while ((NoMoreFile == false) && (!(NumberFilesSynced >= MaxFilePerSync)) && (Erfolg == true));
                                }
                            }
                            else
                            {
                                NoMoreFolder = true;
                                // An empty server XML counts as success, so the local pass still
                                // runs.
                                if (IndexFolder == 0)
                                {
                                    Erfolg = true;    //If no entries, we are fine too
                                }
                            }

                            IndexFolder = IndexFolder + 1;

                            CurrentDateTime = DateTime.Now;
                            CurrentMinute = CurrentDateTime.Minute;
                            if (PrevMinute != CurrentMinute)
                            {
                                PrevMinute = CurrentMinute;
                                Network.KeepAlive();
                            }

                        } while ((NoMoreFolder == false) && (!(NumberFilesSynced >= MaxFilePerSync)) && (Erfolg == true) && (!Konfiguration.OperationalData.TerminateNetwork));

                        // The second pass handles local files the server does not list: they are
                        // either uploaded or, if the server listed them before, deleted locally.
                        if (Erfolg == true)
                        {
                            NoMoreFolder = false;
                            IndexFolder = 0;
                            do
                            {
                                FolderKeylabel = String.Format("Folder{0:0}", IndexFolder + 1);
                                Foldername = ClientXML.GetStringValue(2, "Foldername", "Scanresult", FolderKeylabel, "", "", "");

                                if (Foldername.Length > 0)
                                {
                                    IndexFile = 0;
                                    NoMoreFile = false;

                                    FolderFound = false;

                                    //Check if selected for sync
                                    if (Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders > 0)
                                    {
                                        for (int Index = 0; Index < Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders; Index++)
                                        {
                                            if (Konfiguration.KonfigData.Projekt[ProjektIndex].SelectedFolders[Index] == Foldername)
                                            {
                                                FolderFound = true;
                                                Index = Konfiguration.KonfigData.Projekt[ProjektIndex].NumberSelectedFolders + 1;
                                            }
                                        }
                                    }

                                    if (FolderFound == true)
                                    {
                                        //Optimization, check for folderhash, only if not matching start reading the files
                                        String ServerHash = GetServerFolderHash(Foldername, false);
                                        String ClientHash = ClientXML.GetStringValue(2, "FolderHash", "Scanresult", FolderKeylabel, "", "", "");
                                        if (ServerHash == ClientHash)
                                        {
                                            //Hashes match, nothing todo!
                                            FolderFound = false;
                                        }
                                    }

                                    if (FolderFound == false)
                                    {
                                        Erfolg = true;
                                    }
                                    else
                                    {
                                        do
                                        {
                                            FileKeylabel = String.Format("File{0:0}", IndexFile + 1);
                                            Filename = ClientXML.GetStringValue(3, "Filename", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                            ServerFileTimestampLow = ClientXML.GetStringValue(3, "TimeLow", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                            ServerFileTimestampHigh = ClientXML.GetStringValue(3, "TimeHigh", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                            FolderWriteable = CheckServerXMLFolderWrite(Foldername);
                                            // Only the name ends this loop; the time halves are
                                            // passed on as read.
                                            if (Filename.Length > 0)
                                            {
                                                // The high half is passed before the low half,
                                                // matching DoSyncClientFile's parameter order.
                                                Erfolg = DoSyncClientFile(Network, Foldername, Filename, ServerFileTimestampHigh, ServerFileTimestampLow, FolderWriteable);
                                                if (Erfolg == false)
                                                {
                                                    // Retried once, here without the termination check
                                                    // used in the first pass.
                                                    Erfolg = DoSyncClientFile(Network, Foldername, Filename, ServerFileTimestampHigh, ServerFileTimestampLow, FolderWriteable);
                                                }
                                            }
                                            else
                                            {
                                                NoMoreFile = true;
                                            }
                                            IndexFile = IndexFile + 1;

                                            CurrentDateTime = DateTime.Now;
                                            CurrentMinute = CurrentDateTime.Minute;
                                            if (PrevMinute != CurrentMinute)
                                            {
                                                PrevMinute = CurrentMinute;
                                                Network.KeepAlive();
                                            }

                                        } while ((NoMoreFile == false) && (!(NumberFilesSynced >= MaxFilePerSync)) && (Erfolg == true));
                                    }
                                }
                                else
                                {
                                    NoMoreFolder = true;
                                }
                                IndexFolder = IndexFolder + 1;

                                CurrentDateTime = DateTime.Now;
                                CurrentMinute = CurrentDateTime.Minute;
                                if (PrevMinute != CurrentMinute)
                                {
                                    PrevMinute = CurrentMinute;
                                    Network.KeepAlive();
                                }

                            } while ((NoMoreFolder == false) && (!(NumberFilesSynced >= MaxFilePerSync)) && (Erfolg == true) && (!Konfiguration.OperationalData.TerminateNetwork));
                        }
                    }
                }
                else
                {
                    String LogText = Konfiguration.OperationalData.Sprache.Error_XMLFailure + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname;
                    LogOutput(LogText, true);
                }
            }
            else
            {
                String LogText = Konfiguration.OperationalData.Sprache.Error_XMLFailure + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname;
                LogOutput(LogText, true);
            }
            return Erfolg;
        }

        /// <summary>
        /// Decides the fate of one file listed by the server. A path escaping Rootpath is refused.
        /// A file present in the local scan is received when the server copy is newer, or sent when
        /// the local one is newer (only logged if the folder is not writable). A file missing
        /// locally is deleted on the server if the old scan had it; otherwise its folder is created
        /// and it is received. Any exception gives false.
        /// </summary>
        private bool DoSyncServerFile(CNetwork Network, String Foldername, String Filename, String TimeLow, String TimeHigh, bool Write, long Filesize)
        {
            bool Erfolg = false;

            try
            {
                String ClientTimeLow = "";
                String ClientTimeHigh = "";
                // Rebuilds the 64-bit time: high "1" and low "5" give 4,294,967,301.
                long ServerTime = ((System.Convert.ToInt64(TimeHigh)) << 32) + Convert.ToUInt32(TimeLow);
                if (IsInsideRootpath(Foldername, Filename) == false)
                {
                    Erfolg = false;
                }
                else if (FindServerFileLocal(true, Foldername, Filename, ref ClientTimeLow, ref ClientTimeHigh) == true)
                {
                    long ClientTime = ((System.Convert.ToInt64(ClientTimeHigh)) << 32) + Convert.ToUInt32(ClientTimeLow);
                    // Times equal to the second mean the file is in step and nothing is
                    // transferred.
                    if (ServerTime != ClientTime)
                    {
                        if (ServerTime > ClientTime)
                        {
                            Erfolg = ReceiveFile(Network, Foldername, Filename, Convert.ToUInt32(TimeLow), Convert.ToUInt32(TimeHigh), Filesize);
                            // Counted toward MaxFilePerSync whether or not the transfer succeeded.
                            NumberFilesSynced++;
                        }
                        else
                        {
                            if (Write == true)
                            {
                                Erfolg = SendFile(Network, Foldername, Filename, Convert.ToUInt32(ClientTimeLow), Convert.ToUInt32(ClientTimeHigh));
                                NumberFilesSynced++;
                            }
                            else
                            {
                                // A read-only folder leaves the newer local copy in place; only a
                                // log line records it.
                                String Str = Konfiguration.OperationalData.Sprache.Network_NoWriteAccess + ": " + Foldername + "/" + Filename;
                                LogOutput(Str, false);
                                Erfolg = true;
                            }
                        }
                    }
                    else
                    {
                        Erfolg = true;
                    }
                }
                else
                {
                    // The file is in the old scan but not the current one, so it was deleted
                    // locally. Without an old scan no deletion can be detected, so the file is
                    // received.
                    if (ClientXMLOldExist == true)
                    {
                        if (FindServerFileLocal(false, Foldername, Filename, ref ClientTimeLow, ref ClientTimeHigh) == true)
                        {
                            if (Write == true)
                            {
                                // Deleting on the server does not count toward MaxFilePerSync.
                                Erfolg = Network.DeleteServerFile(Foldername, Filename);
                            }
                            else
                            {
                                //Write not possible, so accept deleting
                                Erfolg = true;
                            }
                        }
                        else
                        {
                            String MyFolder;
                            if (Foldername == "RootFolder")
                            {
                                MyFolder = String.Format("{0:s}", Rootpath);
                            }
                            else
                            {
                                MyFolder = String.Format("{0:s}/{1:s}", Rootpath, Foldername);
                            }
                            // The target folder is created first, because the file may sit in a
                            // folder that does not exist locally yet.
                            if (EnsurePath(MyFolder) == true)
                            {
                                Erfolg = ReceiveFile(Network, Foldername, Filename, Convert.ToUInt32(TimeLow), Convert.ToUInt32(TimeHigh), Filesize);
                                NumberFilesSynced++;
                            }
                            else
                            {
                                Erfolg = false;
                            }
                        }
                    }
                    else
                    {
                        String MyFolder;
                        if (Foldername == "RootFolder")
                        {
                            MyFolder = String.Format("{0:s}", Rootpath);
                        }
                        else
                        {
                            MyFolder = String.Format("{0:s}/{1:s}", Rootpath, Foldername);
                        }
                        if (EnsurePath(MyFolder) == true)
                        {
                            Erfolg = ReceiveFile(Network, Foldername, Filename, Convert.ToUInt32(TimeLow), Convert.ToUInt32(TimeHigh), Filesize);
                            NumberFilesSynced++;
                        }
                        else
                        {
                            Erfolg = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return Erfolg;
        }

        /// <summary>
        /// Decides the fate of one file from the local scan. If the current server XML lists it,
        /// DoSyncServerFile has already handled it. If the previous server XML listed it, it was
        /// removed on the server and is deleted here, followed by removal of folders left empty.
        /// Otherwise it is new locally and is sent when the folder is writable. Any exception gives
        /// false.
        /// </summary>
        private bool DoSyncClientFile(CNetwork Network, String Foldername, String Filename, String ClientTimeHigh, String ClientTimeLow, bool Write)
        {
            bool Erfolg = false;

            //Project full path name
            String Str;
            // Full local path: "RootFolder" maps to Rootpath itself, e.g. "A/B" and "x.txt" give
            // "<Rootpath>/A/B/x.txt".
            if (Foldername == "RootFolder")
            {
                Str = String.Format("{0:s}/{1:s}", Rootpath, Filename);
            }
            else
            {
                Str = String.Format("{0:s}/{1:s}/{2:s}", Rootpath, Foldername, Filename);
            }

            try
            {
                if (FindClientFileLocal(true, Foldername, Filename) == true)
                {
                    Erfolg = true;
                }
                else
                {
                    if (ServerXMLOldExist == true)
                    {
                        if (FindClientFileLocal(false, Foldername, Filename) == true)
                        {
                            // The local delete happens only inside Rootpath and only if the file
                            // still exists. Either way the entry counts as done.
                            if (IsInsideRootpath(Foldername, Filename) && System.IO.File.Exists(Str))
                            {
                                System.IO.File.Delete(Str);
                                // Walks upward from the file's folder, removing folders that
                                // became empty.
                                CheckEmptyDirectory(Foldername);
                                Str = Konfiguration.OperationalData.Sprache.Network_FileDeleted + ": " + Foldername + "/" + Filename;
                                LogOutput(Str, false);
                            }
                            Erfolg = true;
                        }
                        else
                        {
                            if (Write == true)
                            {
                                Erfolg = SendFile(Network, Foldername, Filename, Convert.ToUInt32(ClientTimeLow), Convert.ToUInt32(ClientTimeHigh));
                                NumberFilesSynced++;
                            }
                            else
                            {
                                Str = Konfiguration.OperationalData.Sprache.Network_NoWriteAccess + ": " + Foldername + "/" + Filename;
                                LogOutput(Str, false);
                                Erfolg = true;
                            }
                        }
                    }
                    else
                    {
                        if (Write == true)
                        {
                            Erfolg = SendFile(Network, Foldername, Filename, Convert.ToUInt32(ClientTimeLow), Convert.ToUInt32(ClientTimeHigh));
                            // Uploads count toward MaxFilePerSync just like downloads.
                            NumberFilesSynced++;
                        }
                        else
                        {
                            Str = Konfiguration.OperationalData.Sprache.Network_NoWriteAccess + ": " + Foldername + "/" + Filename;
                            LogOutput(Str, false);
                            Erfolg = true;
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                excep.ToString();
            }

            return Erfolg;
        }

        /// <summary>
        /// Resolves ".." and similar parts and checks that the result lies under Rootpath; the
        /// trailing "/" keeps out sibling folders that share a prefix. Example: Rootpath "/data/p",
        /// folder "../p2" and file "a" resolve to "/data/p2/a", which does not start with
        /// "/data/p/", so the result is false.
        /// </summary>
        private bool IsInsideRootpath(String Foldername, String Filename)
        {
            String BaseFull = System.IO.Path.GetFullPath(Rootpath).TrimEnd('/') + "/";
            String Target = (Foldername == "RootFolder") ? (Rootpath + "/" + Filename) : (Rootpath + "/" + Foldername + "/" + Filename);
            String TargetFull = System.IO.Path.GetFullPath(Target);
            return TargetFull.StartsWith(BaseFull, StringComparison.Ordinal);
        }

        /// <summary>
        /// Looks a folder and file pair up in the current local scan result, or the previous one
        /// when Current is false. On a match it returns the time halves through the refs and true.
        /// The file walk of a matching folder stops at the first entry that lacks a name or either
        /// time half; the folder walk ends at the first empty folder name.
        /// </summary>
        private bool FindServerFileLocal(bool Current, String Foldername, String Filename, ref String TimeLow, ref String TimeHigh)
        {
            bool Erfolg = false;

            bool NoMoreFolders = false;
            bool NoMoreFiles;
            int FolderIndex = 0;
            int FileIndex = 0;
            String FolderKeylabel = "";
            String XMLFolder = "";
            String FileKeylabel = "";
            String XMLFile = "";
            String XMLTimeLow = "";
            String XMLTimeHigh = "";

            do
            {
                FolderKeylabel = String.Format("Folder{0:0}", FolderIndex + 1);
                if (Current)
                {
                    XMLFolder = ClientXML.GetStringValue(2, "Foldername", "Scanresult", FolderKeylabel, "", "", "");
                }
                else
                {
                    XMLFolder = ClientXMLOld.GetStringValue(2, "Foldername", "Scanresult", FolderKeylabel, "", "", "");
                }
                if (XMLFolder.Length > 0)
                {
                    if (XMLFolder == Foldername)
                    {
                        FileIndex = 0;
                        NoMoreFiles = false;
                        do
                        {
                            FileKeylabel = String.Format("File{0:0}", FileIndex + 1);
                            if (Current)
                            {
                                XMLFile = ClientXML.GetStringValue(3, "Filename", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                XMLTimeLow = ClientXML.GetStringValue(3, "TimeLow", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                XMLTimeHigh = ClientXML.GetStringValue(3, "TimeHigh", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                            }
                            else
                            {
                                XMLFile = ClientXMLOld.GetStringValue(3, "Filename", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                XMLTimeLow = ClientXMLOld.GetStringValue(3, "TimeLow", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                                XMLTimeHigh = ClientXMLOld.GetStringValue(3, "TimeHigh", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                            }
                            if ((XMLFile.Length > 0) && (XMLTimeLow.Length > 0) && (XMLTimeHigh.Length > 0))
                            {
                                if ((XMLFolder == Foldername) && (XMLFile == Filename))
                                {
                                    Erfolg = true;
                                    TimeLow = XMLTimeLow;
                                    TimeHigh = XMLTimeHigh;
                                }
                            }
                            else
                            {
                                NoMoreFiles = true;
                            }
                            FileIndex = FileIndex + 1;
                        } while ((NoMoreFiles == false) && (Erfolg == false));
                    }
                }
                else
                {
                    NoMoreFolders = true;
                }
                FolderIndex = FolderIndex + 1;
            } while ((NoMoreFolders == false) && (Erfolg == false));

            return Erfolg;
        }

        /// <summary>
        /// The same search in the current or previous server XML, matching by name only; times are
        /// not needed here.
        /// </summary>
        private bool FindClientFileLocal(bool Current, String Foldername, String Filename)
        {
            bool Erfolg = false;

            bool NoMoreFolders = false;
            bool NoMoreFiles;
            int FolderIndex = 0;
            int FileIndex = 0;
            String FolderKeylabel = "";
            String XMLFolder = "";
            String FileKeylabel = "";
            String XMLFile = "";

            do
            {
                FolderKeylabel = String.Format("Folder{0:0}", FolderIndex + 1);
                if (Current)
                {
                    XMLFolder = ServerXML.GetStringValue(2, "Foldername", "Scanresult", FolderKeylabel, "", "", "");
                }
                else
                {
                    XMLFolder = ServerXMLOld.GetStringValue(2, "Foldername", "Scanresult", FolderKeylabel, "", "", "");
                }
                if (XMLFolder.Length > 0)
                {
                    if (XMLFolder == Foldername)
                    {
                        FileIndex = 0;
                        NoMoreFiles = false;
                        do
                        {
                            FileKeylabel = String.Format("File{0:0}", FileIndex + 1);
                            if (Current)
                            {
                                XMLFile = ServerXML.GetStringValue(3, "Filename", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                            }
                            else
                            {
                                XMLFile = ServerXMLOld.GetStringValue(3, "Filename", "Scanresult", FolderKeylabel, FileKeylabel, "", "");
                            }
                            if (XMLFile.Length > 0)
                            {
                                if ((XMLFolder == Foldername) && (XMLFile == Filename))
                                {
                                    Erfolg = true;
                                }
                            }
                            else
                            {
                                NoMoreFiles = true;
                            }
                            FileIndex = FileIndex + 1;
                        } while ((NoMoreFiles == false) && (Erfolg == false));
                    }
                }
                else
                {
                    NoMoreFolders = true;
                }
                FolderIndex = FolderIndex + 1;
            } while ((NoMoreFolders == false) && (Erfolg == false));

            return Erfolg;
        }

        /// <summary>
        /// Picks the transfer mode by the size the server reported: below
        /// MinFileSizeParallelTransfer always the plain mode. Otherwise the last argument is true
        /// only with the relay service on and a Pro or Advanced licence.
        /// </summary>
        private bool ReceiveFile(CNetwork Network, String Foldername, String Filename, UInt32 FiletimeLow, UInt32 FiletimeHigh, long Filesize)
        {
            bool Erfolg = false;

            if (Filesize < MinFileSizeParallelTransfer)
            {
                Erfolg = Network.ReceiveFile(Foldername, Filename, FiletimeLow, FiletimeHigh, false);
            }
            else
            {
                bool IAmServerInMultifileMode = false;
                if (Konfiguration.KonfigData.UseRelayService == true)
                {
                    if ((Konfiguration.KonfigData.ServerLicenseEnum == (int)CNetwork.LicensingModel.Pro) || (Konfiguration.KonfigData.ServerLicenseEnum == (int)CNetwork.LicensingModel.Advanced))
                    {
                        IAmServerInMultifileMode = true;
                    }
                }

                if (IAmServerInMultifileMode == true)
                {
                    Erfolg = Network.ReceiveFile(Foldername, Filename, FiletimeLow, FiletimeHigh, true);
                }
                else
                {
                    Erfolg = Network.ReceiveFile(Foldername, Filename, FiletimeLow, FiletimeHigh, false);
                }
            }

            return Erfolg;
        }

        /// <summary>
        /// The same choice for uploads, with the size taken from the local file. The quick send is
        /// used only for large files with the relay service on and a Pro or Advanced licence.
        /// </summary>
        private bool SendFile(CNetwork Network, String Foldername, String Filename, UInt32 FiletimeLow, UInt32 FiletimeHigh)
        {
            bool Erfolg = false;
            long Filesize = GetFilesize(Foldername, Filename);

            if (Filesize < MinFileSizeParallelTransfer)
            {
                Erfolg = Network.SendFile(Foldername, Filename, FiletimeLow, FiletimeHigh, Filesize);
            }
            else
            {
                bool IAmServerInMultifileMode = false;
                if (Konfiguration.KonfigData.UseRelayService == true)
                {
                    if ((Konfiguration.KonfigData.ServerLicenseEnum == (int)CNetwork.LicensingModel.Pro) || (Konfiguration.KonfigData.ServerLicenseEnum == (int)CNetwork.LicensingModel.Advanced))
                    {
                        IAmServerInMultifileMode = true;
                    }
                }

                if (IAmServerInMultifileMode == true)
                {
                    Erfolg = Network.SendFileQuick(Foldername, Filename, FiletimeLow, FiletimeHigh, Filesize);
                }
                else
                {
                    Erfolg = Network.SendFile(Foldername, Filename, FiletimeLow, FiletimeHigh, Filesize);
                }
            }

            return Erfolg;
        }

        /// <summary>
        /// Returns 0 when the file cannot be read, e.g. when it no longer exists and
        /// FileInfo.Length throws. Such a file then takes the plain send path.
        /// </summary>
        private long GetFilesize(String Foldername, String Filename)
        {
            long Filesize = 0;
            try
            {
                //Project full path name
                String Str;
                if (Foldername == "RootFolder")
                {
                    Str = String.Format("{0:s}/{1:s}", Rootpath, Filename);
                }
                else
                {
                    Str = String.Format("{0:s}/{1:s}/{2:s}", Rootpath, Foldername, Filename);
                }

                System.IO.FileInfo MyFile = new System.IO.FileInfo(Str);
                if (MyFile != null)
                {
                    Filesize = MyFile.Length;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return Filesize;
        }

        /// <summary>
        /// Removes a relative folder that holds no files and no subfolders, then checks its parent
        /// the same way, e.g. "A/B/C", then "A/B", then "A". It stops at the first folder with
        /// content and never touches the root.
        /// </summary>
        private void CheckEmptyDirectory(String Foldername)
        {
            if (Foldername != "RootFolder")
            {
                //Project full path name
                String FolderPath = String.Format("{0:s}/{1:s}", Rootpath, Foldername);
                if (CheckFilesInFolder(FolderPath) == false)
                {
                    System.IO.Directory.Delete(FolderPath, true);
                    String UpFolder = FolderLevelUp(Foldername);
                    if (UpFolder.Length > 0)
                    {
                        CheckEmptyDirectory(UpFolder);
                    }
                }
            }
        }

        /// <summary>
        /// True when the folder contains any file or subfolder.
        /// </summary>
        private bool CheckFilesInFolder(String Foldername)
        {
            bool FilesInFolder = false;

            String[] FolderEmptyCheckFiles = System.IO.Directory.GetFiles(Foldername);
            String[] FolderEmptyCheckFolders = System.IO.Directory.GetDirectories(Foldername);
            int FolderEmptyCheckFilesCount = FolderEmptyCheckFiles.Length;
            int FolderEmptyCheckFoldersCount = FolderEmptyCheckFolders.Length;

            if ((FolderEmptyCheckFilesCount > 0) || (FolderEmptyCheckFoldersCount > 0))
            {
                FilesInFolder = true;
            }

            return FilesInFolder;
        }

        /// <summary>
        /// Returns the part before the last "/", e.g. "A/B/C" gives "A/B" and "A" gives "". A path
        /// whose only slash is at position 0 also gives "".
        /// </summary>
        private String FolderLevelUp(String Pfadname)
        {
            String UplevelFolder = "";

            bool FolderLevelFound = false;
            int Index = 0;
            int LastIndex = -1;
            do
            {
                // IndexOf returns -1 once no further slash exists; that is not above LastIndex, so
                // the loop ends.
                Index = Pfadname.IndexOf("/", LastIndex + 1);
                if (Index > LastIndex)
                {
                    LastIndex = Index;
                }
                else
                {
                    FolderLevelFound = true;
                }
            } while (FolderLevelFound == false);

            if (LastIndex > 0)
            {
                UplevelFolder = Pfadname.Substring(0, LastIndex);
            }

            return UplevelFolder;
        }

        /// <summary>
        /// Creates an absolute folder path level by level. Example "/s/p/a": the first slash is at
        /// 0, and the next searches start at 2, 4 and 6, giving "/s", "/s/p" and finally the whole
        /// path, after which the loop ends. An exception makes it return false.
        /// </summary>
        private bool EnsurePath(String Pfadname)
        {
            bool Erfolg = false;

            try
            {
                if (System.IO.File.Exists(Pfadname) == true)
                {
                    Erfolg = true;
                }
                else
                {
                    String CheckFolder;
                    int Index = 0;
                    int IndexOld = 0;
                    Index = Pfadname.IndexOf("/", 0);

                    do
                    {
                        // Searching from two past the previous slash yields the next slash; -1
                        // means the full path is reached.
                        IndexOld = Pfadname.IndexOf("/", Index + 2);

                        if (IndexOld > 0)
                        {
                            CheckFolder = Pfadname.Substring(0, IndexOld);
                        }
                        else
                        {
                            CheckFolder = Pfadname;
                        }

                        if (System.IO.File.Exists(CheckFolder) == true)
                        {
                            if (CheckFolder == Pfadname)
                            {
                                Erfolg = true;
                            }
                        }
                        else
                        {
                            // CreateDirectory does nothing for directories that already exist, so
                            // repeating it for existing levels changes nothing.
                            System.IO.Directory.CreateDirectory(CheckFolder);
                            if (CheckFolder == Pfadname)
                            {
                                Erfolg = true;
                            }
                        }
                        Index = IndexOld;
                    } while (Erfolg == false);
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return Erfolg;
        }

        /// <summary>
        /// Returns the FolderHash of the named folder in ClientXML, or "" if it is not found. The
        /// search starts at the position saved by the previous call and saves the position after
        /// the match, so a folder before that position is not found.
        /// </summary>
        private String GetClientFolderHash(String Foldername)
        {
            String ClientFolderHash = "";

            bool NoMoreFolderEntries = false;
            int Index = IndexGetClientFolderHash;
            do
            {
                String KeyLabel = String.Format("Folder{0:0}", Index + 1);
                String XMLFoldername = ClientXML.GetStringValue(2, "Foldername", "Scanresult", KeyLabel, "", "", "");
                if (XMLFoldername.Length > 0)
                {
                    if (XMLFoldername == Foldername)
                    {
                        ClientFolderHash = ClientXML.GetStringValue(2, "FolderHash", "Scanresult", KeyLabel, "", "", "");
                        NoMoreFolderEntries = true;
                    }
                }
                else
                {
                    NoMoreFolderEntries = true;
                }
                Index = Index + 1;
            } while (NoMoreFolderEntries == false);
            IndexGetClientFolderHash = Index;

            return ClientFolderHash;
        }

        /// <summary>
        /// The same lookup in ServerXML. With StartFromBeginnig true it searches from Folder1;
        /// otherwise it resumes after the previous match.
        /// </summary>
        private String GetServerFolderHash(String Foldername, bool StartFromBeginnig)
        {
            String ServerFolderHash = "";
            bool NoMoreFolderEntries = false;
            int Index = IndexGetServerFolderHash;
            if (StartFromBeginnig == true)
            {
                Index = 0;
            }

            do
            {
                String KeyLabel = String.Format("Folder{0:0}", Index + 1);
                String XMLFoldername = ServerXML.GetStringValue(2, "Foldername", "Scanresult", KeyLabel, "", "", "");
                if (XMLFoldername.Length > 0)
                {
                    if (XMLFoldername == Foldername)
                    {
                        ServerFolderHash = ServerXML.GetStringValue(2, "FolderHash", "Scanresult", KeyLabel, "", "", "");
                        NoMoreFolderEntries = true;
                    }
                }
                else
                {
                    NoMoreFolderEntries = true;
                }
                Index = Index + 1;
            } while (NoMoreFolderEntries == false);
            IndexGetServerFolderHash = Index;

            return ServerFolderHash;
        }

        /// <summary>
        /// Only an explicit "false" in the matching folder's FolderWrite denies writing. A missing
        /// folder or value counts as writable.
        /// </summary>
        private bool CheckServerXMLFolderWrite(String Foldername)
        {
            bool Erfolg = true;

            bool NoMoreFolderEntries = false;
            int Index = 0;
            do
            {
                String KeyLabel = String.Format("Folder{0:0}", Index + 1);
                String XMLFoldername = ServerXML.GetStringValue(2, "Foldername", "Scanresult", KeyLabel, "", "", "");
                String FolderWritable = ServerXML.GetStringValue(2, "FolderWrite", "Scanresult", KeyLabel, "", "", "");
                if (XMLFoldername.Length > 0)
                {
                    if (XMLFoldername == Foldername)
                    {
                        if (FolderWritable == "false")
                        {
                            Erfolg = false;
                        }
                        NoMoreFolderEntries = true;
                    }
                }
                else
                {
                    NoMoreFolderEntries = true;
                }
                Index = Index + 1;
            } while (NoMoreFolderEntries == false);

            return Erfolg;
        }

        /// <summary>
        /// Replaces Server_&lt;project&gt;.xml with the downloaded temp/transfer.dat and checks
        /// that it parses. Returns false when no download is present, the move fails or parsing
        /// fails.
        /// </summary>
        private bool HandleReceivedServerXMLFile()
        {
            bool Erfolg = false;

            try
            {
                String TransferredServerXML = Konfiguration.OperationalData.StorageDirectoryConfig + String.Format("/Server_{0:s}.xml", Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname);
                String TempServerXML = Konfiguration.OperationalData.StorageDirectoryTemp + "/transfer.dat";
                if (System.IO.File.Exists(TempServerXML) == true)
                {
                    // The old server XML is removed first so the move can take its name.
                    if (System.IO.File.Exists(TransferredServerXML) == true)
                    {
                        System.IO.File.Delete(TransferredServerXML);
                    }

                    System.IO.File.Move(TempServerXML, TransferredServerXML);
                    if (System.IO.File.Exists(TempServerXML))
                    {
                        System.IO.File.Delete(TempServerXML);
                    }

                    if (XMLBuffer.ParseXML(TransferredServerXML, true) == true)
                    {
                        Erfolg = true;
                    }
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return Erfolg;
        }

        /// <summary>
        /// Logs a scan failure for the project. It notifies only the first time, until a successful
        /// ScanProjekt clears ErrorScanNotificationRaised.
        /// </summary>
        public void FehlerScan()
        {
            String LogOutputString = Konfiguration.OperationalData.Sprache.Error_ScanFailed + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname;
            LogOutput(LogOutputString, true);
            if (Konfiguration.OperationalData.Notification != null)
            {
                if (Konfiguration.OperationalData.ErrorScanNotificationRaised == false)
                {
                    Konfiguration.OperationalData.Notification.Notify(LogOutputString);
                    Konfiguration.OperationalData.ErrorScanNotificationRaised = true;
                }
            }
        }

        /// <summary>
        /// Logs a sync failure, worded either for no network or for a failed sync. It stays silent
        /// when the last login reported ParallelSync or NoMoreClients; SyncProject resets both at
        /// its start.
        /// </summary>
        public void FehlerSync(bool NoNetwork)
        {
            if ((!Konfiguration.KonfigData.Projekt[ProjektIndex].ParallelSync) && (!Konfiguration.KonfigData.Projekt[ProjektIndex].NoMoreClients))
            {
                String LogOutputString = "";
                if (NoNetwork == true)
                {
                    LogOutputString = Konfiguration.OperationalData.Sprache.Network_NoNetwork + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname;
                }
                else
                {
                    LogOutputString = Konfiguration.OperationalData.Sprache.Error_SyncFailed + ": " + Konfiguration.KonfigData.Projekt[ProjektIndex].Projektname;
                }
                LogOutput(LogOutputString, true);
            }
        }
    }
}
