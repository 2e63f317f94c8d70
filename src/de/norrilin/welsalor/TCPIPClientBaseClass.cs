/*
 * Wraps a TcpClient for blocking byte exchange. Connect builds the client through Init, turns
 * linger off and takes its stream. Send writes a buffer to that stream, and Receive polls the
 * stream into the shared RxBuffer until the requested byte count arrives, a timeout passes or the
 * global TerminateNetwork flag is set. Close releases the client and clears the init flag, so the
 * next Connect builds a fresh client. Send, Receive and IsClientConnected use Client directly, so
 * Connect must have run first.
 */
using Android.OS;
using Android.App;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace de.norrilin.welsalor
{
    public class TCPIPClientBaseClass
    {
		private const int TCPBufferSize = 65536;
		private const int DefaultMaxTimeOut = 120000;

		private TcpClient Client;
		private bool IsClientInit;

		private LingerOption Linger;
		private NetworkStream Stream;
		public bool IsConnected;
		private int Fehlercode;
		public int RxBufferSize;
		public byte[] RxBuffer;
		public byte[] StreamBuffer;
		private string DebugOutputPath;
		private int MaxTimeOut;

		public TCPIPClientBaseClass()
		{
			IsClientInit = false;
		}

		~TCPIPClientBaseClass()
		{
			Close();
		}

		private void Init()
		{
			// Runs once per TcpClient; Close, also after a failed Connect, makes the next Connect
			// build a new one.
			if (!IsClientInit)
			{
				Client = new TcpClient();
				Client.ReceiveBufferSize = TCPBufferSize;
				Client.SendBufferSize = TCPBufferSize;

				// Linger disabled: Close returns at once instead of waiting for unsent data.
				Linger = new LingerOption(false, 0);

				IsConnected = false;
				Fehlercode = 0;
				RxBuffer = new byte[TCPBufferSize];
				StreamBuffer = new byte[TCPBufferSize];
				DebugOutputPath = "";
				MaxTimeOut = DefaultMaxTimeOut;
				IsClientInit = true;
			}
		}

		public void SetMaxTimeOut(int value)
		{
			MaxTimeOut = value;
		}

		public void SetDebugOutputPath(string value)
		{
			DebugOutputPath = value;
		}

		protected void DebugLog(string Text)
		{
		}

		public bool Connect(string hostname, int port)
		{
			IsConnected = false;
			Init();
			// An empty hostname or a port of zero or less skips the attempt and returns false
			// without touching the socket.
			if (hostname.Length > 0 && port > 0)
			{
				try
				{
					Client.Connect(hostname, port);
					Client.LingerState = Linger;
					Stream = Client.GetStream();
					IsConnected = true;
				}
				catch (SocketException se)
				{
					// Keeps the socket error code for GetErrorCode after Close has discarded the
					// client.
					Fehlercode = se.ErrorCode;
					IsConnected = false;
					Close();
				}
			}
			return IsConnected;
		}

		public bool Connect(IPAddress address, int port)
		{
			bool erg = false;
			Init();
			try
			{
				Client.Connect(address, port);
				Client.LingerState = Linger;
				Stream = Client.GetStream();
				IsConnected = true;
				erg = true;
			}
			catch (SocketException se)
			{
				Fehlercode = se.ErrorCode;
				IsConnected = false;
				Close();
			}
			return erg;
		}

		public void Close()
		{
			if (IsClientInit)
			{
				try
				{
					Client.Close();
					// The flag is cleared only if Client.Close succeeds, but IsConnected is
					// cleared either way.
					IsClientInit = false;
				}
				catch (Exception e)
				{
					string ex = e.ToString();
				}
				IsConnected = false;
			}
		}

		public int GetErrorCode()
		{
			return Fehlercode;
		}

		public bool IsClientConnected()
		{
			return Client.Connected;
		}

		public bool Send(byte[] Data, int Length)
		{
			bool erg = false;
			// Returns false without writing when the socket is not connected; write exceptions are
			// swallowed and also give false.
			if (Client.Connected)
			{
				try
				{
					Stream.Write(Data, 0, Length);
					erg = true;
				}
				catch (Exception e)
				{
					string ex = e.ToString();
				}
			}
			return erg;
		}

		/// <summary>
		/// Returns how many bytes were placed at the start of RxBuffer, which may be fewer than
		/// Length after a timeout or termination.
		/// </summary>
		public int Receive(int TimeOut, int Length, bool TimeoutLog = true)
		{
			int erg = 0;
			if (Client.Connected)
			{
				try
				{
					DateTime startTime = DateTime.Now;
					DateTime lastRecv = DateTime.Now;

					DateTime now = DateTime.Now;
					bool timeOutOccured = false;

					do
					{
						// Daten vom Netzwerkstream lesen und im Buffer ablegen
						if (Stream.CanRead && (Stream.DataAvailable == true))
						{
							// Daten empfangen
							do
							{
								// Reading at offset erg with room Length - erg fills RxBuffer
								// contiguously and never asks for more than Length bytes in total.
								erg = erg + Stream.Read(RxBuffer, erg, Length - erg); // read returns the number of bytes read, which we then accumulate in erg.

								if (erg < Length)
								{
									// The pause gives the rest of a partial message time to
									// arrive, so the inner loop can keep reading.
									Thread.Sleep(50);
								}

								// Each read restarts the idle timer.
								lastRecv = DateTime.Now;
							} while (Stream.DataAvailable && erg < Length);
						}

						now = DateTime.Now;

						TimeSpan GesamtTime = now.Subtract(startTime);
						TimeSpan LastReceiveTimeSpan = now.Subtract(lastRecv);

						// Two limits apply: TimeOut measures idle time since the last read, and
						// MaxTimeOut measures the whole call. With TimeOut 2000 and the default
						// 120000, a silence of more than 2 s ends the call. Data trickling in
						// every second ends it after about 120 s.
						if (GesamtTime.TotalMilliseconds > MaxTimeOut || LastReceiveTimeSpan.TotalMilliseconds > TimeOut)
						{
							timeOutOccured = true;
							if (TimeoutLog)
							{
								string TimeOuttext = string.Format("TCPIPBaseClass::Received: Timeout {0:0}/{1:0}/{2:0}", (int)GesamtTime.TotalMilliseconds, TimeOut, erg);
								DebugLog(TimeOuttext);
							}
						}

						//nichts doofes passiert ?
					} while (erg < (Length) && !timeOutOccured && !Konfiguration.OperationalData.TerminateNetwork);
				}
				catch (Exception e)
				{
					string ex = e.ToString();
					DebugLog("TCPIPBaseClass::Received: Exception = " + ex);
				}
			}
			else
			{
				erg = 0;
				DebugLog("TCPIPBaseClass::Received: Client not connected");
			}

			return erg;
		}
    }

}
