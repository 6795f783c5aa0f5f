// Stand-in for the internet time server GameManager.getUTCDateTime asks (not a game SDK): a
// small SNTP server on a loopback UDP port that answers with this machine's UTC clock plus
// Offset, which can be changed while it runs so tests can move time forward.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class SntpResponder : IDisposable
{
	private static readonly DateTime Era = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
	private readonly Thread thread;
	private long offsetTicks;
	private volatile bool stopped;

	public SntpResponder(TimeSpan offset)
	{
		Offset = offset;
		socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		socket.ReceiveTimeout = 200;
		Port = ((IPEndPoint)socket.LocalEndPoint).Port;
		thread = new Thread(Serve) { IsBackground = true, Name = "SntpResponder" };
		thread.Start();
	}

	/// <summary>The UDP port on 127.0.0.1.</summary>
	public int Port { get; }

	public TimeSpan Offset
	{
		get { return TimeSpan.FromTicks(Interlocked.Read(ref offsetTicks)); }
		set { Interlocked.Exchange(ref offsetTicks, value.Ticks); }
	}

	private void Serve()
	{
		var request = new byte[512];
		while (!stopped)
		{
			EndPoint client = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				if (socket.ReceiveFrom(request, ref client) < 48)
				{
					continue;
				}
				DateTime now = DateTime.UtcNow + Offset;
				var reply = new byte[48];
				reply[0] = (byte)((request[0] & 0x38) | 4); // no leap warning, the client's version, mode 4 (server)
				reply[1] = 1;                                // stratum 1: a reference clock
				reply[2] = request[2];
				reply[3] = 0xEC;                             // precision about 1 microsecond
				reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
				WriteTime(reply, 16, now);                   // reference
				Array.Copy(request, 40, reply, 24, 8);       // originate = the client's transmit
				WriteTime(reply, 32, now);                   // receive
				WriteTime(reply, 40, now);                   // transmit
				socket.SendTo(reply, client);
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}

	private static void WriteTime(byte[] packet, int at, DateTime time)
	{
		long ticks = (time - Era).Ticks;
		BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(at), (uint)(ticks / TimeSpan.TicksPerSecond));
		BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(at + 4), (uint)((ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond));
	}

	public void Dispose()
	{
		stopped = true;
		thread.Join();
		socket.Dispose();
	}
}
