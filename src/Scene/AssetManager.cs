/*
 * Downloads, unpacks and loads the game's asset bundles on Android, then hands individual assets
 * to callers through a single persistent component. PrepareSingleton must run first: it creates
 * the instance, sets the base download URL and starts the bundle cache. Check_n_Load fetches the
 * version and checksum tables, then walks each asset type. For each type it queues missing bundle
 * indices, drains them with download workers feeding one uncompress worker, and reports through
 * polled fields such as load_complete and check_result. Afterwards the static Load helpers map an
 * asset name to a hash index, load that bundle once into dic_assets, and pull the asset out of it.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;

namespace TelteLor.Scene
{
	public class AssetManager : MonoBehaviour
	{
		/// <summary>
		/// Java class whose static GetPluginInstance method supplies the native plugin object used
		/// by GetPlugin.
		/// </summary>
		private const string plugin_name = "com.evlerel.Common.GStoneCommon";
		
		public static string service_type = "1";
		
		public static string patch_version = "5";
		
		//HashIndex Count
		public static int asset_hash_count = 10;
		
		/// <summary>
		/// Indexed by (int)AssetType. True means the type is split into asset_hash_count bundles
		/// chosen by MakeHashIndex; false means the type has one bundle at index 0.
		/// </summary>
		public static bool[] is_divided = {false,false,true,false,false,false,true,true,true,false};
		
		/// <summary>
		/// Indexed by (int)AssetType. False means each bundle of the type is loaded while checking
		/// or uncompressing and kept in dic_assets; true means it is only loaded on demand by
		/// _PrepareBundle.
		/// </summary>
		public static bool[] is_dynamic = {true,false,true,true,true,true,true,true,true,false};
		
		/// <summary>
		/// Loaded bundles keyed by type, then by hash index. Every path checks this map before
		/// loading, so each bundle is opened at most once per lookup.
		/// </summary>
		public Dictionary<AssetType,Dictionary<int,AssetBundle>> dic_assets = new Dictionary<AssetType, Dictionary<int, AssetBundle>>();
		
		/// <summary>
		/// Creates and registers an empty inner map the first time a type is asked for. Callers can
		/// therefore add to the returned map without a null check.
		/// </summary>
		public Dictionary<int,AssetBundle> GetBundleDic(AssetType t)
		{
			Dictionary<int,AssetBundle> v;
			if(dic_assets.TryGetValue(t,out v)==false)
			{
				v = new Dictionary<int,AssetBundle>();
				
				dic_assets.Add(t,v);
			}
			
			return v;
		}
		
		/// <summary>
		/// Attaches the calling thread to the JNI environment before touching Java, and disposes
		/// only the class wrapper. The returned instance belongs to the caller, which is why
		/// get_free_space wraps it in using.
		/// </summary>
		public static AndroidJavaObject GetPlugin()
		{
			AndroidJNI.AttachCurrentThread();
			AndroidJavaClass plugin = new AndroidJavaClass(plugin_name);
			AndroidJavaObject object_instance = plugin.CallStatic<AndroidJavaObject>("GetPluginInstance");
			plugin.Dispose();
			return object_instance;
		}
		
		public void get_free_space(string path)
		{
			using (AndroidJavaObject plugin = GetPlugin())
				plugin.Call("get_free_space",path);
		}
		
		bool get_free_space_process = false;
		
		long current_free_space = 0;
		
		/// <summary>
		/// Starts the query and returns a coroutine that callers can yield on until OnGetFreeSpace
		/// reports back.
		/// </summary>
		public Coroutine GetFreeSpace(string path)
		{
			return StartCoroutine(_GetFreeSpace(path));
		}
		
		IEnumerator _GetFreeSpace(string path)
		{
			get_free_space_process = true;
			
			get_free_space(path);
			
			// Polls every 0.1 s. Only OnGetFreeSpace clears the flag, so this wait lasts until
			// that reply arrives.
			while(get_free_space_process)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		/// <summary>
		/// Reads "free_space" from the JSON reply and stores it before clearing the flag.
		/// GetCurrentFreeSpace then returns this value once the wait in _GetFreeSpace ends.
		/// </summary>
		public void OnGetFreeSpace(string json_data)
		{
			JsonDic json_dic = Json.Deserialize(json_data) as JsonDic;
			long free_space = json_dic.GetLong("free_space");
			
			get_free_space_process = false;
			
			current_free_space = free_space;
		}
		
		public long GetCurrentFreeSpace()
		{
			return current_free_space;
		}
		
		string download_url = null;
		
		/// <summary>
		/// Falls back to the local streaming assets folder only while download_url is null or
		/// empty. For example, "ab_ver.json" becomes streamingAssetsPath +
		/// "/asset_bundles/ab_ver.json"; otherwise the path is joined to download_url with a slash.
		/// </summary>
		public string MakeURL(string path)
		{			
			if(string.IsNullOrEmpty(download_url))
			{
				return Application.streamingAssetsPath+"/asset_bundles/"+path;
			}
			
			return download_url + "/" + path;
		}
		
		public void SetDownloadUrl(string url)
		{
			download_url = url;
		}
		
		public string GetDownloadUrl()
		{
			return download_url;
		}
		
		bool check_result = false;
		
		bool load_complete = false;
		
		string check_result_desc;
		
		int cur_down_asset_index = 0;
		
		/// <summary>
		/// Counts bundles fully downloaded and uncompressed during the current Check_n_Load run. It
		/// is reset to 0 at the start of each run.
		/// </summary>
		public class Check_n_Load_Result
		{
			public int download_count;
		}
		
		public Check_n_Load_Result check_n_load_result = new Check_n_Load_Result();
		
		/// <summary>
		/// Shared progress object behind GetCurrentProgress and GetCurrentDownloadDesc. Worker
		/// coroutines write to it only when a type needs a single download.
		/// </summary>
		DownloadFileResult download_result = new DownloadFileResult();
		
		/// <summary>
		/// Set by Check_n_Load(AssetType, bool) for whichever caller drives it with MoveNext. It
		/// must be read right after that enumerator finishes.
		/// </summary>
		bool single_check_n_load_result = false;
		
		int total_asset_count = 0;

		static private AssetManager instance = null;

		static private string asset_bundle_cache_encrypt_key = null;

		/// <summary>
		/// Returns null until PrepareSingleton has run, so every static Load helper below depends
		/// on that call having happened.
		/// </summary>
		static public AssetManager GetInstance()
		{
			return instance;
		}
		
		/// <summary>
		/// Only the first call does anything. A later call with a different encrypt_key is ignored
		/// and keeps the key and URL already set.
		/// </summary>
		static public void PrepareSingleton(string encrypt_key)
		{
			if (instance == null)
			{
				GameObject single_ton_object = new GameObject();
				single_ton_object.name = "AssetManager";
				
				instance = single_ton_object.AddComponent<AssetManager>();
				// Keeps the component and its running coroutines alive across scene loads.
				DontDestroyOnLoad(instance.gameObject);

				instance.SetDownloadUrl("http://203.0.113.51:10080/sample/AOS100");

				asset_bundle_cache_encrypt_key = encrypt_key;
				// Runs the cache setup as a coroutine on this instance. AssetBundleCache.instance
				// may therefore still be null briefly after this returns, which is why
				// _PrepareBundle checks it.
				instance.StartCoroutine(AssetBundleCache.InitSingleton(asset_bundle_cache_encrypt_key));
			}
		}
		
		bool cancel_predownload = false;

		bool preparing_bundle = false;
		
		JsonDic server_list = new JsonDic();
		
		private void Start()
		{

		}
		
		private void Update()
		{
			
		}
		
		/// <summary>
		/// Sums the UTF-16 code units and takes the remainder by asset_hash_count. For example,
		/// "ab" gives 97+98 = 195, and 195 % 10 = 5. Any string with the same characters in any
		/// order maps to the same bundle.
		/// </summary>
		public static int MakeHashIndex(string str)
		{
			int value = 0;
			foreach(char c in str)
			{
				value += (int)c;
			}

			return value%asset_hash_count;
		}

		/// <summary>
		/// Normalises the name per type so that variants land in the same bundle. Types that never
		/// split return 0 directly.
		/// </summary>
		public static int MakeHashIndex(string str, AssetType asset_type)
		{
			//지속적 업데이트가 필요
			if (asset_type == AssetType.guardian)
			{
				// Removes the UI and field prefixes so that all uses of one guardian share a hash.
				str = str.Replace("mainui_",string.Empty);
				str = str.Replace("field_",string.Empty);
				
				//ex) character_boss_16level_Z003_wj_d -> character_boss_16level_Z003_wj
				str = str.Substring(0, str.Length - 2);
			}
			else if (asset_type == AssetType.monster)
			{
				// Lets boss and regular versions of a monster share a bundle.
				str = str.Replace("_boss",string.Empty);
			}
			else if (asset_type == AssetType.etc)
			{
				return 0;
			}
			else if (asset_type == AssetType.shader)
			{
				return 0;
			}
			else if (asset_type == AssetType.movie)
			{
				return 0;
			}
			else if (asset_type == AssetType.char_archer
			         || asset_type == AssetType.char_warrior
			         || asset_type == AssetType.char_wizard)
			{
				return 0;
			}
			else if (asset_type == AssetType.scene)
			{
				//맵 에셋 중 공통 부분(배경바닥타일)을 하나로 묶기 위해 제거
				str = str.Replace("_night",string.Empty);
				str = str.Replace("_ice",string.Empty);
				str = str.Replace("_blue",string.Empty);
				str = str.Replace("_rain",string.Empty);
				str = str.Replace("_sunset",string.Empty);
				str = str.Replace("_red",string.Empty);
				str = str.Replace("_Raid",string.Empty);
				
				//레이드에서 사용되는 맵(공통)
				str = str.Replace("_burn",string.Empty);
				
				//일반 필드도 같은 스테이지 에셋을 사용함.
				str = str.Replace("_a",string.Empty);
			}
			
			// For example, a scene named "stage_night_a" is reduced to "stage" before hashing, so
			// all of its variants share one bundle index.
			return MakeHashIndex(str);
		}
		
		/// <summary>
		/// Builds the file name used both as the checksum table key and for the bundle; for
		/// example, scene with index 3 gives "scene_android.dlu_3".
		/// </summary>
		public string MakeAssetName(AssetType type, int hash_index)
		{
			return type.ToString()+"_android.dlu_"+hash_index;
		}
		
		public IEnumerable<string> GetServerList()
		{
			return server_list.Keys;
		}
		
		public string GetServerAddr(string server_name)
		{
			return server_list.GetString(server_name);
		}
		
		/// <summary>
		/// On a request error, server_list keeps its previous contents. On success it is replaced
		/// by the parsed object, which is null if the JSON is not an object.
		/// </summary>
		public IEnumerator Load_ServerListTable()
	    {
			string json_url = MakeURL("server_list.json");
			
			using (var www = new WWW(json_url))
	       	{
				yield return www;
				
				if(www.error!=null)
				{
					Debug.LogError("load server list table fail : " + json_url);
				}
				else
				{
					Debug.Log("load server list table:"+www.text);
		
					server_list = Json.Deserialize(www.text) as JsonDic;
				}
			}
		}
		
		/// <summary>
		/// Clears the success flag first so that a stale true from an earlier run can't satisfy the
		/// wait in Check_AssetUpdate.
		/// </summary>
		public IEnumerator Load_VersionTable()
		{
			version_table_read_result = false;
			
			string json_url = MakeURL("ab_ver.json");
			
			using (var www = new WWW(json_url))
	       	{
				yield return www;
				
				if(www.error!=null)
				{
					Debug.LogError("load version table fail : " + json_url);
					
					//Crucial Error
					check_result_desc = MultiLangTable.GetString("CDN_ERROR_LOAD_VERSION_TABLE_FAIL");
				}
				else
				{				
					Debug.Log("load version table:"+www.text);
		
					version_table = Json.Deserialize(www.text) as JsonDic;
					version_table_read_result = true;
				}
			}
			// Counted on both success and failure, so Check_AssetUpdate can tell that this request
			// has finished either way.
			table_load_done_count++;
		}
		
		bool version_table_read_result = false;
		
		int table_load_done_count = 0;
		
		JsonDic version_table = null;
		
		/// <summary>
		/// Returns 1 while no version table has been loaded; otherwise returns the table entry for
		/// the type name.
		/// </summary>
		public int GetVersion(string name)
		{
			if(version_table==null)
			{
				return 1;
			}
			
			return version_table.GetInt(name);
		}
		
		//description for checksum table
		//called AssetType and hash index
		//getting checksum from checksum_table to activate "MakeAssetName"

		public IEnumerator Load_ChecksumTable()
		{
			// Mirrors Load_VersionTable: reset the flag, fetch, parse on success, and count
			// completion either way.
			checksum_table_read_result = false;
			
			string json_url = MakeURL("checksum.json");
			
			using (var www = new WWW(json_url))
	       	{
				yield return www;
				
				if(www.error!=null)
				{
					Debug.LogError("load checksum table fail : " + json_url);
					
					//Crucial Error
					check_result_desc = MultiLangTable.GetString("CDN_ERROR_LOAD_CHECKSUM_TABLE_FAIL");
				}
				else
				{				
					Debug.Log("load checksum table: "+www.text);
		
					checksum_table = Json.Deserialize(www.text) as JsonDic;
					checksum_table_read_result = true;
				}
			}
			table_load_done_count++;
		}
		
		bool checksum_table_read_result = false;
		
		JsonDic checksum_table = null;
		
		/// <summary>
		/// Returns an empty string if the checksum table is not loaded yet.
		/// </summary>
		public string GetChecksum(AssetType type, int hash_index)
		{
			string file_name = MakeAssetName(type,hash_index);
			
			if(checksum_table==null)
			{
				return string.Empty;
			}
			
			return checksum_table.GetString(file_name);
		}
		
		bool asset_bundle_prepared = false;
		bool start_download = false;

		bool updated_movie_asset = false;

		/// <summary>
		/// Starts both table loads in parallel and polls every 0.1 s. It stops when both succeed or
		/// when both have reported done. On failure it sets check_result false and load_complete
		/// true; on success it leaves both untouched for the caller.
		/// </summary>
		public IEnumerator Check_AssetUpdate()
		{
			//version check
			//Start Version & Checksum Download
			table_load_done_count = 0;
			StartCoroutine(Load_VersionTable());
			StartCoroutine(Load_ChecksumTable());
			
			//Waiting until both loads end (success or fail)
			while(true)
			{
				yield return new WaitForSeconds(0.1f);
				
				if(version_table_read_result==true && checksum_table_read_result==true)
				{
					Debug.Log("version, checksum table read done");
					break;
				}
				
				if(table_load_done_count >= 2)
				{
					break;
				}
			}
		    //Check Failed
			if(version_table_read_result==false || checksum_table_read_result==false)
			{
				check_result_desc = MultiLangTable.GetString("CDN_ERROR_LOAD_VERSION_CHECKSUM_TABLE_FAIL");
			    Debug.LogError(check_result_desc);
			    check_result = false;
				load_complete = true;

			    yield break;
			}
		}
		
		/// <summary>
		/// Drives the nested enumerators by hand and re-yields each Current value, so their
		/// WaitForSeconds and coroutine yields still pause this coroutine. Callers poll IsComplete,
		/// then read GetCheckResult and GetCheckResultDesc.
		/// </summary>
		public IEnumerator Check_n_Load(bool is_slow_unzip)
		{
		    load_complete = false;
		    var ie = Check_AssetUpdate();
		    while (ie.MoveNext())
		    {
		        yield return ie.Current;
		    }
		    //Check Failed : version or checksum table not loaded
		    if(version_table_read_result==false || checksum_table_read_result==false)
		    {
		        yield break;
		    }
		    
			AssetType asset_type = AssetType.effect;
			
			int total_asset_count = 0;
			// Each divided type adds asset_hash_count and every other type adds 1. For example,
			// three types flagged false, false, true give 1+1+10 = 12. This total drives
			// download_result.total_count.
			for (int i = 0; i < asset_type.GetLastValue<int>(); ++i)
			{
				if (is_divided[i])
				{
					total_asset_count += asset_hash_count;
				}
				else
				{
					total_asset_count += 1;
				}
			}
			
			this.total_asset_count = total_asset_count;
			
			cur_down_asset_index = 0;
			check_result = false;
			download_result.check_n_load_status = string.Format("Checking... {0}",asset_type.ToString());
			check_n_load_result.download_count = 0;
			
			// asset_type starts at AssetType.effect and is incremented after each pass, while i
			// counts passes. The first type that fails stops the whole run.
			for (int i = 0; i < asset_type.GetLastValue<int>(); ++i)
			{
				var ie2 = Check_n_Load(asset_type,is_slow_unzip);
				while (ie2.MoveNext())
				{
					yield return ie2.Current;
				}
				
				if (single_check_n_load_result == false)
				{
					Debug.LogError("check_n_load asset bundle fail : "+(AssetType)i);
					check_result_desc = MultiLangTable.GetString("CDN_ERRER_CHECK_FAIL");
					check_result = false;
					load_complete = true;
					yield break;
				}
				asset_type++;
			}
			
			// Runs only after every type passed, then sets check_result to true.
			AssetBundleCache.instance.SaveVersionTable(version_table);
			
			check_result = true;
			load_complete = true;
		}
		
		IEnumerator _PreDownload_AssetBundles()
		{
			predownload_complete = false;
			cancel_predownload = false;
			
			// Waits for any bundle preparation in progress before starting, using the same flag
			// _PrepareBundle holds.
			while(preparing_bundle)
			{
				yield return new WaitForSeconds(0.01f);
			}
			
			AssetType asset_type = AssetType.effect;
			int total_asset_count = 0;
			for(int i = 0; i < asset_type.GetLastValue<int>(); ++i)
			{
				if(is_divided[i])
				{
					total_asset_count += asset_hash_count;
				}
				else
				{
					total_asset_count += 1;
				}
			}
			
			this.total_asset_count = total_asset_count;
			cur_down_asset_index = 0;
			
			for(int i = 0; i < asset_type.GetLastValue<int>();++i)
			{
				// Cancellation is only checked between types, so a type that is already
				// downloading finishes first.
				if(cancel_predownload)
				{
					predownload_complete = true;
					yield break;
				}
				
				var ie2 = Check_n_Load(asset_type,false);
				while(ie2.MoveNext())
				{
					yield return ie2.Current;
				}

				if (single_check_n_load_result == false)
				{
					Debug.LogError("check_n_load asset bundle fail : "+(AssetType)i);
					// Every exit path sets predownload_complete to true, because
					// _Cancel_PreDownload_AssetBundles waits on it.
					predownload_complete = true;
					yield break;
				}
				
				asset_type++;
			}
			
			predownload_complete = true;
		}
	
		/// <summary>
		/// Raises the cancel flag, then polls every 0.1 s until the predownload loop has exited.
		/// Because predownload_complete starts true, this returns at once when no predownload is
		/// running.
		/// </summary>
		IEnumerator _Cancel_PreDownload_AssetBundles()
		{
			cancel_predownload = true;
			download_result.check_n_load_status = string.Format("Checking...");
			
			while(predownload_complete == false)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}

		bool predownload_complete = true;

		/// <summary>
		/// Reports through result instead of a return value. result.result is true only when a
		/// bundle was found in dic_assets or loaded from the cache.
		/// </summary>
		public IEnumerator _PrepareBundle(AssetType type, int hash_index, AssetBundle_LoadFromFile_Result result)
		{
			if (AssetBundleCache.instance == null)
			{
				Debug.Log("AssetbundleCache.instance is null");
				result.asset_bundle = null;
				result.result = false;
				yield break;
			}

			// preparing_bundle serialises preparations: other callers poll every 0.01 s. There is
			// no yield between leaving this loop and setting the flag, so two coroutines on the
			// main thread can't both pass it.
			while (preparing_bundle)
			{
				yield return new WaitForSeconds(0.01f);
			}
			
			preparing_bundle = true;
			result.asset_bundle = null;
			result.result = false;

			Dictionary<int, AssetBundle> dic_asset_bundle = GetBundleDic(type);

            AssetBundle loaded = null;
		    if (dic_asset_bundle.TryGetValue(hash_index, out loaded))
		    {
                result.asset_bundle = loaded;
		        result.result = true;
		        // Releases the flag on the early return too, or every later preparation would wait
		        // forever.
		        preparing_bundle = false;
		        yield break;
		    }

		    Debug.Log("try load asset bundle : " + type + "_" + hash_index);
			// Loads from the local cache with false as the third argument; the process workers
			// pass true. Only a non-null bundle is stored, so failures are retried on the next
			// call.
			yield return StartCoroutine(AssetBundleCache.instance.LoadFromFile(type, hash_index, false, result));
            if (result.result)
            {
                if (result.asset_bundle != null)
                {
                    dic_asset_bundle.Add(hash_index, result.asset_bundle);
                }
            }
			
			preparing_bundle = false;
			yield return null;
		}

		public void Start_PreDonwload_AssetBundles()
		{
			StartCoroutine(_PreDownload_AssetBundles());
		}
		
		public Coroutine Stop_PreDownload_AssetBundles()
		{
			return StartCoroutine(_Cancel_PreDownload_AssetBundles());
		}
		
		/// <summary>
		/// Hashes the scene name with the scene rules in MakeHashIndex, so variants such as
		/// "_night" share one bundle.
		/// </summary>
		public Coroutine PrepareFieldScene(string scene_name, AssetBundle_LoadFromFile_Result r)
		{
			int hash_index = MakeHashIndex(scene_name,AssetType.scene);
			return PrepareBundle(AssetType.scene,hash_index,r);
		}

		public Coroutine PrepareBundle(AssetType type, int hash_index, AssetBundle_LoadFromFile_Result r)
		{
			return StartCoroutine(_PrepareBundle(type,hash_index,r));
		}
		
		static public Coroutine Load_n_Clone(string name, AssetType asset_type, AssetLoadResult r)
		{
			return GetInstance().StartCoroutine(_Load_n_Clone(name,asset_type,r));
		}
		
		/// <summary>
		/// Loads the asset as a GameObject and replaces r.obj_result with a new instance. If the
		/// loaded object is not a GameObject, r.obj_result is left as the load set it.
		/// </summary>
		static public IEnumerator _Load_n_Clone(string name, AssetType asset_type, AssetLoadResult r)
		{
			yield return AssetManager.Load(name,typeof(GameObject),asset_type,r);
			
			var prefab = r.obj_result as GameObject;
			if(prefab != null)
			{
				r.obj_result = GameObject.Instantiate(prefab);
			}
		}

        static public Coroutine LoadCharData(string name, int class_type, AssetLoadResult r)
        { 
			// Chooses the bundle type from the class number, using the mapping in
			// CharClassToAssetType.
			AssetType type = CharClassToAssetType(class_type);
			return GetInstance().StartCoroutine(_Load(name,typeof(GameObject),type,r));
        }

        /// <summary>
        /// Loads through the same path and bundle type as LoadCharData.
        /// </summary>
        static public Coroutine LoadCharEffectData(string name, int class_type, AssetLoadResult r)
        { 
            return LoadCharData(name,class_type, r);
        }

        static public Coroutine LoadCharAnimationData(string name, int class_type, AssetLoadResult r)
        { 
			return GetInstance().StartCoroutine(_LoadCharAnimationData(name,class_type,r));
        }
		
		static public Coroutine LoadCharData(string name, int class_type, Type t, AssetLoadResult r)
		{
			AssetType asset_type = CharClassToAssetType(class_type);
			return GetInstance().StartCoroutine(_Load(name,t,asset_type,r));
		}
		
		/// <summary>
		/// Strips any directory, adds the class prefix and loads the GameObject, then returns its
		/// animation clip instead. For example, class 2 and "Anim/run" load "archer@run". Class 4
		/// gets no prefix but still uses the wizard bundle.
		/// </summary>
		static public IEnumerator _LoadCharAnimationData(string name, int class_type, AssetLoadResult r)
		{
			r.obj_result = null;

			if(String.IsNullOrEmpty(name))
			{
				yield break;
			}

			//file dependency 
			//파일이 경로에 걸쳐 잇을 경우 parsing
			if(name.Contains("/"))
			{
				name = Path.GetFileName(name);
			}
			
			//character type에 따른 파일이름 붙이기
			string prefix = string.Empty;
			if (class_type == 1)
			{
				prefix = "warrior@";
			}
			else if (class_type == 2)
			{
				prefix = "archer@";
			}
			else if(class_type == 3)
			{
				prefix = "sorceress@";
			}
			
			// Waits for the nested load coroutine, which runs on the singleton, before reading
			// r.obj_result.
			yield return LoadCharData(prefix+name,class_type,r);

			GameObject char_object = null;

			//Animation data check 
			if(r.obj_result == null)
			{
				yield break;
			}
			else
			{
				char_object = r.obj_result as GameObject;
				
				// Clears the result when the object has no Animation or no clip, so callers only
				// ever see an AnimationClip or null.
				if (char_object.animation == null)
				{
					r.obj_result = null;
					yield break;
				}
				else if(char_object.animation.clip == null)
				{
					r.obj_result = null;
					yield break;
				}
			}

			r.obj_result = char_object.animation.clip;
		}

		static public Coroutine Load(string name, Type t, AssetType asset_type, AssetLoadResult r)
		{
			return GetInstance().StartCoroutine(_Load(name,t,asset_type,r));
		}
		
		/// <summary>
		/// Clears r.obj_result first, so any failure leaves it null. For example, "Assets/fx/hit"
		/// becomes "hit". It is hashed only for divided types; other types use bundle index 0.
		/// </summary>
		static public IEnumerator _Load(string name, Type t, AssetType asset_type, AssetLoadResult r)
		{
			r.obj_result = null;

			//asset dependency check
			//asset이 path에 걸쳐 있을 경우를 위해 parsing
		    if (name.Contains("/"))
		    {

		        name = Path.GetFileName(name);
		    }

			int asset_hash_index = 0;
			if (is_divided[(int)asset_type])
			{
				asset_hash_index = MakeHashIndex(name,asset_type);
			}
			
			AssetBundle_LoadFromFile_Result prepare_result = new AssetBundle_LoadFromFile_Result();
			yield return instance.PrepareBundle(asset_type, asset_hash_index, prepare_result);

			if (prepare_result.result == false || prepare_result.asset_bundle == null)
			{
				Debug.LogError("cannot load AssetBundle : "+asset_type+"_"+asset_hash_index);
				yield break;
			}

			// Looks the asset up by its bare name and type inside the prepared bundle.
			r.obj_result = prepare_result.asset_bundle.Load(name,t);
			yield return 0;
		}

		/// <summary>
		/// 1 gives char_warrior, 2 char_archer, and 3 or 4 char_wizard. Any other value falls back
		/// to char_warrior.
		/// </summary>
		static public AssetType CharClassToAssetType(int class_type)
		{
			// not found
			AssetType asset_type = AssetType.char_warrior;

			switch (class_type)
			{
			case 1:
				asset_type = AssetType.char_warrior;
				break;
			case 2:
				asset_type = AssetType.char_archer;
				break;
			case 3:
			case 4:
				asset_type = AssetType.char_wizard;
				break;
			}
			
			return asset_type;
		}

		public bool GetCheckResult()
		{
			return check_result;
		}
		
		public string GetCheckResultDesc()
		{
			return check_result_desc;
		}

		public bool IsComplete()
		{
			return load_complete;
		}

		public bool IsDownloadStart()
		{
			return start_download;
		}

		public bool IsUpdatedMovieAsset()
		{
			return updated_movie_asset;
		}
		
		/// <summary>
		/// Progress counters for the type being processed. Check_n_Load(AssetType, bool) resets
		/// them, and the worker coroutines advance them.
		/// </summary>
		int download_complete_count = 0;
		
		int uncompress_complete_count = 0;
		
		int download_sub_count = 0;
		
		public delegate void OnLoadComplete(UnityEngine.Object res_obj, string name, Type t, AssetType asste_type);
		
		bool download_fail = false;
		
		bool uncompress_fail = false;
		
		bool uncompress_completed = false;
		
		/// <summary>
		/// Work queues shared between the download workers and the single uncompress worker:
		/// indices flow from need_download_list to need_uncompress_list.
		/// </summary>
		Queue<int> need_download_list = new Queue<int>();
		
		Queue<int> need_uncompress_list = new Queue<int>();

		public float GetCurrentProgress()
		{
			if(download_result == null)
			{
				return 0.0f;
			}
			
			return download_result.percent;
		}

		public string GetCurrentDownloadDetail()
		{
			return string.Empty;
		}
		
		public string GetCurrentDownloadDesc()
		{
			return download_result.check_n_load_status;
		}
		
		/// <summary>
		/// Several copies may run at once for one type, each taking indices from the shared queue
		/// until it is empty or any worker has set download_fail.
		/// </summary>
		public IEnumerator Process_Download(AssetType type, int version)
		{
			int hash_index;
			
			while(need_download_list.Count>0 && !download_fail)
			{
				hash_index = need_download_list.Dequeue();

				DownloadFileResult download_result;
				// With more than one file to fetch, each file gets its own result object so
				// workers don't overwrite each other's status. Check_n_Load then fills the shared
				// progress object itself.
				if(download_sub_count > 1)
				{
					download_result = new DownloadFileResult();
				}else{
					download_result = this.download_result;
					download_result.check_n_load_status = string.Format("Downloading... {0}",type.ToString());
				}

				// Queries free space at the cache root before every file; a value below 30 stops
				// all workers with a disk-full message.
				yield return GetFreeSpace(AssetBundleCache.instance.GetCacheRoot());
				
				long freespace = GetCurrentFreeSpace();
				
				if(freespace < 30)
				{
					download_fail = true;
					download_result.result = false;
					check_result_desc = download_result.result_desc = MultiLangTable.GetString("CDN_ERROR_DISK_FULL");
					yield break;
				}
				
				// The trailing 5 is passed through unchanged to PreDownloadFile.
				yield return StartCoroutine(AssetBundleCache.instance.PreDownloadFile(type,hash_index,version,download_result,5));
				
				if(download_result.result == false)
				{
					Debug.Log("fail download");
					download_fail = true;
					check_result_desc = download_result.result_desc;
					break;
				}
				
				download_complete_count++;
				
				// Hands the finished file to Process_Uncompress. Only successful downloads reach
				// this point.
				need_uncompress_list.Enqueue(hash_index);
			}
		}

		/// <summary>
		/// The single consumer of need_uncompress_list. It exits on any download failure, on its
		/// own failure, or once it has handled download_sub_count files. It always sets
		/// uncompress_completed afterwards, which ends the wait in Check_n_Load.
		/// </summary>
		public IEnumerator Process_Uncompress(AssetType type, int version)
		{
			Dictionary<int,AssetBundle> dic_asset_bundle = GetBundleDic(type);
			
			int hash_index;
			
			while(true)
			{
				if(download_fail)
				{
					break;
				}
				
				if(uncompress_complete_count >= download_sub_count)
				{
					break;
				}
				
				// While downloads are still running the queue may be empty, so it waits 0.05 s and
				// checks again.
				if(need_uncompress_list.Count==0)
				{
					yield return new WaitForSeconds(0.05f);
					continue;
				}
				
				hash_index = need_uncompress_list.Dequeue();

				DownloadFileResult download_result;
				if(download_sub_count > 1)
				{
					download_result = new DownloadFileResult();
				}else{
					download_result = this.download_result;
					download_result.check_n_load_status = string.Format("Uncompressing... {0}",type.ToString());
				}
	
				yield return StartCoroutine(AssetBundleCache.instance.UncompressFile(type,hash_index,version,download_result));
				
				if(download_result.result == false)
				{
					Debug.Log("fail uncompress");
					uncompress_fail = true;
					check_result_desc = download_result.result_desc;
					break;
				}

				// Non-dynamic types are opened right after unpacking and kept in dic_assets,
				// matching what Check_n_Load does for cached files.
				if (!is_dynamic[(int)type])
				{
					AssetBundle_LoadFromFile_Result r = new AssetBundle_LoadFromFile_Result();
					yield return StartCoroutine(AssetBundleCache.instance.LoadFromFile(type, hash_index, true, r));
					if (r.result && r.asset_bundle != null)
					{
						dic_asset_bundle.Add(hash_index, r.asset_bundle);
					}
				}

				check_n_load_result.download_count++;
				uncompress_complete_count++;
			}
			
			uncompress_completed = true;
		}
		
		/// <summary>
		/// Checks every hash index of one type, fetches what is missing, and reports success or
		/// failure through single_check_n_load_result, which starts false.
		/// </summary>
		public IEnumerator Check_n_Load(AssetType type, bool is_slow_unzip)
		{
			single_check_n_load_result = false;
			
			int hash_count;
			
			if(is_divided[(int)type])
			{
				hash_count = asset_hash_count;
			}
			else
			{
				hash_count = 1;
			}

			Dictionary<int,AssetBundle> dic_asset_bundle = GetBundleDic(type);

			download_result.check_n_load_status = string.Format("Checking...");
			
			need_download_list.Clear();

			need_uncompress_list.Clear();
			
			download_fail = false;
			
			uncompress_fail = false;
			
			int version = GetVersion(type.ToString()); 
			
			// Indices already in dic_assets are skipped. Cached indices are loaded now only for
			// non-dynamic types, and the rest are queued for download.
			for(int i = 0; i < hash_count; ++i)
			{
				if (dic_asset_bundle.ContainsKey(i))
				{
					continue;
				}

				if (AssetBundleCache.instance.IsCached(type, i, version))
				{
					if (!is_dynamic[(int)type])
					{
						AssetBundle_LoadFromFile_Result r = new AssetBundle_LoadFromFile_Result();
                        yield return StartCoroutine(AssetBundleCache.instance.LoadFromFile(type, i, false, r));
						if (r.result)
						{
							if (r.asset_bundle != null)
							{
								dic_asset_bundle.Add(i, r.asset_bundle);
							}
						}
					}
				}
				else
				{
					need_download_list.Enqueue(i);
				}
			}

			// Nothing to fetch counts as success, and the version is not saved again.
			if(need_download_list.Count==0)
			{
				single_check_n_load_result = true;
				yield break;
			}
			
			start_download = true;
			download_complete_count = 0;
			uncompress_complete_count = 0;
			// Process_Uncompress stops after this many files, so it must be set before the workers
			// start.
			download_sub_count = need_download_list.Count;
			int asset_begin_count = cur_down_asset_index;
			download_result.cur_index = cur_down_asset_index;
			download_result.total_count = total_asset_count;
			uncompress_completed = false;

			int j;

			// Divided types get three parallel download workers, and a single-bundle type gets
			// one.
			if(hash_count > 1)
			{
				for(j = 0; j < 3; ++j)
				{
					StartCoroutine(Process_Download(type,version));
				}
			}
			else
			{
				StartCoroutine(Process_Download(type,version));
			}
			
			//1set of download & uncompress
			StartCoroutine(Process_Uncompress(type,version));

			while(uncompress_completed==false)
			{
				download_result.cur_index = asset_begin_count + uncompress_complete_count;
				
				if (hash_count > 1)
				{
					// Each phase counts for half the percentage, using integer division. For
					// example, with hash_count 10, 4 downloads and 2 uncompresses give 20 + 10 =
					// 30, and the status shows (6/20).
					download_result.percent = (download_complete_count*50/hash_count) + (uncompress_complete_count*50/hash_count);
					download_result.check_n_load_status = string.Format("Downloading... {0} ({1}/{2})",type.ToString(), uncompress_complete_count+download_complete_count, hash_count+hash_count);
				}
				yield return new WaitForSeconds(0.05f);
			}
			
			if(download_fail || uncompress_fail)
			{
				Debug.Log("fail : " + download_fail + " : " + uncompress_fail);
				yield break;
			}

			// Advances the overall index only after success, so the next type's progress continues
			// from here.
			cur_down_asset_index += hash_count;
			
			if(type==AssetType.movie)
			{
				updated_movie_asset = true;
			}
			
			// Records the type's version in the cache only after all of its files have been
			// fetched and uncompressed.
			AssetBundleCache.instance.SaveSingleVersion(type, GetVersion(type.ToString()));

			single_check_n_load_result = true;
			
			yield break;
		}
	}
}
