using System;
using System.Security.Cryptography;

namespace TelteLor
{
	// 조금씩 들어오는 데이터의 SHA-1을 계산한다.
	// Initialize() -> HashCore(...) 여러 번 -> HashFinal() (20 bytes). HashFinal 뒤에는 처음 상태로 돌아간다.
	public class SHA1Managed2
	{
		private IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);

		public void Initialize()
		{
			// 진행 중이던 값을 버리고 새로 시작한다.
			hash.GetHashAndReset();
		}

		public void HashCore(byte[] array, int ibStart, int cbSize)
		{
			hash.AppendData(array, ibStart, cbSize);
		}

		public byte[] HashFinal()
		{
			return hash.GetHashAndReset();
		}
	}
}
