/*
 * Serves files from one background thread that handles requests one at a time. The constructor
 * fixes the port, starts the listener and then starts the thread. Dispose closes the listener, so
 * the blocked GetContext throws and the loop returns.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TelteLor.Tests
{
	// A static file server for the tests: the files of folder at url (http://127.0.0.1:<free port>),
	// 404 for anything else, every requested path kept in requests; stops when disposed.
	public sealed class HttpFolderServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string folder;
		public readonly string url;
		public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

		public HttpFolderServer(string folder)
		{
			this.folder = folder;
			url = "http://127.0.0.1:" + FreePort();
			listener.Prefixes.Add(url + "/");
			listener.Start();
			// A background thread does not keep the test process alive.
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public static int FreePort()
		{
			// Binding to port 0 lets the system choose a free port, which is read and then
			// released for the caller to use.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }
				// The path is unescaped and loses its leading slash, so "/a%20b.png" is looked up
				// as "a b.png" under folder.
				string name = Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/');
				// The name is recorded before the file check, so requests answered with 404 are
				// counted too.
				requests.Enqueue(name);
				try
				{
					string path = Path.Combine(folder, name);
					// An empty name, as for the bare root, always gets a 404.
					if (name.Length > 0 && File.Exists(path))
					{
						byte[] data = File.ReadAllBytes(path);
						c.Response.ContentLength64 = data.Length;
						c.Response.OutputStream.Write(data, 0, data.Length);
					}
					else
						c.Response.StatusCode = 404;
					// Closing the response sends it; any failure while answering is swallowed, so
					// one broken request does not end the loop.
					c.Response.Close();
				}
				catch (Exception) { }
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
