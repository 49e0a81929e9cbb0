/*
 * A single static helper hashes text with MD5. Its loop writes each digest byte as two hex digits,
 * padded with a leading zero, so 0x0A becomes "0a".
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace TelteLor
{
	public class KYUtil
	{
		// UTF-8 문자열의 MD5 값을 소문자 16진 문자열(32자)로 돌려준다.
		public static string GetMD5HashFromString(string str)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(str));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2"));
			}

			return sb.ToString();
		}
	}
}
