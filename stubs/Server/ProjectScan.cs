// Stand-in for the sync server's project scan: builds the Scanresult XML the app receives, with the
// FolderHash/TotalHash scheme of the app's own scan (CProjekt.ScanProjekt), so equal trees give equal hashes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SyncServerStub
{
    /// <summary>
    /// One scan of a project folder: every folder with at least one listed file becomes a FolderN entry
    /// (root first, then subfolders depth-first), files and sibling folders ordered by the MD5 hex of
    /// their name. 0-byte files and names starting with '~' are left out, as the app leaves them out.
    /// </summary>
    public class ProjectScan
    {
        public string Xml { get; private set; }
        public string TotalHash { get; private set; }

        private readonly string Root;
        private readonly XmlDocument Doc = new XmlDocument();
        private readonly StringBuilder TotalRaw = new StringBuilder();
        private int FolderIndex;

        private ProjectScan(string root)
        {
            Root = root;
        }

        public static ProjectScan Run(string root)
        {
            ProjectScan scan = new ProjectScan(root);
            scan.Build();
            return scan;
        }

        public static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>FILETIME (UTC, 100 ns since 1601) cut to whole seconds, as the app writes it.</summary>
        public static long FileTime(string path)
        {
            return File.GetLastWriteTimeUtc(path).ToFileTimeUtc() / 10000000 * 10000000;
        }

        private void Build()
        {
            Doc.AppendChild(Doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement rootNode = Doc.CreateElement("Scanresult");
            Doc.AppendChild(rootNode);
            if (Directory.Exists(Root))
            {
                ScanFolder(rootNode, Root, "RootFolder");
            }
            TotalHash = Md5(TotalRaw.ToString());
            Add(rootNode, "TotalHash", TotalHash);

            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter w = XmlWriter.Create(ms, settings))
                {
                    Doc.Save(w);
                }
                Xml = Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static string[] SortByMd5(string[] paths)
        {
            List<string> names = new List<string>();
            foreach (string p in paths)
            {
                names.Add(Path.GetFileName(p));
            }
            names.Sort((a, b) => string.CompareOrdinal(Md5(a), Md5(b)));
            return names.ToArray();
        }

        private void ScanFolder(XmlElement rootNode, string fullPath, string folderName)
        {
            StringBuilder folderRaw = new StringBuilder();
            XmlElement folderNode = null;
            int fileIndex = 0;
            foreach (string name in SortByMd5(Directory.GetFiles(fullPath)))
            {
                string file = Path.Combine(fullPath, name);
                if (name.StartsWith("~") || new FileInfo(file).Length == 0)
                {
                    continue;
                }
                if (folderNode == null)
                {
                    FolderIndex++;
                    folderNode = Doc.CreateElement("Folder" + FolderIndex);
                    rootNode.AppendChild(folderNode);
                    Add(folderNode, "Foldername", folderName);
                }
                long ft = FileTime(file);
                uint low = (uint)(ft & 0xffffffff);
                uint high = (uint)(ft >> 32);
                fileIndex++;
                XmlElement fileNode = Doc.CreateElement("File" + fileIndex);
                folderNode.AppendChild(fileNode);
                Add(fileNode, "Filename", name);
                Add(fileNode, "TimeLow", low.ToString());
                Add(fileNode, "TimeHigh", high.ToString());
                Add(fileNode, "Size", new FileInfo(file).Length.ToString());
                folderRaw.Append(folderName).Append(name).Append(low).Append(high);
            }
            if (folderNode != null)
            {
                string folderHash = Md5(folderRaw.ToString());
                Add(folderNode, "FolderHash", folderHash);
                TotalRaw.Append(folderHash);
            }
            foreach (string name in SortByMd5(Directory.GetDirectories(fullPath)))
            {
                string sub = folderName == "RootFolder" ? name : folderName + "/" + name;
                ScanFolder(rootNode, Path.Combine(fullPath, name), sub);
            }
        }

        private void Add(XmlElement parent, string name, string value)
        {
            XmlElement e = Doc.CreateElement(name);
            e.InnerText = value;
            parent.AppendChild(e);
        }
    }
}
