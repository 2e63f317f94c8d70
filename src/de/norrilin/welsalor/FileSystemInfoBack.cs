/*
 * Stands for the ".." entry of a folder listing. SetCurrentDir must be called first, because it
 * sets FullName to the parent path and decides whether going up is allowed. Going up is not
 * allowed while the current folder is the root given to the constructor. Exists and Attributes
 * then report that decision.
 */
using System;

using System.IO;

namespace de.norrilin.welsalor
{
    public class FileSystemInfoBack: FileSystemInfo
    {
        private string RootFolder;
        private string Path;
        private bool BasefolderAllowed;
        public override string Name
        {
            get
            {
                return "..";
            }
        }

        public override string FullName 
        {
            get
            { 
                return this.Path;
            }
        }

        public override bool Exists
        {
            get
            {
                return this.BasefolderAllowed;
            }
        }

        public FileAttributes Attributes
        {
            get
            {
                if (this.BasefolderAllowed)
                    return FileAttributes.Directory;
                else
                    return FileAttributes.Hidden;
            }
        }

        public FileSystemInfoBack(string folder)
        {
            this.RootFolder = folder;
            this.BasefolderAllowed = false;
        }

        public bool IsFile()
        {
            return false;
        }

        public bool IsDirectory()
        {
            return true;
        }

        /// <summary>
        /// Folder must contain "/", or Substring(0, -1) throws. Example: with the root "/d/p/",
        /// calling this with "/d/p/s" gives Path "/d/p" and allows going up, while "/d/p" matches
        /// the root once "/" is added and blocks it.
        /// </summary>
        public void SetCurrentDir(string Folder)
        {
            int pos = Folder.LastIndexOf("/");
            this.Path = Folder.Substring(0, pos);
            if ((Folder == this.RootFolder) || (Folder + "/" == this.RootFolder))
            {
                this.BasefolderAllowed = false;
            }
            else
            {
                this.BasefolderAllowed = true;
            }
        }

        public FileSystemInfo GetBaseDir() 
        {
            return this;
        }

        public override void Delete()
        {

        }

    }
}
