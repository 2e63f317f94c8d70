/*
 * Small extension helpers. One fetches the layout inflater from any Android Context. The others
 * classify a FileSystemInfo as directory, file or visible entry from its attribute flags. A null
 * or nonexistent entry answers false to all three checks, so it counts as neither a file nor a
 * directory and as not visible.
 */
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Provider.DocumentsContract;
using static Java.Net.Proxy;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Enthält alle allgemein Verwendeten Helperfunktionen
    /// </summary>
    public static class Helpers
    {
        public static LayoutInflater GetLayoutInflater(this Context context)
        {
            // The system service is returned as a Java object, so JavaCast is needed to use it as
            // a LayoutInflater.
            return context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
        }

        /// <summary>
        /// Gibt zurück ob es sich bei FileSystemInfo um ein Verzeichnis handelt
        /// </summary>
        public static bool IsDirectory(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists) return false;
            return (fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }

        /// <summary>
        /// Gibt zurück ob es sich bei FileSystemInfo um eine Datei handelt
        /// </summary>
        public static bool IsFile(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists) return false;
            // A file here means any existing entry without the Directory flag.
            return !IsDirectory(fsi);
        }

        /// <summary>
        /// Gibt zurück ob es sich bei FileSystemInfo um eine im Explorer sichtbare Datei/Ordner handelt
        /// </summary>
        public static bool IsVisible(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists) return false;
            // Visibility only checks the Hidden attribute; a name starting with a dot is not
            // treated specially here.
            return (fsi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden;
        }
    }
}
