// Stand-in for the sync server and the relay service: answers every request of the app's CNetwork
// (protocol in src/de/norrilin/welsalor/CNetwork.cs) over TCP, serving each project as DataDir/<project>.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SyncServerStub
{
    /// <summary>
    /// Listens on one port. Before the session key is set a connection may ask the relay lookup
    /// (LOOKUP), open a relayed connection (RELAY) or set up the session (SESSION, proven with the
    /// global key); after that every frame is AES-encrypted with the session key.
    /// </summary>
    public class SyncServer
    {
        /// <summary>Licensing model reported at login: always the unlicensed value (LicensingModel.Invalid).</summary>
        private const int LicenceInvalid = 0;
        private const int DataChunk = 32768;
        private const int MaxFrame = 65520;
        private const int IdleTimeoutMs = 600000;

        private readonly string DataDir;
        private readonly byte[] GlobalKeyBytes;
        private readonly List<string[]> Accounts = new List<string[]>();
        private readonly string MachineId;
        private readonly HashSet<string> RunningSyncs = new HashSet<string>();
        private readonly List<TcpClient> Clients = new List<TcpClient>();
        private TcpListener Listener;

        public int Port { get; private set; }

        /// <param name="accounts">PROJECT:USER:PASSWORD each</param>
        /// <param name="machineId">relay machine id this server answers for, or null</param>
        public SyncServer(string dataDir, string globalKey, IEnumerable<string> accounts, string machineId)
        {
            DataDir = Path.GetFullPath(dataDir);
            GlobalKeyBytes = Encoding.UTF8.GetBytes(ProjectScan.Md5(globalKey));
            foreach (string a in accounts)
            {
                string[] parts = a.Split(':', 3);
                if (parts.Length != 3)
                {
                    throw new ArgumentException("account must be PROJECT:USER:PASSWORD: " + a);
                }
                Accounts.Add(parts);
            }
            MachineId = machineId;
        }

        /// <summary>Starts listening on all addresses (port 0 picks a free port) and returns the port.</summary>
        public int Start(int port)
        {
            Directory.CreateDirectory(DataDir);
            Listener = TcpListener.Create(port);
            Listener.Start();
            Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Thread t = new Thread(AcceptLoop) { IsBackground = true };
            t.Start();
            return Port;
        }

        public void Stop()
        {
            Listener?.Stop();
            lock (Clients)
            {
                foreach (TcpClient c in Clients)
                {
                    c.Close();
                }
                Clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = Listener.AcceptTcpClient();
                    lock (Clients)
                    {
                        Clients.Add(client);
                    }
                    Thread t = new Thread(() => Serve(client)) { IsBackground = true };
                    t.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // Stop came before the first Accept.
            }
        }

        private static void Log(string text)
        {
            Console.WriteLine("server: " + text);
        }

        /// <summary>State of one connection.</summary>
        private class Session
        {
            public NetworkStream Stream;
            public byte[] Key;
            public string Project;
            public string ProjectDir;
            public bool HoldsSyncLock;
            public Task<ProjectScan> Rescan;
            public byte[] Prepared;
        }

        private void Serve(TcpClient client)
        {
            Session s = new Session();
            try
            {
                client.ReceiveTimeout = IdleTimeoutMs;
                s.Stream = client.GetStream();
                bool open = true;
                while (open)
                {
                    string[] f = Encoding.UTF8.GetString(ReadFrame(s)).Split('\n');
                    if (s.Key == null)
                    {
                        open = Handshake(s, f, client);
                    }
                    else
                    {
                        open = Request(s, f);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidDataException)
            {
            }
            finally
            {
                ReleaseSyncLock(s);
                client.Close();
                lock (Clients)
                {
                    Clients.Remove(client);
                }
            }
        }

        private bool Handshake(Session s, string[] f, TcpClient client)
        {
            switch (f[0])
            {
                case "LOOKUP":
                    if (KnownMachine(f))
                    {
                        IPAddress own = ((IPEndPoint)client.Client.LocalEndPoint).Address;
                        if (own.IsIPv4MappedToIPv6)
                        {
                            own = own.MapToIPv4();
                        }
                        Reply(s, "OK\n" + own + "\n" + Port);
                    }
                    else
                    {
                        Log("relay lookup refused: " + (f.Length > 1 ? f[1] : ""));
                        Reply(s, "ERR\nUNKNOWN");
                    }
                    return false;
                case "RELAY":
                    if (KnownMachine(f))
                    {
                        Reply(s, "OK");
                        return true;
                    }
                    Reply(s, "ERR\nUNKNOWN");
                    return false;
                case "SESSION":
                    string hello = f.Length > 1 ? DecryptHex(f[1], GlobalKeyBytes) : null;
                    if (hello == null || !hello.StartsWith("SESSION "))
                    {
                        Log("session refused: wrong global key");
                        Reply(s, "ERR\nKEY");
                        return false;
                    }
                    string sessionKey = RandomNumberGenerator.GetHexString(32, true);
                    Reply(s, "OK\n" + EncryptHex(hello.Substring(8) + sessionKey, GlobalKeyBytes));
                    s.Key = Encoding.UTF8.GetBytes(sessionKey);
                    return true;
                default:
                    Reply(s, "ERR\nSESSION");
                    return false;
            }
        }

        private bool KnownMachine(string[] f)
        {
            return MachineId != null && f.Length > 1 && string.Equals(f[1], MachineId, StringComparison.OrdinalIgnoreCase);
        }

        private bool Request(Session s, string[] f)
        {
            if (f[0] == "PING" || f[0] == "ALIVE")
            {
                Reply(s, "OK");
                return true;
            }
            if (f[0] == "LOGIN" && f.Length >= 6 && s.Project == null)
            {
                Login(s, f[1], f[2], f[3], f[4], f[5] == "1");
                return true;
            }
            if (s.Project == null)
            {
                Reply(s, "ERR\nLOGIN");
                return true;
            }
            switch (f[0])
            {
                case "LOGOUT":
                    Reply(s, "OK");
                    return false;
                case "RESCAN":
                    string dir = s.ProjectDir;
                    s.Rescan = Task.Run(() => ProjectScan.Run(dir));
                    s.Prepared = null;
                    Reply(s, "OK");
                    break;
                case "RESCANDONE":
                    Reply(s, s.Rescan == null || s.Rescan.IsFaulted ? "ERR\nSCAN" : (s.Rescan.IsCompleted ? "OK\n1" : "OK\n0"));
                    break;
                case "PREPARE":
                    if (s.Rescan != null && s.Rescan.IsCompletedSuccessfully)
                    {
                        s.Prepared = Zip(s.Rescan.Result.Xml);
                        Reply(s, "OK\n" + s.Prepared.Length);
                    }
                    else
                    {
                        Reply(s, "ERR\nSCAN");
                    }
                    break;
                case "GETXML":
                    if (s.Prepared != null)
                    {
                        Reply(s, "OK\n" + s.Prepared.Length);
                        SendData(s, new MemoryStream(s.Prepared), s.Prepared.Length);
                    }
                    else
                    {
                        Reply(s, "ERR\nPREPARE");
                    }
                    break;
                case "GET":
                    GetFile(s, f);
                    break;
                case "PUT":
                    PutFile(s, f);
                    break;
                case "DELETE":
                    DeleteFile(s, f);
                    break;
                default:
                    Reply(s, "ERR\nCOMMAND");
                    break;
            }
            return true;
        }

        private void Login(Session s, string project, string user, string password, string clientName, bool test)
        {
            bool known = false;
            bool granted = false;
            foreach (string[] a in Accounts)
            {
                if (a[0] == project)
                {
                    known = true;
                    granted |= a[1] == user && a[2] == password;
                }
            }
            if (!granted || project.Length == 0 || project.IndexOfAny(new[] { '/', '\\' }) >= 0 || project == "." || project == "..")
            {
                Log("login refused: " + project + "/" + user + (known ? " (wrong user or password)" : " (unknown project)"));
                Reply(s, "ERR\nDENIED");
                return;
            }
            if (!test)
            {
                lock (RunningSyncs)
                {
                    if (!RunningSyncs.Add(project))
                    {
                        Log("login refused: sync of " + project + " already running");
                        Reply(s, "ERR\nPARALLEL");
                        return;
                    }
                }
                s.HoldsSyncLock = true;
            }
            s.Project = project;
            s.ProjectDir = Path.Combine(DataDir, project);
            Directory.CreateDirectory(s.ProjectDir);
            Log("login " + project + "/" + user + " from " + clientName + (test ? " (test)" : ""));
            Reply(s, "OK\n" + ProjectScan.Run(s.ProjectDir).TotalHash + "\n" + LicenceInvalid);
        }

        private void ReleaseSyncLock(Session s)
        {
            if (s.HoldsSyncLock)
            {
                lock (RunningSyncs)
                {
                    RunningSyncs.Remove(s.Project);
                }
                s.HoldsSyncLock = false;
            }
        }

        /// <summary>Full path of folder/file inside the project, or null if it would leave it.</summary>
        private static string Resolve(Session s, string[] f)
        {
            if (f.Length < 3 || f[2].Length == 0)
            {
                return null;
            }
            string rel = f[1] == "RootFolder" ? f[2] : f[1] + "/" + f[2];
            string full = Path.GetFullPath(Path.Combine(s.ProjectDir, rel));
            string root = Path.GetFullPath(s.ProjectDir) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        private void GetFile(Session s, string[] f)
        {
            string path = Resolve(s, f);
            if (path == null || !File.Exists(path))
            {
                Reply(s, "ERR\nNOTFOUND");
                return;
            }
            using (FileStream fs = File.OpenRead(path))
            {
                Reply(s, "OK\n" + fs.Length);
                SendData(s, fs, fs.Length);
            }
            Log("sent " + s.Project + ":" + f[1] + "/" + f[2]);
        }

        /// <summary>PUT folder file timelow timehigh size: stores the upload with the client's timestamp.</summary>
        private void PutFile(Session s, string[] f)
        {
            string path = Resolve(s, f);
            long size;
            uint low, high;
            if (path == null || f.Length < 6 || !uint.TryParse(f[3], out low) || !uint.TryParse(f[4], out high) || !long.TryParse(f[5], out size) || size < 0)
            {
                Reply(s, "ERR\nPATH");
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A '~' name is left out of every scan, so a half-written upload is never listed.
            string temp = Path.Combine(Path.GetDirectoryName(path), "~" + Path.GetFileName(path) + ".upload");
            Reply(s, "OK");
            using (FileStream fs = File.Create(temp))
            {
                long left = size;
                while (left > 0)
                {
                    byte[] chunk = ReadFrame(s);
                    if (chunk.Length == 0 || chunk.Length > left)
                    {
                        throw new InvalidDataException("upload longer than announced");
                    }
                    fs.Write(chunk, 0, chunk.Length);
                    left -= chunk.Length;
                }
            }
            File.Move(temp, path, true);
            File.SetLastWriteTimeUtc(path, DateTime.FromFileTimeUtc(((long)high << 32) + low));
            Log("received " + s.Project + ":" + f[1] + "/" + f[2]);
            Reply(s, "OK");
        }

        private void DeleteFile(Session s, string[] f)
        {
            string path = Resolve(s, f);
            try
            {
                if (path == null)
                {
                    Reply(s, "ERR\nPATH");
                    return;
                }
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                Log("deleted " + s.Project + ":" + f[1] + "/" + f[2]);
                Reply(s, "OK");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Reply(s, "ERR\nDELETE");
            }
        }

        private static byte[] Zip(string xml)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    using (Stream e = zip.CreateEntry("Scanresult.xml").Open())
                    {
                        byte[] data = Encoding.UTF8.GetBytes(xml);
                        e.Write(data, 0, data.Length);
                    }
                }
                return ms.ToArray();
            }
        }

        private void SendData(Session s, Stream source, long size)
        {
            byte[] buffer = new byte[DataChunk];
            long left = size;
            while (left > 0)
            {
                int n = source.Read(buffer, 0, (int)Math.Min(DataChunk, left));
                if (n <= 0)
                {
                    throw new IOException("file shorter than announced");
                }
                WriteFrame(s, buffer, n);
                left -= n;
            }
        }

        // Frames: 4-byte big-endian plain length L, then L bytes, or once the session key is set
        // L rounded up to 16 bytes of AES-ECB ciphertext (zero padding).

        private void Reply(Session s, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            WriteFrame(s, data, data.Length);
        }

        private static void WriteFrame(Session s, byte[] data, int length)
        {
            byte[] body = s.Key == null ? data : Crypt(s.Key, data, length, true);
            int bodyLength = s.Key == null ? length : Padded(length);
            byte[] frame = new byte[4 + bodyLength];
            frame[0] = (byte)(length >> 24);
            frame[1] = (byte)(length >> 16);
            frame[2] = (byte)(length >> 8);
            frame[3] = (byte)length;
            Array.Copy(body, 0, frame, 4, bodyLength);
            s.Stream.Write(frame, 0, frame.Length);
        }

        private static byte[] ReadFrame(Session s)
        {
            byte[] head = new byte[4];
            s.Stream.ReadExactly(head, 0, 4);
            int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            if (length < 0 || length > MaxFrame)
            {
                throw new InvalidDataException("frame too long");
            }
            byte[] body = new byte[s.Key == null ? length : Padded(length)];
            s.Stream.ReadExactly(body, 0, body.Length);
            if (s.Key == null)
            {
                return body;
            }
            byte[] plain = Crypt(s.Key, body, body.Length, false);
            Array.Resize(ref plain, length);
            return plain;
        }

        private static int Padded(int length)
        {
            return (length + 15) / 16 * 16;
        }

        /// <summary>AES-ECB without padding over the data zero-padded to whole blocks, as the app's CAES does.</summary>
        private static byte[] Crypt(byte[] key, byte[] data, int length, bool encrypt)
        {
            byte[] blocks = new byte[Padded(length)];
            Array.Copy(data, blocks, length);
            if (blocks.Length == 0)
            {
                return blocks;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return encrypt ? aes.EncryptEcb(blocks, PaddingMode.None) : aes.DecryptEcb(blocks, PaddingMode.None);
            }
        }

        /// <summary>Same result as the app's CAES.EncryptToHex: UTF-8 text, zero-padded, lower-case hex.</summary>
        private static string EncryptHex(string text, byte[] key)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToHexStringLower(Crypt(key, data, data.Length, true));
        }

        /// <summary>Counterpart of CAES.DecryptFromHex: the text up to the first zero byte, or null.</summary>
        private static string DecryptHex(string hex, byte[] key)
        {
            try
            {
                byte[] data = Convert.FromHexString(hex);
                if (data.Length == 0 || data.Length % 16 != 0)
                {
                    return null;
                }
                byte[] plain = Crypt(key, data, data.Length, false);
                int end = Array.IndexOf(plain, (byte)0);
                return Encoding.UTF8.GetString(plain, 0, end < 0 ? plain.Length : end);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
