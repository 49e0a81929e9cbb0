/*
 * Encrypt and Decrypt are a matched pair. Decrypt only accepts what Encrypt produced. Both get the
 * same 32-byte AES key from MakeKey, and both use nonce_size and tag_size to lay out or split the
 * packed buffer, so changing either constant makes older ciphertexts unreadable.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace TelteLor
{
	// 문자열을 AES(GCM)로 암호화/복호화한다.
	// 키 = SHA-256(UTF-8 key), 결과 = base64(nonce 12 | tag 16 | cipher).
	// 다른 키나 손상된 데이터로 Decrypt하면 CryptographicException을 던진다.
	public class AesKey
	{
		private const int nonce_size = 12;
		private const int tag_size = 16;

		private static byte[] MakeKey(string key)
		{
			// A null key is hashed the same way as an empty string, so both give the same AES key
			// instead of throwing.
			return SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
		}

		public static string Encrypt(string text, string key)
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			// GCM ciphertext is as long as the plaintext. A 5-byte text therefore gives a 33-byte
			// buffer, with the nonce at 0–11, the tag at 12–27 and the cipher at 28–32.
			byte[] data = new byte[nonce_size + tag_size + plain.Length];
			Span<byte> nonce = new Span<byte>(data, 0, nonce_size);
			Span<byte> tag = new Span<byte>(data, nonce_size, tag_size);
			Span<byte> cipher = new Span<byte>(data, nonce_size + tag_size, plain.Length);

			// A fresh random nonce on every call means the same text and key encrypt differently
			// each time. The nonce travels in the output so Decrypt can read it back.
			RandomNumberGenerator.Fill(nonce);
			using (AesGcm aes = new AesGcm(MakeKey(key), tag_size))
			{
				aes.Encrypt(nonce, plain, cipher, tag);
			}

			return Convert.ToBase64String(data);
		}

		public static string Decrypt(string text, string key)
		{
			byte[] data = Convert.FromBase64String(text.Trim());
			// Fewer than 28 bytes leaves no room for the nonce and the tag. Exactly 28 bytes
			// decrypts to an empty string.
			if (data.Length < nonce_size + tag_size)
			{
				throw new CryptographicException("encrypted data too short");
			}

			int plain_size = data.Length - nonce_size - tag_size;
			byte[] plain = new byte[plain_size];

			using (AesGcm aes = new AesGcm(MakeKey(key), tag_size))
			{
				aes.Decrypt(new ReadOnlySpan<byte>(data, 0, nonce_size)
					, new ReadOnlySpan<byte>(data, nonce_size + tag_size, plain_size)
					, new ReadOnlySpan<byte>(data, nonce_size, tag_size)
					, plain);
			}

			return Encoding.UTF8.GetString(plain);
		}
	}
}
