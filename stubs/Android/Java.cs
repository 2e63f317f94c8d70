// Stand-in for the Java bindings of Mono.Android (Java.Lang, Java.IO, Java.Util, Java.Util.Zip,
// Java.Text, Java.Net, Java.Security) and Javax.Crypto. The work is handed on to .NET:
// Cipher "AES/ECB/NoPadding" to System.Security.Cryptography.Aes, Zip streams to
// System.IO.Compression, SimpleDateFormat to .NET date formatting.
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object.</summary>
    public class Object : Android.Runtime.IJavaObject, System.IDisposable
    {
        public Object() { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class IllegalStateException : System.InvalidOperationException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    /// <summary>A path on the phone's storage.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        /// <summary>
        /// Path returns the full path that GetFullPath produced in the constructor, unlike Java,
        /// whose getPath returns the path exactly as it was given.
        /// </summary>
        public string Path => AbsolutePath;
        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Util
{
    /// <summary>A point in time, milliseconds since the epoch.</summary>
    public class Date : Java.Lang.Object
    {
        public Date(long milliseconds) { Time = milliseconds; }
        public long Time { get; }
    }

    /// <summary>A locale written as Java writes it: language_COUNTRY.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        readonly string language, country;
        public Locale(string language, string country) { this.language = language; this.country = country; }
        public string Language => language;
        public string Country => country;
        public static Locale ForName(string name)
        {
            string[] parts = (name ?? "").Replace('-', '_').Split('_');
            return new Locale(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1].ToUpperInvariant() : "");
        }
        public override string ToString() => country.Length > 0 ? language + "_" + country : language;
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>Java enum class TimeUnit.</summary>
    public sealed class TimeUnit : Java.Lang.Object
    {
        TimeUnit(long millis) { Millis = millis; }
        internal long Millis { get; }
        public static TimeUnit Milliseconds { get; } = new TimeUnit(1);
        public static TimeUnit Seconds { get; } = new TimeUnit(1000);
        public static TimeUnit Minutes { get; } = new TimeUnit(60000);
        public static TimeUnit Hours { get; } = new TimeUnit(3600000);
        /// <summary>
        /// The product is unchecked and can wrap around on overflow, unlike Java's toMillis, which
        /// saturates at Long.MAX_VALUE or Long.MIN_VALUE.
        /// </summary>
        public long ToMillis(long duration) => duration * Millis;
    }
}

namespace Java.Util.Concurrent.Atomic
{
    public class AtomicBoolean : Java.Lang.Object
    {
        volatile bool value;
        public AtomicBoolean(bool initialValue) { value = initialValue; }
        public bool Get() => value;
        public void Set(bool newValue) { value = newValue; }
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Reads the entries of a zip archive one after the other.</summary>
    public class ZipInputStream : Java.Lang.Object
    {
        readonly ZipArchive archive;
        int next;
        System.IO.Stream current;

        /// <summary>
        /// The archive is opened with leaveOpen true, so Close leaves the given stream open, unlike
        /// Java, where closing a ZipInputStream also closes the stream beneath it.
        /// </summary>
        public ZipInputStream(System.IO.Stream @in) { archive = new ZipArchive(@in, ZipArchiveMode.Read, true); }

        public ZipEntry NextEntry
        {
            get
            {
                current?.Dispose();
                current = null;
                if (next >= archive.Entries.Count) return null;
                ZipArchiveEntry entry = archive.Entries[next++];
                current = entry.Open();
                return new ZipEntry(entry.FullName);
            }
        }

        /// <summary>Returns the bytes read, or -1 at the end of the current entry.</summary>
        public int Read(byte[] b)
        {
            if (current == null) return -1;
            int n = current.Read(b, 0, b.Length);
            // A zero-length buffer gives -1 here, while Java's ZipInputStream returns 0 for a
            // zero-length read.
            return n == 0 ? -1 : n;
        }

        public void Close() { current?.Dispose(); current = null; archive.Dispose(); }
    }

    /// <summary>Writes a zip archive entry by entry; Close writes the central directory.</summary>
    public class ZipOutputStream : Java.Lang.Object
    {
        readonly ZipArchive archive;
        System.IO.Stream current;

        /// <summary>
        /// The archive is opened with leaveOpen true, so Close leaves the given stream open, unlike
        /// Java's ZipOutputStream, which closes it.
        /// </summary>
        public ZipOutputStream(System.IO.Stream @out) { archive = new ZipArchive(@out, ZipArchiveMode.Create, true); }

        /// <summary>
        /// A second entry with a name already used is written without complaint, unlike Java, which
        /// throws a ZipException for a duplicate entry.
        /// </summary>
        public void PutNextEntry(ZipEntry e) { CloseEntry(); current = archive.CreateEntry(e.Name).Open(); }
        public void Write(byte[] b, int off, int len) { current.Write(b, off, len); }
        public void CloseEntry() { current?.Dispose(); current = null; }
        public void Close() { CloseEntry(); archive.Dispose(); }
    }
}

namespace Java.Text
{
    /// <summary>Java date pattern formatting, in local time, over .NET formatting.</summary>
    public class SimpleDateFormat : Java.Lang.Object
    {
        readonly string pattern;
        public SimpleDateFormat(string pattern) { this.pattern = pattern; }

        public string Format(Java.Util.Date date)
        {
            System.DateTime t = System.DateTimeOffset.FromUnixTimeMilliseconds(date.Time).LocalDateTime;
            // Java and .NET share dd, MM, yyyy, HH, mm, ss; Java's 'a' is .NET's "tt", 'S' is 'f'.
            string net = pattern.Replace("a", "tt").Replace("S", "f").Replace("/", "'/'").Replace(":", "':'");
            return t.ToString(net, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Java.Net
{
    /// <summary>Only the target of a `using static`; no nested types.</summary>
    public class Proxy : Java.Lang.Object
    {
        public static readonly Proxy NoProxy = new Proxy();
    }
}

namespace Java.Security
{
    public interface IKey : Android.Runtime.IJavaObject
    {
        string Algorithm { get; }
        byte[] GetEncoded();
    }

    public class GeneralSecurityException : System.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class InvalidKeyException : GeneralSecurityException
    {
        public InvalidKeyException(string message) : base(message) { }
    }
}

namespace Javax.Crypto
{
    public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

    public class NoSuchPaddingException : Java.Security.GeneralSecurityException
    {
        public NoSuchPaddingException(string message) : base(message) { }
    }

    public class IllegalBlockSizeException : Java.Security.GeneralSecurityException
    {
        public IllegalBlockSizeException(string message) : base(message) { }
    }

    /// <summary>"AES/ECB/NoPadding" over System.Security.Cryptography.Aes, block by block.</summary>
    public class Cipher : Java.Lang.Object
    {
        Aes aes;
        CipherMode mode;
        readonly List<byte> pending = new List<byte>();

        Cipher() { }

        public static Cipher GetInstance(string transformation)
        {
            // Every unsupported transformation throws NoSuchPaddingException here, even when the
            // algorithm itself is unknown, where Java throws NoSuchAlgorithmException.
            if (transformation?.Replace(" ", "").ToUpperInvariant() != "AES/ECB/NOPADDING")
                throw new NoSuchPaddingException("Unsupported transformation " + transformation);
            return new Cipher();
        }

        public void Init(CipherMode opmode, Java.Security.IKey key)
        {
            byte[] k = key.GetEncoded();
            if (k.Length != 16 && k.Length != 24 && k.Length != 32)
                throw new Java.Security.InvalidKeyException("Invalid AES key length: " + k.Length + " bytes");
            aes?.Dispose();
            aes = Aes.Create();
            aes.Key = k;
            mode = opmode;
            pending.Clear();
        }

        /// <summary>Transforms every whole block; a remainder waits for the next call.</summary>
        public int Update(byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset)
        {
            if (aes == null) throw new Java.Lang.IllegalStateException("Cipher not initialized");
            for (int i = 0; i < inputLen; i++) pending.Add(input[inputOffset + i]);
            int whole = pending.Count / 16 * 16;
            if (whole == 0) return 0;
            byte[] block = pending.GetRange(0, whole).ToArray();
            pending.RemoveRange(0, whole);
            byte[] result = mode == CipherMode.EncryptMode
                ? aes.EncryptEcb(block, PaddingMode.None)
                : aes.DecryptEcb(block, PaddingMode.None);
            // An output array that is too short makes Array.Copy throw an ArgumentException, where
            // Java's Cipher throws a ShortBufferException.
            System.Array.Copy(result, 0, output, outputOffset, result.Length);
            return result.Length;
        }

        public int DoFinal(byte[] output, int outputOffset)
        {
            if (pending.Count != 0)
            {
                pending.Clear();
                throw new IllegalBlockSizeException("Input length not multiple of 16 bytes");
            }
            return 0;
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Lang.Object, Java.Security.IKey
    {
        readonly byte[] key;
        public SecretKeySpec(byte[] key, string algorithm) { this.key = (byte[])key.Clone(); Algorithm = algorithm; }
        public string Algorithm { get; }
        public byte[] GetEncoded() => (byte[])key.Clone();
    }
}
