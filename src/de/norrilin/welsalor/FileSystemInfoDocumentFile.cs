using Android.Net;
using System.IO;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// A listing entry that carries only a name. FullName stays as the base class gives it, and
    /// Exists is false, as there is no path to look at.
    /// </summary>
    public class FileSystemInfoDocumentFile: FileSystemInfo
    {
        private string FileName;
        public override string Name {
            get
            {
                return FileName;
            }
        }

        public override bool Exists
        {
            get
            {
                return false;
            }
        }

        public FileSystemInfoDocumentFile(string Name)
        {
            FileName = Name;
        }

        public bool IsFile()
        {
            return true;
        }

        public bool IsDirectory()
        {
            return false;
        }

        public override void Delete()
        {

        }

    }
}
