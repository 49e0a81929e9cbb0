/*
 * Streams a file through SHA1Managed2 in 81920-byte reads rather than loading it whole, then
 * writes the 20-byte SHA-1 digest as 40 hex characters, two per byte.
 */
using System.IO;
using System.Text;
using TelteLor;

#pragma warning disable CS8981 // the obfuscated names are lower case
namespace A
{
	public class j
	{
		// 파일의 SHA-1 값을 소문자 16진 문자열로 돌려준다.
		// AssetBundleDownloader.DownloadFile이 SHA1Managed2로 만드는 checksum과 같은 형식.
		public static string cq(string path)
		{
			SHA1Managed2 sha1 = new SHA1Managed2();
			sha1.Initialize();

			byte[] buffer = new byte[81920];
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				int read;
				// Hashes only the bytes read, since the last read can fill less than the buffer.
				while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
				{
					sha1.HashCore(buffer, 0, read);
				}
			}

			byte[] hash = sha1.HashFinal();
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2"));
			}

			return sb.ToString();
		}
	}
}
