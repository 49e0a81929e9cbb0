/*
 * Tests AssetManager's check-and-download cycle, pre-download, server list and asset loading
 * against an HTTP server on the loopback address that serves a temporary folder. The constructor
 * builds one zip bundle per type, or ten for divided types, and writes the version and checksum
 * tables. It then starts a manager whose singletons are reset through reflection, and Restart
 * repeats that start over the same persistent folder to model a relaunch. Coroutines are awaited
 * through Done, which chains a flag-setting coroutine after the target. Dispose restores the
 * singleton fields found before the test and deletes the temporary folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using UnityEngine;
using Xunit;

namespace TelteLor.Tests
{
	// A CDN on 127.0.0.1 with all 46 bundles (version 3) and a fresh persistentDataPath per test.
	public class AssetTests : EngineTest
	{
		/// <summary>
		/// Both singletons live in non-public static fields, so they are read and written through
		/// reflection.
		/// </summary>
		const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
		static readonly FieldInfo manager_field = typeof(AssetManager).GetField("instance", Static);
		static readonly FieldInfo cache_field = typeof(AssetBundleCache).GetField("_instance", Static);
		/// <summary>
		/// These are the values found before this test; Dispose puts them back so other tests see
		/// the singletons they had.
		/// </summary>
		readonly object found_manager = manager_field.GetValue(null), found_cache = cache_field.GetValue(null);
		/// <summary>
		/// A unique folder per test keeps the caches and CDN files of different runs apart.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "asset_tests_" + Guid.NewGuid().ToString("N"));
		readonly string cdn;
		readonly HttpFolderServer server;
		AssetManager am;

		public AssetTests()
		{
			cdn = Directory.CreateDirectory(Path.Combine(root, "cdn")).FullName;
			// Pointing persistentDataPath into the temporary folder gives every test an empty
			// cache.
			Application.persistentDataPath = Path.Combine(root, "persistent");
			var assets = new Dictionary<string, Dictionary<string, string>>();
			// Every bundle a type can have gets a filler entry first, so all 10 bundles of a
			// divided type, or the single bundle of an undivided one, exist on the CDN even when
			// they hold no real asset.
			foreach (AssetType t in Enum.GetValues(typeof(AssetType)))
				for (int i = 0; i < (AssetManager.is_divided[(int)t] ? 10 : 1); i++)
					assets[t + "_android.dlu_" + i] = new Dictionary<string, string> { { "filler", "x" } };
			// Places an asset in the bundle the manager itself would pick: the MakeHashIndex of
			// its name for a divided type, otherwise bundle 0.
			Action<AssetType, string, string> put = (t, name, data) => assets[t + "_android.dlu_" + (AssetManager.is_divided[(int)t] ? AssetManager.MakeHashIndex(name, t) : 0)][name] = data;
			put(AssetType.effect, "fx_fire", "x");
			put(AssetType.monster, "goblin_boss", "x");
			put(AssetType.char_archer, "archer_body", "x");
			// Animation data is stored as JSON text giving the clip name and length, which the
			// load test reads back.
			put(AssetType.char_warrior, "warrior@run", "{\"animation\":{\"clip\":\"run\",\"length\":1.5}}");
			put(AssetType.char_warrior, "warrior@pose", "x");
			put(AssetType.scene, "field_01_night", "x");
			// Each bundle file is a zip with one entry, named by the MD5 of the bundle name, whose
			// bytes are a second zip of the assets.
			foreach (var bundle in assets)
				File.WriteAllBytes(Path.Combine(cdn, bundle.Key), Zip(new Dictionary<string, byte[]> { { KYUtil.GetMD5HashFromString(bundle.Key), Zip(bundle.Value.ToDictionary(e => e.Key, e => Encoding.UTF8.GetBytes(e.Value))) } }));
			// Every type is at version 3.0.
			File.WriteAllText(Path.Combine(cdn, "ab_ver.json"), Json.Serialize(Table(t => 3.0)));
			// Checksums are taken after the bundle files exist; a test that rewrites a bundle
			// calls this again when the checksum should still match.
			WriteChecksums();
			server = new HttpFolderServer(root);
			am = Restart("key");
		}

		public override void Dispose()
		{
			base.Dispose();
			manager_field.SetValue(null, found_manager);
			cache_field.SetValue(null, found_cache);
			server.Dispose();
			try { Directory.Delete(root, true); } catch (Exception) { }
		}

		/// <summary>
		/// leaveOpen is true, so disposing the archive finishes writing it without closing the
		/// MemoryStream that ToArray reads afterwards.
		/// </summary>
		static byte[] Zip(Dictionary<string, byte[]> entries)
		{
			MemoryStream m = new MemoryStream();
			using (ZipArchive z = new ZipArchive(m, ZipArchiveMode.Create, true))
				foreach (var e in entries)
					using (Stream s = z.CreateEntry(e.Key).Open())
						s.Write(e.Value, 0, e.Value.Length);
			return m.ToArray();
		}

		static JsonDic Table(Func<string, object> value)
		{
			JsonDic d = new JsonDic();
			foreach (string t in Enum.GetNames(typeof(AssetType)))
				d[t] = value(t);
			return d;
		}

		void WriteChecksums()
		{
			JsonDic d = new JsonDic();
			foreach (string f in Directory.GetFiles(cdn, "*.dlu_*"))
				d[Path.GetFileName(f)] = Convert.ToHexStringLower(SHA1.HashData(File.ReadAllBytes(f)));
			File.WriteAllText(Path.Combine(cdn, "checksum.json"), Json.Serialize(d));
		}

		// A new app start over the same cache folder: fresh AssetManager and AssetBundleCache.
		AssetManager Restart(string key)
		{
			// The old manager's object is destroyed and both singleton fields are cleared, so
			// PrepareSingleton starts from nothing, as on a fresh launch.
			if (am != null)
				UnityEngine.Object.DestroyImmediate(am.gameObject);
			manager_field.SetValue(null, null);
			cache_field.SetValue(null, null);
			AssetManager.PrepareSingleton(key);
			AssetManager m = AssetManager.GetInstance();
			m.SetDownloadUrl(server.url + "/cdn");
			// One frame passes before the new manager is handed out.
			Frames();
			return m;
		}

		bool Done(Coroutine c)
		{
			// Waits through a second coroutine on the manager that yields on c and then sets the
			// flag; returns false if Until gives up at its limit of 20.
			bool done = false;
			am.StartCoroutine(After(c, () => done = true));
			return Until(() => done, 20);
		}

		static IEnumerator After(Coroutine c, Action a)
		{
			yield return c;
			a();
		}

		bool CheckAndLoad()
		{
			return Done(am.StartCoroutine(am.Check_n_Load(false)));
		}

		string[] BundleRequests()
		{
			// Only bundle downloads count; table fetches such as ab_ver.json and checksum.json are
			// left out.
			return server.requests.Where(r => r.Contains(".dlu_")).ToArray();
		}

		static string VersionFile()
		{
			// The saved version table lives in res_caches under the MD5 of its file name.
			return Path.Combine(Application.persistentDataPath, "res_caches", KYUtil.GetMD5HashFromString("ab_ver.json"));
		}

		[Fact]
		public void CheckAndLoadDownloadsEachBundleOnceAndAStartLaterFindsThemCached()
		{
			// Every bundle is fetched exactly once on the first check.
			Assert.True(CheckAndLoad());
			Assert.True(am.IsComplete());
			Assert.True(am.GetCheckResult());
			Assert.Equal(46, am.check_n_load_result.download_count);
			Assert.Equal(46, BundleRequests().Distinct().Count());
			Assert.Equal(100f, am.GetCurrentProgress());
			Assert.True(am.GetCurrentFreeSpace() >= 30);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "res_caches", KYUtil.GetMD5HashFromString("movie_android.dlu_9"))));
			// The locally saved version table can only be read with the key given to
			// PrepareSingleton.
			Assert.Null(JsonDic.ReadFromFile(VersionFile()));
			Assert.Equal(Json.Serialize(Table(t => 3.0)), Json.Serialize(JsonDic.ReadFromFile(VersionFile(), "key")));

			// After a relaunch with the same key, nothing is downloaded and the server sees no new
			// bundle requests, so the cached files are reused.
			am = Restart("key");
			Assert.True(CheckAndLoad());
			Assert.True(am.GetCheckResult());
			Assert.Equal(0, am.check_n_load_result.download_count);
			Assert.Equal(46, BundleRequests().Length);
		}

		[Theory]
		[InlineData("/nowhere", null)]
		[InlineData("/cdn", "checksum.json")]
		public void AMissingTableEndsTheCheckWithTheCdnError(string path, string removed)
		{
			// Either the whole table folder is missing or only checksum.json is; both cases fail
			// before any bundle is requested.
			am.SetDownloadUrl(server.url + path);
			if (removed != null)
				File.Delete(Path.Combine(cdn, removed));
			Assert.True(CheckAndLoad());
			Assert.True(am.IsComplete());
			Assert.False(am.GetCheckResult());
			Assert.Equal(MultiLangTable.GetString("CDN_ERROR_LOAD_VERSION_CHECKSUM_TABLE_FAIL"), am.GetCheckResultDesc());
			// Confirms the description is the translated text, not the raw key.
			Assert.NotEqual("CDN_ERROR_LOAD_VERSION_CHECKSUM_TABLE_FAIL", am.GetCheckResultDesc());
			Assert.Empty(BundleRequests());
		}

		[Fact]
		public void ARetryAfterAFailedCheckIsIncompleteUntilItEnds()
		{
			am.SetDownloadUrl(server.url + "/nowhere");
			Assert.True(CheckAndLoad());
			am.SetDownloadUrl(server.url + "/cdn");
			Coroutine retry = am.StartCoroutine(am.Check_n_Load(false));
			// A new check clears the completed state left by the failed one as soon as it starts.
			Assert.False(am.IsComplete());
			Assert.True(Done(retry));
			Assert.True(am.IsComplete());
			Assert.True(am.GetCheckResult());
		}

		[Theory]
		[InlineData("wrong checksum")]
		[InlineData("missing")]
		[InlineData("not a zip")]
		public void ABrokenBundleFailsTheCheckAndKeepsTheTypesBeforeIt(string fault)
		{
			// The three faults: new bytes under the old checksum, a file the server no longer has,
			// and a non-zip file whose checksum was rewritten to match.
			string bundle = Path.Combine(cdn, "monster_android.dlu_4");
			if (fault == "missing")
				File.Delete(bundle);
			else
				File.WriteAllText(bundle, "junk");
			if (fault == "not a zip")
				WriteChecksums();
			Assert.True(CheckAndLoad());
			Assert.True(am.IsComplete());
			Assert.False(am.GetCheckResult());
			Assert.Equal(MultiLangTable.GetString("CDN_ERRER_CHECK_FAIL"), am.GetCheckResultDesc());
			// The saved table keeps types finished before the failure, such as shader, and has no
			// entry for monster.
			JsonDic saved = JsonDic.ReadFromFile(VersionFile(), "key");
			Assert.Equal(3, saved.GetInt("shader"));
			Assert.False(saved.ContainsKey("monster"));
		}

		[Fact]
		public void PreDownloadStoppedAfterTheFirstTypeLeavesTheRestToCheckAndLoad()
		{
			Assert.True(Done(am.StartCoroutine(am.Check_AssetUpdate())));
			// Once Stop completes, only the first bundle, effect_android.dlu_0, has been
			// requested.
			am.Start_PreDonwload_AssetBundles();
			Assert.True(Done(am.Stop_PreDownload_AssetBundles()));
			Assert.Equal(new[] { "cdn/effect_android.dlu_0" }, BundleRequests());

			Assert.True(CheckAndLoad());
			Assert.True(am.GetCheckResult());
			// Check_n_Load fetches the other 45 and does not request the pre-downloaded one again.
			Assert.Equal(45, am.check_n_load_result.download_count);
			Assert.Equal(46, BundleRequests().Length);
		}

		[Fact]
		public void PreDownloadStartedAgainAfterAStopGoesOnToTheLastBundle()
		{
			Assert.True(Done(am.StartCoroutine(am.Check_AssetUpdate())));
			am.Start_PreDonwload_AssetBundles();
			Assert.True(Done(am.Stop_PreDownload_AssetBundles()));
			Assert.Single(BundleRequests());
			am.Start_PreDonwload_AssetBundles();
			// Starting again continues until all 46 bundles have been requested.
			Assert.True(Until(() => BundleRequests().Length == 46, 20));
			Assert.True(Done(am.Stop_PreDownload_AssetBundles()));
		}

		[Fact]
		public void ANewVersionOfADividedTypeWithOneBundleLoadedDownloadsTheOtherNine()
		{
			Assert.True(CheckAndLoad());
			// Loading goblin_boss opens one of the ten monster bundles before monster moves to
			// version 4.
			Assert.True(Done(AssetManager.Load("goblin_boss", typeof(GameObject), AssetType.monster, new AssetLoadResult())));
			File.WriteAllText(Path.Combine(cdn, "ab_ver.json"), Json.Serialize(Table(t => t == "monster" ? 4.0 : 3.0)));
			Assert.True(CheckAndLoad());
			Assert.True(am.GetCheckResult());
			// Only the other nine monster bundles are downloaded.
			Assert.Equal(9, am.check_n_load_result.download_count);
		}

		[Fact]
		public void ADownloadTheServerCutsShortFailsInsteadOfWaitingForever()
		{
			TcpListener cut = new TcpListener(IPAddress.Loopback, 0);
			cut.Start();
			Socket sent = null;
			// A raw socket server that reads the request, answers with a header promising 1000
			// bytes, sends 10 and then closes its sending side.
			new Thread(() =>
			{
				Socket s = sent = cut.AcceptSocket();
				s.Receive(new byte[4096]);
				s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\n0123456789"));
				s.Shutdown(SocketShutdown.Send);
			}) { IsBackground = true }.Start();
			DownloadFileResult dr = new DownloadFileResult();
			string url = "http://127.0.0.1:" + ((IPEndPoint)cut.LocalEndpoint).Port + "/effect_android.dlu_0";
			// The download must end with a failed result within Done's limit rather than wait for
			// the missing bytes.
			Assert.True(Done(am.StartCoroutine(new AssetBundleDownloader().DoJob_PreDownload(url, "x", Path.Combine(root, "cut"), 1, dr, 1))));
			Assert.False(dr.result);
			sent.Close();
			cut.Stop();
		}

		[Fact]
		public void ServerListIsReadFromTheCdnAndEmptyWithoutIt()
		{
			// Without server_list.json on the CDN, the list is empty.
			Assert.True(Done(am.StartCoroutine(am.Load_ServerListTable())));
			Assert.Empty(am.GetServerList());
			File.WriteAllText(Path.Combine(cdn, "server_list.json"), "{\"Asia\":\"127.0.0.1:7000\",\"Europe\":\"127.0.0.1:7001\"}");
			Assert.True(Done(am.StartCoroutine(am.Load_ServerListTable())));
			// Region names come back in file order and map to their addresses.
			Assert.Equal(new[] { "Asia", "Europe" }, am.GetServerList());
			Assert.Equal("127.0.0.1:7001", am.GetServerAddr("Europe"));
		}

		[Fact]
		public void LoadsTheNamedAssetFromTheBundleItsTypeAndHashPick()
		{
			Assert.True(CheckAndLoad());
			AssetLoadResult fx = new AssetLoadResult(), goblin = new AssetLoadResult(), body = new AssetLoadResult(), run = new AssetLoadResult();
			AssetBundle_LoadFromFile_Result field = new AssetBundle_LoadFromFile_Result();
			// A folder prefix before the name still finds fx_fire.
			Assert.True(Done(AssetManager.Load("fx/fx_fire", typeof(GameObject), AssetType.effect, fx)));
			// Load_n_Clone returns an instance, hence the (Clone) suffix.
			Assert.True(Done(AssetManager.Load_n_Clone("goblin_boss", AssetType.monster, goblin)));
			Assert.True(Done(AssetManager.LoadCharData("archer_body", 2, body)));
			// The clip's name and length match the JSON stored under warrior@run.
			Assert.True(Done(AssetManager.LoadCharAnimationData("anim/run", 1, run)));
			Assert.True(Done(am.PrepareFieldScene("field_01_night", field)));

			Assert.Equal("fx_fire", fx.obj_result.name);
			Assert.Equal("goblin_boss(Clone)", goblin.obj_result.name);
			Assert.IsType<GameObject>(body.obj_result);
			Assert.Equal("archer_body", body.obj_result.name);
			AnimationClip clip = Assert.IsType<AnimationClip>(run.obj_result);
			Assert.Equal("run", clip.name);
			Assert.Equal(1.5f, clip.length);
			Assert.True(field.result);
			Assert.NotNull(field.asset_bundle.Load("field_01_night", typeof(GameObject)));
		}

		[Fact]
		public void MissingBundlesAssetsAndClipsGiveNull()
		{
			AssetLoadResult r = new AssetLoadResult();
			// Before any check nothing is cached, so even an existing asset gives null.
			Assert.True(Done(AssetManager.Load("fx_fire", typeof(GameObject), AssetType.effect, r)));
			Assert.Null(r.obj_result);

			Assert.True(CheckAndLoad());
			Assert.True(Done(AssetManager.Load("fx_smoke", typeof(GameObject), AssetType.effect, r)));
			Assert.Null(r.obj_result);
			// pose, whose stored data is not animation JSON, gives no clip, and an empty name
			// gives none either.
			Assert.True(Done(AssetManager.LoadCharAnimationData("pose", 1, r)));
			Assert.Null(r.obj_result);
			Assert.True(Done(AssetManager.LoadCharAnimationData("", 1, r)));
			Assert.Null(r.obj_result);
		}
	}
}
