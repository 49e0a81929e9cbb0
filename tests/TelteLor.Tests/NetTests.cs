/*
 * Runs AsyncSocket clients against a local echo peer, so packets built with NetWritePacket come
 * back through ProcessSinglePacket as "id:int:string" lines. The tests cover ordering, large
 * packets, peer loss, failed connects, IPv6 connects and the compact 16-bit encoding. Socket
 * callbacks run on other threads, so the client passes results to the test through a blocking
 * queue and a volatile flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TelteLor.Net;
using NetUtil = TelteLor.Net.Util;
using Xunit;

namespace TelteLor.Tests
{
	// AsyncSocket against the loopback echo peer of stubs/Plugins/EchoServer.cs.
	public class NetTests : IDisposable
	{
		/// <summary>
		/// A test client that turns each received packet into text and records when its shutdown
		/// completes.
		/// </summary>
		class Client : AsyncSocket
		{
			public readonly BlockingCollection<string> got = new BlockingCollection<string>();
			public volatile bool closed;

			protected override void ProcessSinglePacket(ref NetReadPacket p)
			{
				// Reads the int and then the string, in the order Packet writes them.
				got.Add(p.id + ":" + p.ReadInt() + ":" + p.ReadString());
			}

			protected override void ShutdownFinished()
			{
				closed = true;
			}

			// A small send buffer makes sends complete later, on a pool thread.
			public void SlowSends()
			{
				socket.SendBufferSize = 2048;
			}

			/// <summary>
			/// Waits up to 5 seconds for the next packet; "timeout" makes a missing packet fail the
			/// comparison instead of hanging the test.
			/// </summary>
			public string Next()
			{
				string s;
				return got.TryTake(out s, 5000) ? s : "timeout";
			}
		}

		readonly EchoServer echo = new EchoServer();

		public NetTests()
		{
			echo.Start();
		}

		public void Dispose()
		{
			echo.Stop();
		}

		/// <summary>
		/// Polls until the client is connected or shut down, giving up after 5 seconds, so callers
		/// must check which of these happened.
		/// </summary>
		static Client Connect(int port)
		{
			Client c = new Client();
			c.ConnectToServer("127.0.0.1", port);
			Stopwatch sw = Stopwatch.StartNew();
			while (!c.connected && !c.closed && sw.Elapsed.TotalSeconds < 5)
				Thread.Sleep(5);
			return c;
		}

		static NetWritePacket Packet(int id, int n, string s)
		{
			NetWritePacket p = new NetWritePacket(id);
			p.Write(n);
			p.WriteString(s);
			return p;
		}

		[Fact]
		public void FramedPacketsComeBackSplitIntoProcessSinglePacket()
		{
			Client c = Connect(echo.Port);
			Assert.True(c.connected);
			c.WritePacket(Packet(5, -7, "hi"));
			c.WritePacket(Packet(0x1234, 300, "안녕"));
			c.WritePacket(Packet(0x7F, 1, new string('z', 120)));
			// An empty packet reads back its id with 0 and an empty string.
			c.WritePacket(new NetWritePacket(9));
			Assert.Equal("5:-7:hi", c.Next());
			// 0x1234 prints in decimal as 4660.
			Assert.Equal("4660:300:안녕", c.Next());
			Assert.Equal("127:1:" + new string('z', 120), c.Next());
			Assert.Equal("9:0:", c.Next());
			// Shutdown finishes synchronously: connected and closed are already updated when it
			// returns.
			c.Shutdown();
			Assert.False(c.connected);
			Assert.True(c.closed);
		}

		[Fact]
		public void APacketLargerThanTheReceiveBufferArrivesWhole()
		{
			Client c = Connect(echo.Port);
			string big = new string('q', 5000);
			// A 5000-character string followed by a small packet; both must come out whole and in
			// order.
			c.WritePacket(Packet(200, 42, big));
			c.WritePacket(Packet(3, 4, "after"));
			Assert.Equal("200:42:" + big, c.Next());
			Assert.Equal("3:4:after", c.Next());
			c.Shutdown();
		}

		[Fact]
		public void PacketsWrittenWhileSendsAreInFlightAllArriveInOrder()
		{
			Client c = Connect(echo.Port);
			c.SlowSends();
			string text = new string('q', 1000);
			int n = 0;
			// Writes go on while earlier sends complete and their echoes come back.
			while (c.got.Count < 300 && n < 10000)
				c.WritePacket(Packet(1, n++, text));
			// Every written packet must arrive in write order, with none lost or repeated.
			for (int i = 0; i < n; i++)
				Assert.Equal("1:" + i + ":" + text, c.Next());
			Assert.True(c.connected);
			c.Shutdown();
		}

		[Fact]
		public void APeerGoneShutsTheSocketDown()
		{
			Client c = Connect(echo.Port);
			Assert.True(c.connected);
			// Stopping the echo peer drops the connection; the client must notice within 5 seconds
			// and shut down.
			echo.Stop();
			Stopwatch sw = Stopwatch.StartNew();
			while (!c.closed && sw.Elapsed.TotalSeconds < 5)
				Thread.Sleep(5);
			Assert.True(c.closed);
			Assert.False(c.connected);
		}

		[Fact]
		public void AFailedConnectShutsDownWithoutThrowing()
		{
			// Nothing listens on a port that was just freed, so the connect fails and Connect
			// returns once the client has shut down.
			Client c = Connect(HttpFolderServer.FreePort());
			Assert.True(c.closed);
			Assert.False(c.connected);
		}

		[Fact]
		public void AnIPv6HostConnectsThroughThePlainAddress()
		{
			TcpListener l = new TcpListener(IPAddress.IPv6Loopback, 0);
			l.Start();
			// The IPv6 loopback text, given with the IPv6 host type, must connect to a listener on
			// IPv6 loopback.
			Socket s = NetUtil.Connect("::1", UriHostNameType.IPv6, ((IPEndPoint)l.LocalEndpoint).Port);
			l.Stop();
			Assert.True(s.Connected);
			s.Close();
		}

		[Theory]
		[InlineData(0x7F, 1)]
		[InlineData(0x80, 2)]
		[InlineData(0x7FFF, 2)]
		[InlineData(0x8000, 0)]
		public void CompactU16TakesOneOrTwoBytesUpTo0x7FFF(int value, int size)
		{
			List<byte> list = new List<byte>();
			// Values up to 0x7F take one byte and values up to 0x7FFF take two; 0x8000 is refused,
			// returning 0 and writing nothing.
			Assert.Equal(size, NetUtil.WriteCompactU16(ref list, value));
			Assert.Equal(size, list.Count);
			byte[] bytes = list.ToArray();
			int read = -1;
			Assert.Equal(size, NetUtil.ReadCompactU16(ref bytes, 0, bytes.Length, ref read));
			if (size > 0)
				Assert.Equal(value, read);
			// A length one byte short of the encoding reads nothing and returns 0.
			Assert.Equal(0, NetUtil.ReadCompactU16(ref bytes, 0, size - 1, ref read));
		}
	}
}
