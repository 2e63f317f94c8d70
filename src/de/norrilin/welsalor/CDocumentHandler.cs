/*
 * Tracks which local project files have been copied out to the shared MediaStore Downloads
 * collection. Each record holds the full local path, the file name and the content URI, and the
 * records live in memory and in Documents.xml under the configured storage folder. Init must run
 * first: it sets the XML path and the Context that every resolver call needs, loads the records
 * and drops stale ones. Checkout copies a file out and records it. Checkin copies it back and
 * drops the record, and Delete drops the entry and the record without copying. Every successful
 * change rewrites the whole XML file from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android.OS;
using Android.Content;
using Android.Webkit;
using Android.Provider;
using Android.Database;
using Android.Net;
using EVBERA;

namespace de.norrilin.welsalor
{
    public class CDocumentHandler
    {
        /// <summary>
        /// XML access used both to read Documents.xml in Init and to rebuild it after every change;
        /// it holds the file opened by the last LoadFile or CreateNewFile call.
        /// </summary>
        private CXML DocumentXML;
        private string XMLFilename;
        /// <summary>
        /// In-memory copy of the records, in the same order as the File_n nodes written to XML.
        /// Lookups scan it with ElementAt by index and compare FullFilename.
        /// </summary>
        private LinkedList<DocumentData> DocumentList;
        /// <summary>
        /// Set only by Init; while it is null, no resolver call is made and
        /// GetFileAlreadyCheckedOut, Delete, Checkin and Checkout all return false.
        /// </summary>
        private Android.Content.Context AppContext;

        /// <summary>
        /// Value type, so LinkedList.Remove finds a record by comparing all three fields. Uri holds
        /// only the scheme-specific part of the content URI, and "content:" is put back in front
        /// before use.
        /// </summary>
        private struct DocumentData
        {
            public string FullFilename;
            public string FileName;
            public string Uri;
        }

        public CDocumentHandler()
        {
            DocumentXML = new CXML();
            DocumentList = new LinkedList<DocumentData>();
        }

        /// <summary>
        /// Reloads state from scratch, so calling it again discards the in-memory list and rereads
        /// the file. The XML is rewritten only if stale records were dropped, which keeps the file
        /// untouched on a clean start.
        /// </summary>
        public void Init(Android.Content.Context context)
        {
            XMLFilename = Konfiguration.OperationalData.StorageDirectoryConfig + "/Documents.xml";
            DocumentList.Clear();
            AppContext = context;

            int n = 0;
            bool bRead = true;
            bool bShouldCleanUp = false;
            bool bChanged = false;
            DocumentData Doc;
            string FullFilename;
            string Filename;
            string Uri;
            // If the file cannot be loaded, the list stays empty and nothing is written back.
            if (DocumentXML.LoadFile(XMLFilename))
            {
                string NodeString = "";
                // Reads File_1, File_2 and so on in order until a node lacks FullFilename or
                // Filename. A gap in the numbering therefore ends the read, and later nodes are
                // ignored. An empty Uri is accepted.
                do
                {
                    NodeString = String.Format("File_{0:0}", n + 1);
                    FullFilename = DocumentXML.GetStringValue(CXML.XMLLevel.eChild2, "FullFilename", "Documents", NodeString, "", "", "");
                    Filename = DocumentXML.GetStringValue(CXML.XMLLevel.eChild2, "Filename", "Documents", NodeString, "", "", "");
                    Uri = DocumentXML.GetStringValue(CXML.XMLLevel.eChild2, "Uri", "Documents", NodeString, "", "", "");
                    if ((FullFilename.Length > 0) && (Filename.Length > 0))
                    {
                        Doc = new DocumentData();
                        Doc.FullFilename = FullFilename;
                        Doc.FileName = Filename;
                        Doc.Uri = Uri;
                        DocumentList.AddLast(Doc);
                    }
                    else
                    {
                        bRead = false;
                    }
                    n++;
                } while (bRead);
            }

            // Cleanup files which are not more checked out
            if (DocumentList.Count > 0)
            {
                // Each pass scans from the start and removes at most one record whose MediaStore
                // entry is gone. Passes repeat until a full scan finds none, which avoids removing
                // from the list while walking it. Example: records A, B and C with A and C stale
                // take three passes: remove A, remove C, then one pass that finds nothing.
                do
                {
                    bShouldCleanUp = false;
                    n = 0;
                    if (DocumentList.Count > 0)
                    {
                        DocumentData TempDoc;
                        TempDoc = new DocumentData();
                        do
                        {
                            Doc = DocumentList.ElementAt(n);
                            // A record counts as stale when GetFileAlreadyCheckedOut returns
                            // false, which also happens for every record while AppContext is null.
                            if (GetFileAlreadyCheckedOut(Doc.FullFilename) == false)
                            {
                                TempDoc = Doc;
                                bShouldCleanUp = true;
                            }
                            n++;
                        } while ((n < DocumentList.Count) && (bShouldCleanUp == false));
                        if (bShouldCleanUp)
                        {
                            bChanged = true;
                            DocumentList.Remove(TempDoc);
                        }
                    }
                } while (bShouldCleanUp);
            }

            // Rewrite the file only if we had to make changes
            if (bChanged)
            {
                // CreateNewFile starts an empty document with root "Documents". The remaining
                // records are then numbered from 1 again, so removals leave no gaps for the next
                // Init to stop at.
                if (DocumentXML.CreateNewFile(XMLFilename, "Documents"))
                {
                    n = 0;
                    string NodeString = "";
                    if (DocumentList.Count > 0)
                    {
                        do
                        {
                            Doc = DocumentList.ElementAt(n);
                            NodeString = String.Format("File_{0:0}", n + 1);
                            // If InsertNode fails, that number gets no values, and the next Init
                            // stops reading there.
                            if (DocumentXML.InsertNode(CXML.XMLLevel.eChild2, NodeString, "Documents"))
                            {
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "FullFilename", Doc.FullFilename, "Documents", NodeString, "", "", "");
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Filename", Doc.FileName, "Documents", NodeString, "", "", "");
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Uri", Doc.Uri, "Documents", NodeString, "", "", "");
                            }
                            n++;
                        } while (n < DocumentList.Count);
                    }
                    DocumentXML.SaveFile();
                }
            }

        }

        /// <summary>
        /// True only when a record with this exact path exists and the resolver still reports a
        /// non-empty MIME type for its URI; that answer is taken as proof that the MediaStore entry
        /// still exists. With duplicate records for one path, any one of them that resolves is
        /// enough.
        /// </summary>
        public bool GetFileAlreadyCheckedOut(string FullFilename)
        {
            bool bAlreadyCheckedOut = false;

            if (DocumentList.Count > 0)
            {
                int n = 0;
                do
                {
                    DocumentData Doc = DocumentList.ElementAt(n);
                    if (Doc.FullFilename == FullFilename)
                    {
                        if (AppContext != null)
                        {
                            Android.Net.Uri DocumentUri = Android.Net.Uri.Parse(String.Format("content:{0:s}", Doc.Uri));
                            string MimeType = AppContext.ContentResolver.GetType(DocumentUri);
                            if ((MimeType != null) && (MimeType.Length > 0))
                            {
                                bAlreadyCheckedOut = true;
                            }
                        }
                    }
                    n++;
                } while (n < DocumentList.Count);

            }

            return bAlreadyCheckedOut;
        }

        /// <summary>
        /// Removes the MediaStore copy and then the record. This only works on Android 11 (API 30)
        /// and later; on older versions it returns false and changes nothing.
        /// </summary>
        public bool Delete(string FullFilename, string Filename)
        {
            bool bRet = false;

            Android.Net.Uri DocumentUri = null;
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                try
                {
                    int n = 0;
                    DocumentUri = null;
                    DocumentData Doc;
                    // If several records match, the URI of the last one is used. Exceptions from
                    // ElementAt or the resolver are absorbed by the catch below and leave the
                    // result false.
                    do
                    {
                        Doc = DocumentList.ElementAt(n);
                        if (Doc.FullFilename == FullFilename)
                        {
                            DocumentUri = Android.Net.Uri.Parse(String.Format("content:{0:s}", Doc.Uri));
                        }
                        n++;
                    } while (n < DocumentList.Count);

                    if ((DocumentUri != null) && (AppContext != null))
                    {
                        // The returned row count is not checked, so true means only that the
                        // delete call did not throw.
                        AppContext.ContentResolver.Delete(DocumentUri, null, null);
                        bRet = true;
                    }

                }
                catch (Exception ex)
                {
                    ex.ToString();
                }

            }

            // Any failure above leaves both the list and the XML file unchanged.
            if (bRet)
            {
                int n = 0;
                DocumentData Doc;
                DocumentData DeleteDoc;
                DeleteDoc = new DocumentData();
                bool bDelete = false;
                if (DocumentList.Count > 0)
                {
                    do
                    {
                        Doc = DocumentList.ElementAt(n);
                        if (Doc.FullFilename == FullFilename)
                        {
                            DeleteDoc = Doc;
                            bDelete = true;
                        }
                        n++;
                    } while (n < DocumentList.Count);
                    if (bDelete)
                    {
                        // Remove deletes the first node equal to the last matching record, so only
                        // one record is dropped per call.
                        DocumentList.Remove(DeleteDoc);
                    }
                }

                // The whole file is rebuilt from the list, as in Init, rather than patched.
                if (DocumentXML.CreateNewFile(XMLFilename, "Documents"))
                {
                    n = 0;
                    string NodeString = "";
                    if (DocumentList.Count > 0)
                    {
                        do
                        {
                            Doc = DocumentList.ElementAt(n);
                            NodeString = String.Format("File_{0:0}", n + 1);
                            if (DocumentXML.InsertNode(CXML.XMLLevel.eChild2, NodeString, "Documents"))
                            {
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "FullFilename", Doc.FullFilename, "Documents", NodeString, "", "", "");
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Filename", Doc.FileName, "Documents", NodeString, "", "", "");
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Uri", Doc.Uri, "Documents", NodeString, "", "", "");
                            }
                            n++;
                        } while (n < DocumentList.Count);
                    }
                    DocumentXML.SaveFile();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Copies the MediaStore copy back over the local file, then deletes the MediaStore entry
        /// and drops the record. Like Delete, it only runs on Android 11 (API 30) and later.
        /// </summary>
        public bool Checkin(string FullFilename, string Filename)
        {
            bool bRet = false;

            Android.Net.Uri DocumentUri = null;
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                try
                {
                    int n = 0;
                    DocumentUri = null;
                    DocumentData Doc;
                    do
                    {
                        Doc = DocumentList.ElementAt(n);
                        if (Doc.FullFilename == FullFilename)
                        {
                            DocumentUri = Android.Net.Uri.Parse(String.Format("content:{0:s}", Doc.Uri));
                        }
                        n++;
                    } while (n < DocumentList.Count);

                    if ((DocumentUri != null) && (AppContext != null))
                    {
                        using System.IO.Stream? InputStream = AppContext.ContentResolver.OpenInputStream(DocumentUri);
                        if (InputStream != null)
                        {
                            using System.IO.Stream? FileStream = System.IO.File.Open(FullFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                            if (FileStream != null)
                            {
                                BinaryWriter? OutputStream = new BinaryWriter(FileStream);
                                byte[] bydata = new byte[10 * 1024];
                                int readcount = 0;
                                if (OutputStream != null)
                                {
                                    do
                                    {
                                        // Copies in 10 KiB chunks until Read returns 0 at end of
                                        // stream. Only readcount bytes are written, so a short
                                        // last chunk is not padded.
                                        readcount = InputStream.Read(bydata, 0, 10 * 1024);
                                        if (readcount > 0)
                                        {
                                            OutputStream.Write(bydata, 0, readcount);
                                        }
                                    } while (readcount > 0);
                                    OutputStream.Close();
                                    OutputStream.DisposeAsync();
                                }
                                bRet = true;
                            }
                            InputStream.Close();
                        }
                    }

                    // Runs whether or not the copy above set bRet, as long as nothing threw
                    // earlier. An exception skips it, and the MediaStore entry stays in place.
                    if ((DocumentUri != null) && (AppContext != null))
                    {
                        AppContext.ContentResolver.Delete(DocumentUri, null, null);
                    }

                }
                catch (Exception ex)
                {
                    ex.ToString();
                }

            }

            if (bRet)
            {
                int n = 0;
                DocumentData Doc;
                DocumentData DeleteDoc;
                DeleteDoc = new DocumentData();
                bool bDelete = false;
                if (DocumentList.Count > 0)
                {
                    do
                    {
                        Doc = DocumentList.ElementAt(n);
                        if (Doc.FullFilename == FullFilename)
                        {
                            DeleteDoc = Doc;
                            bDelete = true;
                        }
                        n++;
                    } while (n < DocumentList.Count);
                    if (bDelete)
                    {
                        DocumentList.Remove(DeleteDoc);
                    }
                }

                if (DocumentXML.CreateNewFile(XMLFilename, "Documents"))
                {
                    n = 0;
                    string NodeString = "";
                    if (DocumentList.Count > 0)
                    {
                        do
                        {
                            Doc = DocumentList.ElementAt(n);
                            NodeString = String.Format("File_{0:0}", n + 1);
                            if (DocumentXML.InsertNode(CXML.XMLLevel.eChild2, NodeString, "Documents"))
                            {
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "FullFilename", Doc.FullFilename, "Documents", NodeString, "", "", "");
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Filename", Doc.FileName, "Documents", NodeString, "", "", "");
                                DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Uri", Doc.Uri, "Documents", NodeString, "", "", "");
                            }
                            n++;
                        } while (n < DocumentList.Count);
                    }
                    DocumentXML.SaveFile();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Copies a local file into MediaStore Downloads and records the new URI. Any earlier
        /// MediaStore copies recorded for the same path are deleted first, so checking out again
        /// replaces the copy rather than adding a second one.
        /// </summary>
        public bool Checkout(string FullFilename, string Filename)
        {
            bool bRet = false;

            Android.Net.Uri DocumentUri = null;
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                // This deletion runs outside the try block and happens before the new copy is
                // known to succeed.
                if (DocumentList.Count > 0)
                {
                    int n = 0;
                    do
                    {
                        DocumentData Doc = DocumentList.ElementAt(n);
                        if (Doc.FullFilename == FullFilename)
                        {
                            if (AppContext != null)
                            {
                                DocumentUri = Android.Net.Uri.Parse(String.Format("content:{0:s}", Doc.Uri));
                                AppContext.ContentResolver.Delete(DocumentUri, null, null);
                            }
                        }
                        n++;
                    } while (n < DocumentList.Count);

                }

                // The size written into the MediaStore row comes from the local file as it is at
                // checkout.
                long FileLength = 0;
                System.IO.FileInfo? fileInfo = new System.IO.FileInfo(FullFilename);
                if (fileInfo != null)
                    FileLength = fileInfo.Length;

                if (AppContext != null)
                {
                    ContentValues values = new ContentValues();
                    ContentResolver resolver = AppContext.ContentResolver;

                    values.Put(MediaStore.IMediaColumns.Title, Filename);
                    values.Put(MediaStore.IMediaColumns.Size, FileLength);
                    values.Put(MediaStore.IMediaColumns.DisplayName, Filename);
                    int ProjectRootPathLength = Konfiguration.OperationalData.StorageDirectoryProjects.Length;
                    // Takes the folder between the project root and the file name. Example: root
                    // "/p" (length 2) and file "/p/a/b.txt" with name "b.txt" give Substring(3,
                    // 10-3-6) = "a". A file directly in the root gives length 0, an empty folder.
                    string Path = FullFilename.Substring(ProjectRootPathLength + 1, Math.Max(0, (FullFilename.Length - (ProjectRootPathLength + 1)) - ((Filename.Length + 1))));
                    // The copy lands under Download/JASC/ followed by the project subfolder, so
                    // files with the same name from different folders stay apart.
                    values.Put(MediaStore.IMediaColumns.RelativePath, "Download/JASC/" + Path);


                    try
                    {
                        // Insert returns the content URI of the new row, and OpenOutputStream on
                        // that URI writes the file's bytes into it.
                        DocumentUri = resolver.Insert(MediaStore.Downloads.ExternalContentUri, values);
                        using System.IO.Stream? FileStream = System.IO.File.Open(FullFilename, System.IO.FileMode.Open);
                        if (FileStream != null)
                        {
                            System.IO.Stream? OutputStream = resolver.OpenOutputStream(DocumentUri);
                            if (OutputStream != null)
                            {
                                BinaryWriter? FileWriter = new BinaryWriter(OutputStream);
                                byte[] bydata = new byte[10 * 1024];
                                int readcount = 0;
                                if (FileWriter != null)
                                {
                                    do
                                    {
                                        readcount = FileStream.Read(bydata, 0, 10 * 1024);
                                        if (readcount > 0)
                                        {
                                            FileWriter.Write(bydata, 0, readcount);
                                        }
                                    } while (readcount > 0);
                                    FileWriter.Close();
                                    FileWriter.DisposeAsync();
                                }
                                bRet = true;
                            }
                            FileStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }
            }

            // On success the old record for this path is replaced by one that holds the new URI,
            // and the list order moves it to the end.
            if (bRet)
            {
                int n = 0;
                DocumentData Doc;
                DocumentData DeleteDoc;
                DeleteDoc = new DocumentData();

                bool bDelete = false;
                n = 0;
                if (DocumentList.Count > 0)
                {
                    do
                    {
                        Doc = DocumentList.ElementAt(n);
                        if (Doc.FullFilename == FullFilename)
                        {
                            DeleteDoc = Doc;
                            bDelete = true;
                        }
                        n++;
                    } while (n < DocumentList.Count);
                    if (bDelete)
                    {
                        DocumentList.Remove(DeleteDoc);
                    }
                }

                DocumentData NewDoc;
                NewDoc = new DocumentData();
                NewDoc.FullFilename = FullFilename;
                NewDoc.FileName = Filename;
                // Only the scheme-specific part is stored, so that GetFileAlreadyCheckedOut,
                // Delete and Checkin can put "content:" back in front.
                if (DocumentUri != null)
                    NewDoc.Uri = DocumentUri.SchemeSpecificPart;
                else
                    NewDoc.Uri = "";
                DocumentList.AddLast(NewDoc);



                if (DocumentXML.CreateNewFile(XMLFilename, "Documents"))
                {
                    n = 0;
                    string NodeString = "";
                    // No empty check is needed, because the list holds at least the record added
                    // just above.
                    do
                    {
                        Doc = DocumentList.ElementAt(n);
                        NodeString = String.Format("File_{0:0}", n + 1);
                        if (DocumentXML.InsertNode(CXML.XMLLevel.eChild2, NodeString, "Documents"))
                        {
                            DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "FullFilename", Doc.FullFilename, "Documents", NodeString, "", "", "");
                            DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Filename", Doc.FileName, "Documents", NodeString, "", "", "");
                            DocumentXML.InsertStringValue(CXML.XMLLevel.eChild2, "Uri", Doc.Uri, "Documents", NodeString, "", "", "");
                        }
                        n++;
                    } while (n < DocumentList.Count);
                    DocumentXML.SaveFile();
                }
            }

            return bRet;
        }



    }
}
