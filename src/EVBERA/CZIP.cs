/*
 * Copies files into and out of ZIP archives using the Java zip stream classes. Unzip walks an
 * archive's entries in order and writes the first non-empty entry with a matching name to a target
 * file. ZipFile builds a new archive holding one entry copied from a source file. Both methods
 * copy in 1024-byte chunks, return false on any exception, and count success only when at least
 * one byte was copied.
 */
using System;
using System.IO;

using Java.Util.Zip;

namespace EVBERA
{
    public class CZIP

    {
        public CZIP()
        {
        }

        /// <summary>
        /// Extracts the entry named FilenameToExtract into TargetFile, creating or overwriting it,
        /// and reports the byte count in TargetFileSize. The entry name must match exactly,
        /// including any folder prefix inside the archive. TargetFileSize is reset to 0 first, so
        /// it stays 0 when nothing is found or an error occurs.
        /// </summary>
        public bool Unzip(
            string ZIPFile, 
            string FilenameToExtract,
            string TargetFile,
            ref int TargetFileSize)
        {   bool Res    = false;

            try
            {
                // *** Java code: ***
                Stream  ZipFileStream  = File.OpenRead(ZIPFile);

                if (ZipFileStream != null)
                {
                    ZipInputStream ZIPStream = new ZipInputStream(ZipFileStream);

                    if (ZIPStream != null)
                    {
                        ZipEntry                        ZIPEntry;

                        byte[]                  Buffer          = new byte[1024];
                        int                     Count           = 0;
                        int                     TotalBytes       = 0;

                        TargetFileSize          = 0;

                        try
                        {   // *** Loop while there are still items in the ZIP file ***
                            // Res is part of the loop condition, so scanning stops after the first
                            // successful extraction; later entries with the same name are ignored.
                            while  (((ZIPEntry = ZIPStream.NextEntry) != null) && (Res == false))
                            {   
                                // *** Found the file to be extracted, extract it ***
                                if (ZIPEntry.Name == FilenameToExtract)
                                {   using FileStream FOutputStream    = File.Open(TargetFile, FileMode.Create, FileAccess.Write);

                                    if (FOutputStream != null)
                                    {
                                        // ZipInputStream follows the Java read convention: it
                                        // returns -1 at the end of the current entry, not 0.
                                        while ((Count = ZIPStream.Read(Buffer)) != -1)
                                        {
                                            FOutputStream.Write(Buffer, 0, Count);
                                            TotalBytes  += Count;
                                        }

                                        FOutputStream.Close();

                                        // An entry with no data still creates an empty TargetFile
                                        // but leaves Res false, so the scan continues to later
                                        // entries.
                                        if (TotalBytes > 0)
                                        {   TargetFileSize = TotalBytes;
                                            Res            = true;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {   ZIPStream.Close();
                            // The zip stream is closed before the underlying file stream.
                            ZipFileStream.Close();
                        }
                    }
                }
            }
            catch(Exception ex)
            {   if (ex != null)
                    ex.ToString();
            }
 
            return Res;
        }
        
        /// <summary>
        /// Creates ZIPFile, overwriting any existing file, with a single entry named FilenameInZIP
        /// that holds the whole content of SourceFile. An empty source still produces an archive
        /// but returns false, because success requires at least one byte copied.
        /// </summary>
        public bool ZipFile(string SourceFile, string ZIPFile, string FilenameInZIP)
        {   bool    Res         = false;
            int     Readbytes   = 0;
            byte[]  Buffer      = new byte[1024];

            bool    EOF         = false;
            int     TotalBytes  = 0;

            try
            {
                FileStream  ZipFileStream    = File.Open(ZIPFile, FileMode.Create, FileAccess.Write);

                if (ZipFileStream != null)
                {   
                    try
                    {
                        // ZipOutputStream writes the central directory only when it is closed, so
                        // ZipOS.Close has to run before ZipFileStream.Close or the archive is
                        // incomplete.
                        ZipOutputStream         ZipOS       = new ZipOutputStream(ZipFileStream);

                        if (ZipOS != null)
                        {   // *** Create ZIP entry ***
                            ZipEntry    Entry       = new ZipEntry(FilenameInZIP);

                            if (Entry != null)
                            {
                                ZipOS.PutNextEntry(Entry);
                              
                                using Stream  InputStream = File.OpenRead(SourceFile);

                                if (InputStream != null)
                                {
                                    // Reads until Read returns 0, which .NET streams use to signal
                                    // end of file.
                                    do
                                    {   Readbytes       = InputStream.Read(Buffer, 0, 1024);

                                        if (Readbytes > 0)
                                        {   ZipOS.Write(Buffer, 0, Readbytes);
                                            TotalBytes  += Readbytes; 
                                        }
                                        else
                                            EOF         = true;
                                    }
                                    while (EOF == false);

                                    // *** Any issues? ***
                                    if (TotalBytes > 0)
                                        Res             = true;

                                    InputStream.Close();
                                }

                                // CloseEntry finishes the entry's data before Close writes the
                                // archive's central directory.
                                ZipOS.CloseEntry();   
                                ZipOS.Close();
                            }
                        }
                    }
                    catch(Exception ex)
                    {   if (ex != null)
                            ex.Message.ToString();
                        // The inner catch forces false but still lets ZipFileStream.Close run
                        // below.
                        Res = false;
                    }

                    ZipFileStream.Close();
                }
            }
            catch(Exception ex)
            {   if (ex != null)
                    ex.ToString();
            }

            return Res;
        }
    }
}
