using Android.Net;
using System.IO;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// A listing entry that carries only a name. FullName and Exists stay as the base class gives
    /// them.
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
