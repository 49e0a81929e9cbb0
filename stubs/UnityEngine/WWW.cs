// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// http:// and https:// are fetched for real on a background task. file:// URLs, plain paths
	// and jar:file://archive!/entry (an entry inside a zip) are read at once in the constructor,
	// so they are done before the first yield. `yield return www` waits while keepWaiting.
	public class WWW : IDisposable, IYieldWait
	{
		static readonly HttpClient client = new HttpClient();

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] data = new byte[0];
		string failure;

		public WWW(string url)
		{
			if (url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
			{
				Task.Run(() => Fetch(url));
			}
			else
			{
				ReadLocal(url);
			}
		}

		async Task Fetch(string address)
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(address, cancel.Token))
				{
					data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					int code = (int)response.StatusCode;
					if (code >= 400)
					{
						failure = code + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				failure = e is OperationCanceledException ? "Aborted" : e.Message;
			}
			done = true;
		}

		void ReadLocal(string address)
		{
			try
			{
				if (string.IsNullOrEmpty(address))
				{
					throw new ArgumentException("empty URL");
				}
				if (address.StartsWith("jar:", StringComparison.OrdinalIgnoreCase))
				{
					int bang = address.IndexOf("!/", StringComparison.Ordinal);
					string archive = LocalPath(address.Substring(4, bang - 4));
					string entry = address.Substring(bang + 2);
					using (ZipArchive zip = ZipFile.OpenRead(archive))
					{
						ZipArchiveEntry e = zip.GetEntry(entry);
						if (e == null)
						{
							throw new FileNotFoundException("Couldn't open file " + address);
						}
						using (Stream s = e.Open())
						using (MemoryStream m = new MemoryStream())
						{
							s.CopyTo(m);
							data = m.ToArray();
						}
					}
				}
				else
				{
					string path = LocalPath(address);
					if (!File.Exists(path))
					{
						throw new FileNotFoundException("Couldn't open file " + path);
					}
					data = File.ReadAllBytes(path);
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			done = true;
		}

		static string LocalPath(string address)
		{
			if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				return Uri.UnescapeDataString(address.Substring(7));
			}
			return address;
		}

		public bool keepWaiting { get { return !done; } }

		// Null on success; set for a missing file, a failed connection or an HTTP status >= 400.
		public string error { get { return done ? failure : null; } }

		public byte[] bytes { get { return done ? data : new byte[0]; } }

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return System.Text.Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		// A new texture on every read, sized from the image header.
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public void Dispose()
		{
			if (!done)
			{
				cancel.Cancel();
			}
		}
	}
}
