// Stand-in for the game server that src/Net/AsyncSocket.cs talks to: a loopback TCP peer that
// sends every packet it receives back unchanged.
// Packet framing (see TelteLor.Net.NetWritePacket / Util.ReadCompactU16): a compact u16 total
// size that counts the whole packet including itself (one byte 0..0x7F, or two bytes
// 0x80|hi, lo for up to 0x7FFF), then a compact u16 id, then the payload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class EchoServer
{
	readonly object sync = new object();
	readonly List<TcpClient> clients = new List<TcpClient>();
	readonly int requested_port;
	TcpListener listener;
	Thread accept_thread;

	// port 0 = any free port; the real one is in Port after Start.
	public EchoServer(int port = 0)
	{
		requested_port = port;
	}

	public int Port { get; private set; }

	public void Start()
	{
		lock (sync)
		{
			if (listener != null)
			{
				return;
			}
			listener = new TcpListener(IPAddress.Loopback, requested_port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			accept_thread = new Thread(AcceptLoop);
			accept_thread.IsBackground = true;
			accept_thread.Name = "EchoServer accept";
			accept_thread.Start(listener);
		}
	}

	public void Stop()
	{
		TcpListener l;
		TcpClient[] cs;
		lock (sync)
		{
			l = listener;
			listener = null;
			cs = clients.ToArray();
			clients.Clear();
		}
		if (l != null)
		{
			l.Stop();
		}
		foreach (TcpClient c in cs)
		{
			c.Close();
		}
		Thread t = accept_thread;
		accept_thread = null;
		if (t != null && t != Thread.CurrentThread)
		{
			t.Join(1000);
		}
	}

	void AcceptLoop(object state)
	{
		TcpListener l = (TcpListener)state;
		while (true)
		{
			TcpClient c;
			try
			{
				c = l.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;		// listener stopped
			}
			lock (sync)
			{
				if (listener != l)
				{
					c.Close();
					return;
				}
				clients.Add(c);
			}
			c.NoDelay = true;
			Thread t = new Thread(ClientLoop);
			t.IsBackground = true;
			t.Name = "EchoServer client";
			t.Start(c);
		}
	}

	void ClientLoop(object state)
	{
		TcpClient c = (TcpClient)state;
		try
		{
			NetworkStream s = c.GetStream();
			byte[] packet = new byte[0x8000];
			while (true)
			{
				// size prefix
				if (!ReadExactly(s, packet, 0, 1))
				{
					break;
				}
				int size_of_size = 1;
				int size = packet[0];
				if ((packet[0] & 0x80) != 0)
				{
					if (!ReadExactly(s, packet, 1, 1))
					{
						break;
					}
					size_of_size = 2;
					size = ((packet[0] & 0x7f) << 8) + packet[1];
				}
				// a size not past its own prefix is a broken stream (AsyncSocket drops it too)
				if (size <= size_of_size)
				{
					break;
				}
				if (!ReadExactly(s, packet, size_of_size, size - size_of_size))
				{
					break;
				}
				s.Write(packet, 0, size);
			}
		}
		catch (Exception)
		{
			// peer gone or server stopped
		}
		finally
		{
			lock (sync)
			{
				clients.Remove(c);
			}
			c.Close();
		}
	}

	static bool ReadExactly(Stream s, byte[] buffer, int offset, int count)
	{
		while (count > 0)
		{
			int n = s.Read(buffer, offset, count);
			if (n <= 0)
			{
				return false;
			}
			offset += n;
			count -= n;
		}
		return true;
	}
}
