using UnityEngine;
using System.Collections;
using TelteLor.MiniJSON;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

// 다운로드 가능한 에셋을 파일로 캐슁하고, 
// 캐슁된 파일을 읽어드린다.
namespace TelteLor.Scene
{
    public class AssetBundleCache
    {
        public static string encrypt_key;
        JsonDic version_table = null;
        JsonDic file_position_table = new JsonDic();
        
        private static AssetBundleCache _instance = null;
        public static AssetBundleCache instance
        {
	        get
	        {
                if( AssetBundleCache._instance == null )
                     Debug.Log( "AssetBundleCache._instance is null" );                
		        return AssetBundleCache._instance;
	        }
        }

        public static IEnumerator InitSingleton( string key )
        {
            if( AssetBundleCache._instance == null )
            {
                Debug.Log( "AssetBundleCache.InitSingleton" );
                AssetBundleCache.encrypt_key = key;
                AssetBundleCache._instance = new AssetBundleCache();
                yield return AssetManager.GetInstance().StartCoroutine( AssetBundleCache._instance.Init() );
            }
            else
                yield return null;
        }

        public string GetCacheRoot()
        {
            return Application.persistentDataPath + "/res_caches";
        }

        public string GetFullBuildRoot()
        {
            var obb_path = GooglePlayDownloader.GetMainOBBPath( GooglePlayDownloader.GetExpansionFilePath( ));
            if( obb_path == null )
                return null;
            return "jar:file://" + obb_path + "!/res_caches";
        }

        public IEnumerator Init()
        {
            // 캐슁 폴더를 읽어드린다. 
            // 없으면 만들어준다.
            if( Directory.Exists( GetCacheRoot() ) == false )
                Directory.CreateDirectory( GetCacheRoot() );

            yield return AssetManager.GetInstance().StartCoroutine( LoadVersionTable() );
        }

        // 내부 버전 테이블 파일 이름을 리턴.
        string GetVersionTableFileName()
        {
            return GetCacheRoot() + "/" + KYUtil.GetMD5HashFromString( "ab_ver.json" );
        }

        string GetVersionTableFileName_FullBuild()
        {
            if( GetFullBuildRoot() == null )
                return null;
            
            return GetFullBuildRoot() +  "/ab_ver.json" ;
        }

        // 버전 테이블을 읽어드림.
        IEnumerator LoadVersionTable()
        {
            string  file_name = GetVersionTableFileName();
            string full_build_file_name = GetVersionTableFileName_FullBuild();

            var load_file = file_name;
	        var full_build_ver_json = new JsonDic();			
            if( System.IO.File.Exists( file_name ) == false 
                && full_build_file_name != null 
                    && System.IO.File.Exists( full_build_file_name ) == true )
            {
                Debug.Log( "V.Must Download but Use Default AB:" + AssetBundleCache.instance.GetFullBuildRoot() + "/ab_ver.json" );
                while( true )
                {
                    Debug.Log( "load full_build_file_name : " + full_build_file_name);
                    var www = new WWW( full_build_file_name );
                    yield return www;
			
                    Debug.Log( "V.Loading fullbuild AB" );                
                    full_build_ver_json = Json.Deserialize( www.text ) as JsonDic;
                    www.Dispose();
                    if( full_build_ver_json != null )
                        break;
                    Debug.Log( "retry ab_ver AB" );
                    yield return new WaitForSeconds( 1 );
                }
                load_file = full_build_file_name;
                Debug.Log( "Use fullbuild ab_ver file:" + load_file );
            }
	        if ( full_build_ver_json == null )
	        {
	 		        Debug.Log( "full_build_ver_json == null");
	        }
            // 파일 위치 테이블 : 1 = 캐시 폴더에 내려받은 타입, 없음 = OBB(풀빌드)에 있는 타입.
            file_position_table = new JsonDic();
            if( GameInfo.instance.game_mode == GameInfo.GameMode.Game_Normal )
            {
                version_table = JsonDic.ReadFromFile( file_name, encrypt_key );
                // 캐시 폴더의 버전 테이블에 적힌 타입은 이미 내려받은 것.
                if( version_table != null )
                    foreach( var type_str in version_table.Keys )
                        file_position_table.Add( type_str, 1.0 );
            }
            else if( GameInfo.instance.game_mode == GameInfo.GameMode.Game_Test )
            {
                version_table = JsonDic.ReadFromFile( full_build_file_name );
            }
            else 
            {
                Debug.Log( "Error : GameInfo.instance.game_mode none");
                version_table = full_build_ver_json;
            }
            Debug.Log( "load ab_ver AB:" + load_file );
        }
        
        // 다운로드한 버전 테이블을 저장.
        public void SaveVersionTable( JsonDic new_version_table )
        {
            this.version_table = new_version_table;

            this.version_table.WriteToFile( GetVersionTableFileName(), AssetBundleCache.encrypt_key );
            Debug.Log("save version table : " + GetVersionTableFileName());

            Debug.Log (new_version_table.ConvertToString ());
        }
        
#region version_table func.
 // 최신 버전을 리턴
        public int GetVersion( AssetType type, int hash_index )
        {
            if( version_table == null )
                return -1;
            return version_table.GetInt( type.ToString() );
        }

        public bool IsCached( AssetType type, int hash_index, int version )
        {
            int cached_version = GetVersion( type, hash_index );
            if( version != cached_version )
                return false;
            return true;
        }

        // 1개의 파일에 관한 버전 정보를 저장.
        public void SaveSingleVersion( AssetType type, int version )
        {
            if( version_table == null )
                version_table = new JsonDic();

            var type_str = type.ToString();

            if( version_table.ContainsKey( type_str ) == true )
                version_table.Remove( type_str );            
            version_table.Add( type_str, (double)version );
            
            if( file_position_table.ContainsKey( type_str ) == true )
                file_position_table.Remove( type_str );            
            file_position_table.Add( type_str, 1.0 );

            
            SaveVersionTable( version_table );
        }
#endregion version_table func.

#region asset cache

        // Asset Server로 부터 파일을 다운로드 한다.
        // version : 다운로드한 버전. 
        public IEnumerator DownloadFile( AssetType type, int hash_index, int version, DownloadFileResult dr
            , bool is_slow_unzip )
        {
            string file_name = AssetManager.GetInstance().MakeAssetName( type, hash_index );            

            string url = AssetManager.GetInstance().MakeURL( file_name );
            string save_file_name = GetCacheRoot() + "/" + file_name;

            using( AssetBundleDownloader ud = new AssetBundleDownloader() )
            {
                yield return AssetManager.GetInstance().StartCoroutine( ud.DoJob( url, AssetManager.GetInstance().GetChecksum( type, hash_index ), save_file_name, version, dr, is_slow_unzip ) );
            }
        }

        // AssetManager.GetInstance().MakeURL( file_name ) 에서 file 다운로드.
        public IEnumerator PreDownloadFile( AssetType type, int hash_index, int version, DownloadFileResult dr
            , int try_count )
        {
            string file_name = AssetManager.GetInstance().MakeAssetName( type, hash_index );            

            string url = AssetManager.GetInstance().MakeURL( file_name );
            string save_file_name = GetCacheRoot() + "/" + file_name;

            using( AssetBundleDownloader ud = new AssetBundleDownloader() )
            {
                yield return AssetManager.GetInstance().StartCoroutine( ud.DoJob_PreDownload( url, AssetManager.GetInstance().GetChecksum( type, hash_index ), save_file_name, version, dr, try_count ) );
            }
        }

        // 다운로든 파일의 압축을 해제한다.
        public IEnumerator UncompressFile( AssetType type, int hash_index, int version, DownloadFileResult dr )
        {
            string file_name = AssetManager.GetInstance().MakeAssetName( type, hash_index );            
            
            string url = AssetManager.GetInstance().MakeURL( file_name );
            string save_file_name = GetCacheRoot() + "/" + file_name;

            using( AssetBundleDownloader ud = new AssetBundleDownloader() )
            {
                yield return AssetManager.GetInstance().StartCoroutine( ud.DoJob_Uncompress( url, AssetManager.GetInstance().GetChecksum( type, hash_index ), save_file_name, version, dr, false ) );
            }
        }
#endregion asset cache

#region file
        // 받았던 파일을 읽어드린다.
        public IEnumerator LoadFromFile( AssetType type, int hash_index
            , bool force_use_downloaded_only
            , AssetBundle_LoadFromFile_Result result
            )
        {
            result.asset_bundle = null;
            result.result = false;

            // OBB에서 읽어드릴거면 무조건 true.
            int has_downloaded  = file_position_table.GetInt( type.ToString());
            string build_file_name;
            if( has_downloaded == 1 || force_use_downloaded_only )
            {
                build_file_name = GetCacheRoot() + "/" + KYUtil.GetMD5HashFromString( AssetManager.GetInstance().MakeAssetName( type, hash_index ) );
            }
            else
            {
                build_file_name = GetFullBuildRoot() + "/" + KYUtil.GetMD5HashFromString( AssetManager.GetInstance().MakeAssetName( type, hash_index ) );
            }

            AssetBundle bundle = null;
            #if UNITY_ANDROID && !UNITY_EDITOR
            if( has_downloaded == 1 || force_use_downloaded_only )
                {
                    bundle = AssetBundle.CreateFromFile( build_file_name );
            }
            else
            {
                var www = new WWW( build_file_name );
                yield return www;
                if( www.error != null )
                    Debug.LogError( www.error );
                else
                    bundle = www.assetBundle;
            }
            #else
            bundle = AssetBundle.CreateFromFile( build_file_name );
            #endif

            if( bundle != null )
            {
                Debug.Log( "AssetBundle.CreateFromFile:" + type.ToString() + "_" + hash_index + ":" + build_file_name );
                result.asset_bundle = bundle;
                result.result = true;
            }
            else
                Debug.LogError( "AssetBundle.CreateFromFile Fail:" + type.ToString() + "_" + hash_index + ":" + build_file_name );

            yield return null;
        }
#endregion file
    }
}
