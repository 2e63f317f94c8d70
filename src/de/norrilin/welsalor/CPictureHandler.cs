/*
 * Keeps a list of local project files that have been copied into the shared Downloads collection
 * through MediaStore, and mirrors that list to Pictures.xml in the config folder. Each entry holds
 * the local full path, the file name and the scheme-specific part of its content URI. Init must
 * run first: it sets the Context, reads the nodes File_1, File_2 and onward until one is
 * incomplete, drops entries whose URI no longer resolves, and rewrites the XML if any were
 * dropped. Provide and Delete act only from API R (Android 11) onward. After a successful store
 * call, each of them updates the list and rewrites the whole XML with nodes numbered from File_1
 * in list order.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using static de.norrilin.welsalor.Konfiguration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVBERA;

namespace de.norrilin.welsalor
{

    public class CPictureHandler
    {

        /// <summary>
        /// One list entry. Uri lacks the "content:" scheme, which each lookup adds back before
        /// parsing.
        /// </summary>
        struct DocumentData
        {
            public string FullFilename;
            public string FileName;
            public string Uri;
        };

        /// <summary>
        /// XML helper used both for the load and for each full rewrite of the file.
        /// </summary>
        private CXML DocumentXML;
        private string XMLFilename;
        /// <summary>
        /// Order matters here: it sets the File_n numbers written on the next rewrite and the
        /// indices that GetFullFilename takes.
        /// </summary>
        private LinkedList<DocumentData> DocumentList;
        private Context AppContext;

        public CPictureHandler()
        {
            DocumentXML = new CXML();
            DocumentList = new LinkedList<DocumentData>();
        }

        public void Init(Context context)
        {

            XMLFilename = OperationalData.StorageDirectoryConfig + "/Pictures.xml";
            DocumentList.Clear();
            // AppContext is set before the check below because GetFileAlreadyProvided returns
            // false without it, which would drop every entry.
            AppContext = context;

            // Liste parsen
            int i = 0;
            bool OK = true;
            if (DocumentXML.LoadFile(XMLFilename))
            {
                string NodeName = "";
                do
                {

                    // Nodes are read as File_1, File_2 and so on under Documents. The first node
                    // without FullFilename or Filename ends the read, so if File_1 and File_2 are
                    // complete and File_3 is absent, two entries load; Uri may be empty.
                    NodeName = string.Format("File_{0:0}", i + 1);
                    string templateFullFilename = DocumentXML.GetStringValue( 2, "FullFilename", "Documents", NodeName, "", "", "");
                    string templateFilename = DocumentXML.GetStringValue( 2, "Filename", "Documents", NodeName, "", "", "");
                    string templateUri = DocumentXML.GetStringValue( 2, "Uri", "Documents", NodeName, "", "", "");
                    if (templateFullFilename.Length > 0 && templateFilename.Length > 0)
                    {
                        DocumentData templateStruct;
                        templateStruct.FullFilename = templateFullFilename;
                        templateStruct.FileName = templateFilename;
                        templateStruct.Uri = templateUri;
                        DocumentList.AddLast(templateStruct);
                    }
                    else
                    {
                        OK = false;
                    }
                    i++;
                }
                while (OK);
            }

            // prüfen ob die Dateien auch noch existieren, sonst aus der Liste entfernen (wurden aus Android vielleicht gelöscht, 
            // ohne dass die App das herausgefunden hat ob das so ist)
            bool Changed = false;
            if (DocumentList.Count > 0)
            {
                DocumentData templateData = new DocumentData();
                DocumentData templateDataLoe = new DocumentData();
                bool FOUND = false;
                // Each pass scans from the start and removes only the first entry whose URI no
                // longer resolves. Passes repeat until one finds nothing, so three stale entries
                // take four passes, and an emptied list ends the loop.
                do
                {
                    FOUND = false;
                    i = 0;
                    if (DocumentList.Count > 0)
                    {
                        do
                        {
                            templateData = DocumentList.ElementAt(i);
                            if ( ! GetFileAlreadyProvided( templateData.FullFilename ) )
                            {
                                templateDataLoe = templateData;
                                FOUND = true;
                            }
                            i++;
                        }
                        while (i < DocumentList.Count && !FOUND);

                        if (FOUND)
                        {
                            Changed = true;
                            // LinkedList.Remove deletes the first node whose fields all equal the
                            // struct that was found.
                            DocumentList.Remove(templateDataLoe);
                        }
                    }
                }
                while (FOUND);
            }

            // Only a changed list is written back. Nodes are renumbered from File_1, so dropping
            // File_2 of three turns the old File_3 into File_2.
            if (Changed)
            {
                if (DocumentXML.CreateNewFile(XMLFilename, "Documents"))
                {
                    i = 0;
                    string NodeName = "";
                    if (DocumentList.Count > 0)
                    {
                        do
                        {
                            DocumentData templateData = DocumentList.ElementAt(i);
                            NodeName = string.Format("File_{0:0}", i + 1);
                            if (DocumentXML.InsertNode(2, NodeName, "Documents", "", "", "", ""))
                            {
                                DocumentXML.InsertStringValue(2, "FullFilename", templateData.FullFilename, "Documents", NodeName, "", "", "");
                                DocumentXML.InsertStringValue(2, "Filename", templateData.FileName, "Documents", NodeName, "", "", "");
                                DocumentXML.InsertStringValue(2, "Uri", templateData.Uri, "Documents", NodeName, "", "", "");
                            }
                            i++;
                        }
                        while (i < DocumentList.Count);
                    }
                    DocumentXML.SaveFile();
                }
            }
        }

        public int GetCount()
        {
            return DocumentList.Count;
        }

        /// <summary>
        /// Indices follow list order, which after Init matches File_n minus one; an index at or
        /// beyond Count returns an empty string.
        /// </summary>
        public string GetFullFilename(int Index)
        {
            string FullFilename = "";
            if (Index < DocumentList.Count)
            {
                DocumentData templateData = DocumentList.ElementAt(Index);
                FullFilename = templateData.FullFilename;
            }
            return FullFilename;
        }

        /// <summary>
        /// Returns true when an entry with exactly this path has a content URI for which the
        /// resolver reports a non-empty MIME type. A missing Context, an empty list or no match
        /// gives false. The whole list is scanned, so one resolving duplicate is enough.
        /// </summary>
        public bool GetFileAlreadyProvided(string FullFilename)
        {

            bool OK = false;
            if (DocumentList.Count > 0)
            {
                int i = 0;
                do
                {
                    DocumentData templateData = DocumentList.ElementAt(i);
                    if (templateData.FullFilename == FullFilename)
                    {
                        if (AppContext != null)
                        {
                            var UriFull = Android.Net.Uri.Parse(string.Format("content:{0:s}", templateData.Uri));
                            var UriType = AppContext.ContentResolver.GetType(UriFull);
                            if ( UriType != null && UriType.Length > 0 )
                            {
                                OK = true;
                            }
                        }
                        
                    }
                    i++;
                }
                while (i < DocumentList.Count);
            }
            return OK;
        }

        /// <summary>
        /// Deletes the stored MediaStore item for a path and then its list entry. Below API R
        /// nothing is done and false is returned.
        /// </summary>
        public bool Delete(string FullFilename, string Filename)
        {

            bool OK = false;
            Android.Net.Uri DocumentUri = null;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                try
                {
                    // URI holen
                    int i = 0;
                    DocumentUri = null;
                    DocumentData templateData;
                    do
                    {
                        // No loop exit on a match, so the last entry with this path supplies the
                        // URI.
                        templateData = DocumentList.ElementAt(i);
                        if (templateData.FullFilename == FullFilename)
                        {
                            DocumentUri = Android.Net.Uri.Parse(string.Format("content:{0:s}", templateData.Uri));
                        }
                        i++;
                    }
                    while (i < DocumentList.Count);

                    if (DocumentUri != null)
                    {

                        if (AppContext != null)
                        {
                            // Datei löschen
                            AppContext.ContentResolver.Delete(DocumentUri, null, null);
                            // OK is set once the resolver call returns without an exception.
                            OK = true;
                        }

                    }
                 }
                catch (Exception exc)
                {
                    exc.ToString();
                }
            }

            // The entry is dropped and the XML rewritten only on success, so a failed delete keeps
            // the record for later.
            if (OK)
            {
                // Zugehörigen Listeneintrag löschen
                int i = 0;
                DocumentData templateData, templateDataLoe;
                templateDataLoe = new DocumentData();
                bool FOUND = false;
                if (DocumentList.Count > 0)
                {
                    do
                    {
                        templateData = DocumentList.ElementAt(i);
                        if (templateData.FullFilename == FullFilename)
                        {
                            templateDataLoe = templateData;
                            FOUND = true;
                        }
                        i++;
                    }
                    while (i < DocumentList.Count);
                    if (FOUND)
                    {
                        DocumentList.Remove(templateDataLoe);
                    }
                }

                // XML neu anlegen
                if (DocumentXML.CreateNewFile(XMLFilename, "Documents"))
                {
                    // The XML is rebuilt from the remaining list, renumbered from File_1; an empty
                    // list writes no File nodes.
                    i = 0;
                    string NodeName = "";
                    if (DocumentList.Count > 0)
                    {
                        do
                        {
                            templateData = DocumentList.ElementAt(i);
                            NodeName = string.Format("File_{0:0}", i + 1);
                            if (DocumentXML.InsertNode(2, NodeName, "Documents", "", "", "", ""))
                            {
                                DocumentXML.InsertStringValue(2, "FullFilename", templateData.FullFilename, "Documents", NodeName, "", "", "");
                                DocumentXML.InsertStringValue(2, "Filename", templateData.FileName, "Documents", NodeName, "", "", "");
                                DocumentXML.InsertStringValue(2, "Uri", templateData.Uri, "Documents", NodeName, "", "", "");
                            }
                            i++;
                        }
                        while (i < DocumentList.Count);
                    }
                    DocumentXML.SaveFile();
                }
            }

            return OK;
        }

        /// <summary>
        /// Copies a local project file into MediaStore Downloads under Download/JASC/ plus its
        /// folder path below the projects directory, then records the new URI. It returns false
        /// below API R, without a Context, or when the copy throws.
        /// </summary>
        public bool Provide(string FullFilename, string Filename)
        {

            bool OK = false;
            Android.Net.Uri DocumentUri = null;

            // HACK
            // Falls schon vorhanden, Datei erst löschen 
            // (hat sich in den Tests gezeigt, dass man nur 20 Dateien gleichen Namens anlegen kann 
            // und dann der Android-Provider die Dateien mit Suffix _unknown anlegt, damit dann
            // aber wieder eine Fehlermeldung kommt, ein Verlust der Dateirendition)
            // Android Source parsen: https://cs.android.com/android/platform/superproject/+/android-8.1.0_r1:packages/providers/DownloadProvider/src/com/android/providers/downloads/DownloadProvider.java;l=2022?q=unknown_filename&ss=android%2Fplatform%2Fsuperproject

            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                // Every earlier item stored for this path is deleted before the new insert.
                if (DocumentList.Count > 0)
                {
                    int i = 0;
                    DocumentData templateData;
                    do
                    {
                        templateData = DocumentList.ElementAt(i);
                        if (templateData.FullFilename == FullFilename)
                        {

                            if (AppContext != null)
                            {
                                var UriFull = Android.Net.Uri.Parse(string.Format("content:{0:s}", templateData.Uri));
                                // Datei löschen
                                AppContext.ContentResolver.Delete(UriFull, null, null);
                            }
                        }
                        i++;
                    }
                    while (i < DocumentList.Count);
                }

                long templateLength = 0;
                FileInfo fileInfo = new FileInfo(FullFilename);
                if ( fileInfo != null )
                {
                    // The Size column receives the local file's length in bytes.
                    templateLength = fileInfo.Length;

                }

                if (AppContext != null)
                {

                    ContentValues values = new ContentValues();

                    ContentResolver contentResolver = AppContext.ContentResolver;
                    values.Put(MediaStore.IMediaColumns.Title, Filename);
                    values.Put(MediaStore.IMediaColumns.Size, templateLength);
                    values.Put(MediaStore.IMediaColumns.DisplayName, Filename);

                    int LenVorne = OperationalData.StorageDirectoryProjects.Length;
                    // ShortFilename is the folder part between the projects directory and the file
                    // name. With the projects directory /p (2 chars), the full path /p/A/B/x.pdf
                    // (12 chars) and the name x.pdf (5 chars), Substring(3, 12 - 3 - 6) gives A/B,
                    // so the item lands in Download/JASC/A/B.
                    string ShortFilename = FullFilename.Substring(LenVorne + 1, FullFilename.Length - (LenVorne + 1) - (Filename.Length + 1));
                    values.Put(MediaStore.IMediaColumns.RelativePath, "Download/JASC/" + ShortFilename);

                    try
                    {

                        // Insert creates the Downloads row and returns its URI, which the output
                        // stream below writes to and which is later stored in the list.
                        DocumentUri = contentResolver.Insert(MediaStore.Downloads.ExternalContentUri, values);

                        using Stream readStream = System.IO.File.Open(FullFilename, FileMode.Open);
                        if (readStream != null)
                        {
                            using Stream writeStream = contentResolver.OpenOutputStream(DocumentUri);

                            if (writeStream != null)
                            {
                                BinaryWriter bw = new BinaryWriter(writeStream);
                                // The file is copied in 10240-byte chunks until Read returns 0,
                                // and each write uses only the bytes actually read.
                                byte[] buffer = new byte[10 * 1024];
                                int readcount = 0;
                                if (bw != null)
                                {
                                    do
                                    {
                                        readcount = readStream.Read(buffer, 0, 10 * 1024);

                                        if (readcount > 0)
                                        {
                                            bw.Write(buffer, 0, readcount);
                                        }

                                    }
                                    while (readcount > 0);

                                    bw.Close();
                                    bw.DisposeAsync();
                                }
                                // OK is set once the output stream has opened and the copy loop
                                // has ended; an exception anywhere earlier leaves it false.
                                OK = true;
                            }

                            readStream.Close();
                        }
                    }
                    catch (Exception exc)
                    {
                        exc.ToString();
                    }
                }
            }

            if (OK)
            {
                // Zugehörigen Listeneintrag löschen
                int i = 0;
                // The last entry for this path is removed and a new one is appended, so the path
                // moves to the end of the list and gets the highest File_n number.
                DocumentData templateData, templateDataLoe;
                templateDataLoe = new DocumentData();
                bool FOUND = false;
                i = 0;
                if (DocumentList.Count > 0)
                {
                    do
                    {
                        templateData = DocumentList.ElementAt(i);
                        if (templateData.FullFilename == FullFilename)
                        {
                            templateDataLoe = templateData;
                            FOUND = true;
                        }
                        i++;
                    }
                    while (i < DocumentList.Count);
                    if (FOUND)
                    {
                        DocumentList.Remove(templateDataLoe);
                    }
                }

                // Neuen Listeneintrag anlegen und XML neu schreiben
                DocumentData listData;
                listData.FullFilename = FullFilename;
                listData.FileName = Filename;
                if (DocumentUri != null)
                {
                    // Wir verwenden nur den 2. Teil des URI (content://media/external/file/85939)
                    listData.Uri = DocumentUri.SchemeSpecificPart;
                }
                else
                {
                    listData.Uri = "";
                }
                DocumentList.AddLast(listData);

                if (DocumentXML.CreateNewFile(XMLFilename, "Documents"))
                {
                    i = 0;
                    string NodeName = "";
                    // No count check comes before this loop because the entry just appended leaves
                    // at least one item.
                    do
                    {
                        templateData = DocumentList.ElementAt(i);
                        NodeName = string.Format("File_{0:0}", i + 1);
                        if (DocumentXML.InsertNode(2, NodeName, "Documents", "", "", "", ""))
                        {
                            DocumentXML.InsertStringValue(2, "FullFilename", templateData.FullFilename, "Documents", NodeName, "", "", "");
                            DocumentXML.InsertStringValue(2, "Filename", templateData.FileName, "Documents", NodeName, "", "", "");
                            DocumentXML.InsertStringValue(2, "Uri", templateData.Uri, "Documents", NodeName, "", "", "");
                        }
                        i++;
                    }
                    while (i < DocumentList.Count);

                    DocumentXML.SaveFile();
                }
            }

            return OK;
        }

    }

}
