using System;

namespace TelteLor.Scene
{
	// 에셋 번들 종류. ToString() 이름이 URL, 캐시 파일 이름, ab_ver.json 키가 된다.
	// 순서는 AssetManager.is_divided / is_dynamic 배열의 인덱스와 맞아야 한다.
	public enum AssetType
	{
		effect = 0,		// divided: no,  dynamic: yes
		shader,			// divided: no,  dynamic: no
		monster,		// divided: yes, dynamic: yes
		char_warrior,	// divided: no,  dynamic: yes
		char_archer,	// divided: no,  dynamic: yes
		char_wizard,	// divided: no,  dynamic: yes
		guardian,		// divided: yes, dynamic: yes
		scene,			// divided: yes, dynamic: yes
		movie,			// divided: yes, dynamic: yes
		etc,			// divided: no,  dynamic: no
	}

	public static class AssetTypeExtension
	{
		// 루프 상한 (for i = 0; i < GetLastValue; ++i)으로 쓰이므로
		// 마지막 멤버 값 + 1 (= 멤버 수)을 T로 돌려준다.
		public static T GetLastValue<T>(this AssetType type)
		{
			int last = 0;
			foreach (AssetType t in Enum.GetValues(typeof(AssetType)))
			{
				if ((int)t > last)
				{
					last = (int)t;
				}
			}

			return (T)Convert.ChangeType(last + 1, typeof(T));
		}
	}
}
