/*
 * A singleton that caches PictureData by file path. It loads one picture at a time in a coroutine,
 * first from a disk cache under the temporary cache path and otherwise by download. It frees
 * unused assets from time to time. PrepareSingleton must run before the static GetPictureData
 * calls, which use instance directly. PictureData starts loads through LoadPicture and reports
 * unloads through AddUnloadedPictureCount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelteLor.UI
{
	public class PictureDataManager : MonoBehaviour
	{
		public static PictureDataManager instance;
		public Texture default_picture;

		/// <summary>
		/// Set in LoadPicture and cleared when the coroutine ends. PictureData reads it to keep
		/// loads from overlapping.
		/// </summary>
		bool is_loading;
		float next_check_time;
		int unloaded_picture_count;
		Dictionary<string, PictureData> dicData = new Dictionary<string, PictureData>();

		public static void PrepareSingleton()
		{
			if( instance == null )
			{
				GameObject obj = new GameObject();
				obj.name = "PictureDataManager";

				// Awake runs during AddComponent and marks the object to survive scene loads.
				instance = obj.AddComponent<PictureDataManager>();

				//캐시디렉토리 미리 만들기
				string path = Application.temporaryCachePath + "/picture";
				if( System.IO.Directory.Exists( path ) == false )
				{
					System.IO.Directory.CreateDirectory( path );
				}
			}
		}

		void Awake()
		{
			DontDestroyOnLoad(gameObject);

			next_check_time = Time.time + 5.0f;
		}

		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{
			// Every five seconds, if more than 10 pictures have unloaded since the last purge,
			// unused assets are freed. For example, 11 unloads trigger a purge and reset the count
			// to 0.
			if (Time.time >= next_check_time)
			{
				//사용되지 않는 텍스쳐 해제
				if (unloaded_picture_count > 10)
				{
					Resources.UnloadUnusedAssets();
					unloaded_picture_count = 0;
				}

				next_check_time = Time.time + 5.0f;
			}
		}

		public bool IsLoading()
		{
			return is_loading;
		}

		public void AddUnloadedPictureCount()
		{
			++unloaded_picture_count;
		}

		IEnumerator _LoadPicture( PictureData picData )
		{
			//캐시 파일이 있는지를 확인
			if( System.IO.File.Exists(PictureDataManager.MakePictureFilePath(picData.file_path)) == true )
			{
				// If the cached file exists but cannot be decoded, the code falls through to a
				// download.
				Texture2D tex = LoadTextureFromFile( picData.file_path );
				if (tex != null)
				{
					picData.OnLoad(tex);
					is_loading = false;
					yield break;
				}
			}

			//다운로드
			using (WWW www = new WWW( picData.url ))
			{
				// Yielding the request waits until the download finishes.
				yield return www;

				if (string.IsNullOrEmpty(www.error) == true )
				{
					picData.OnLoad(www.texture);
					// The raw downloaded bytes are saved, so the next load for this file path
					// reads from disk.
					SaveTextureToFile(picData.file_path, www.bytes);
				}
				else
				{
					Debug.LogWarning("Hey Look " + picData.url + "(" + www.error + ")");
					picData.OnLoadFail();
				}
			}

			is_loading = false;
		}

		public static string MakePictureFilePath(string p)
		{
			return Application.temporaryCachePath + "/picture/" + p;
		}

		Texture2D LoadTextureFromFile(string p)
		{
			string filePath = PictureDataManager.MakePictureFilePath(p);

			if( System.IO.File.Exists(filePath) == false )
			{
				Debug.LogWarning("can't load texture from file (not exits):" + filePath);
				return null;
			}

			byte[] content = System.IO.File.ReadAllBytes(filePath);
			// The 256 size is only a starting value, because LoadImage resizes the texture to the
			// decoded image.
			Texture2D t = new Texture2D(256, 256);

			if (t.LoadImage(content) == false)
			{
				Debug.LogError("can't load texture from file:" + filePath);
				Destroy(t);
				return null;
			}


			if (Application.isEditor)
			{
				Debug.Log(filePath);

			}

			// The pixels are copied into a new texture with no mipmaps, and the decoded texture is
			// then destroyed.
			Texture2D tex = new Texture2D(t.width, t.height, t.format, false);
			tex.SetPixels32(t.GetPixels32(0));
			tex.Apply();
			Destroy(t);

			return tex;
		}

		void SaveTextureToFile(string p, byte[] file_data)
		{
			string filePath = PictureDataManager.MakePictureFilePath(p);

			try
			{
				// A failed write is only logged. The texture already loaded stays in use.
				System.IO.File.WriteAllBytes(filePath, file_data);
			}catch
			{
				Debug.LogError("picture save fail : " + filePath);
			}
		}

		public Coroutine LoadPicture( PictureData picData )
		{
			// This must be set before StartCoroutine. On a cache hit the coroutine finishes inside
			// that call and clears the flag.
			is_loading = true;
			picData.OnLoading();

			return StartCoroutine( _LoadPicture( picData ) );
		}

		public static PictureData GetPictureData( string uri, string file_path )
		{
			// The manager's default_picture serves as the placeholder until the picture loads.
			return GetPictureData( uri, file_path, instance.default_picture );
		}

		public static PictureData GetPictureData( string uri, string file_path, Texture defaultTexture )
		{
			//딕셔너리에서 이미 로딩된 텍스쳐라면 리턴
			PictureData picData;
			// The first caller for a file path decides its url and default texture. Later calls
			// with the same path get that same entry, so Add never sees a duplicate key.
			if (instance.dicData.TryGetValue(file_path, out picData))
			{
				return picData;
			}

			//새로 만든다. (실제 다운로드는 이제 시작하지 않는다 
			picData = new PictureData(uri, file_path, defaultTexture);
			instance.dicData.Add(file_path, picData);

			return picData;
		}
	}
}
