// Tests of the helpers for encryption, hashing and XML (CAES, CMD5, EVBERA.CXML) on plain files.
using System;
using System.IO;
using EVBERA;
using Xunit;

namespace Welsalor.Tests
{
    /// <summary>
    /// Exercises the file helpers directly, without any device. Each test writes its input into a
    /// fresh temporary folder, which Dispose deletes, then calls one helper and checks the
    /// resulting file or value. Encryption is checked as a round trip through two files with one
    /// key, and hashing is checked on a file that is held open. XML is checked on a value that is
    /// saved, reloaded and set again, and on recovery from a leftover temporary file.
    /// </summary>
    public class HelperTests : IDisposable
    {
        readonly string Dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(Dir, true);

        [Fact]
        public void EncryptFileThenDecryptFileGivesTheFileBack()
        {
            byte[] key = new byte[16];
            File.WriteAllText(Path.Combine(Dir, "plain.txt"), "Hello, file!");
            CAES aes = new CAES();
            // "Hello, file!" is 12 bytes, less than one 16-byte AES block, so under NoPadding the
            // round trip also checks that the exact length comes back.
            aes.Init("AES/ECB/NoPadding");
            aes.EncryptFile(Path.Combine(Dir, "plain.txt"), Path.Combine(Dir, "crypt.bin"), key);
            aes.DecryptFile(Path.Combine(Dir, "crypt.bin"), Path.Combine(Dir, "back.txt"), key);
            Assert.Equal("Hello, file!", File.ReadAllText(Path.Combine(Dir, "back.txt")));
        }

        [Fact]
        public void GenerateFileHashReadsAFileThatIsOpenForReading()
        {
            string file = Path.Combine(Dir, "abc.txt");
            File.WriteAllText(file, "abc");
            // A second read handle stays open while hashing, so GenerateFileHash must open the
            // file in a mode that can share it with a reader.
            using (File.OpenRead(file))
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", new CMD5().GenerateFileHash(file));
        }

        [Fact]
        public void InsertStringValueSetsAnElementReloadedEmpty()
        {
            string file = Path.Combine(Dir, "doc.xml");
            CXML xml = new CXML();
            xml.CreateNewFile(file, "Documents");
            xml.InsertNode(2, "File_1", "Documents");
            xml.InsertStringValue(2, "Uri", "", "Documents", "File_1");
            xml.SaveFile();
            xml.LoadFile(file);

            Assert.True(xml.InsertStringValue(2, "Uri", "content://x", "Documents", "File_1"));
            Assert.Equal("content://x", xml.GetStringValue(2, "Uri", "Documents", "File_1"));
        }

        [Fact]
        public void ParseXMLPutsBackTheOriginalLeftByAFailedRun()
        {
            string file = Path.Combine(Dir, "Server.xml");
            // Only the .tmp file exists; the target file itself is missing.
            File.WriteAllText(file + ".tmp", "<R>a\\b</R>");

            Assert.True(new CXML().ParseXML(file, true));
            // The backslash in the content comes back as a forward slash, and the temporary file
            // is gone afterwards.
            Assert.Equal("<R>a/b</R>", File.ReadAllText(file));
            Assert.False(File.Exists(file + ".tmp"));
        }
    }
}
