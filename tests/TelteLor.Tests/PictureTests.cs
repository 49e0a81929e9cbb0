/*
 * Runs PictureControl and PictureDataManager against a local file server and a temporary disk
 * cache, stepping the engine in 0.05-second slices. The tests check when a picture is requested,
 * cached, put back to the default while hidden, retried after a failure and downloaded again when
 * the cache is bad. Each test swaps in a fresh PictureDataManager singleton and restores the one
 * it found on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TelteLor.UI;
using UnityEngine;
using Xunit;

namespace TelteLor.Tests
{
	// A picture sprite inside a 4x4 clipper; moving it out of the box hides it. The web folder is
	// served on 127.0.0.1 and the disk cache is a fresh temporaryCachePath.
	public class PictureTests : EngineTest
	{
		static readonly byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 8, 0, 0, 0, 4, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
		readonly PictureDataManager found = PictureDataManager.instance;
		readonly string root = Path.Combine(Path.GetTempPath(), "picture_tests_" + Guid.NewGuid().ToString("N"));
		readonly string web;
		readonly HttpFolderServer server;
		readonly Texture default_picture = new Texture2D(1, 1);
		readonly PictureControl pic;
		readonly MeshSprite sprite;

		public PictureTests()
		{
			web = Directory.CreateDirectory(Path.Combine(root, "web")).FullName;
			File.WriteAllBytes(Path.Combine(web, "face.png"), png);
			server = new HttpFolderServer(web);
			// Pointing the cache at a new folder starts every test with an empty cache.
			Application.temporaryCachePath = Path.Combine(root, "cache");
			// Clearing instance first makes PrepareSingleton build a new manager.
			PictureDataManager.instance = null;
			PictureDataManager.PrepareSingleton();
			PictureDataManager.instance.default_picture = default_picture;
			Clipper clip = Make<Clipper>("clipper", c => c.collider.size = new Vector3(4f, 4f, 1f));
			pic = Make<PictureControl>("picture");
			sprite = pic.GetComponent<MeshSprite>();
			sprite.SetClipper(clip);
		}

		public override void Dispose()
		{
			base.Dispose();
			PictureDataManager.instance = found;
			server.Dispose();
			try { Directory.Delete(root, true); } catch (Exception) { }
		}

		void Show(bool shown)
		{
			// An x of 10 lies outside the 4 by 4 clipper, which hides the sprite.
			sprite.transform.position = shown ? Vector3.zero : new Vector3(10f, 0f, 0f);
		}

		static void Seconds(float s)
		{
			// Each step advances 0.05 seconds and then sleeps briefly, so downloads running
			// elsewhere can make progress.
			for (float t = 0f; t < s; t += 0.05f)
			{
				EngineLoop.Step(0.05f);
				Thread.Sleep(5);
			}
		}

		[Fact]
		public void AVisiblePictureLoadsAfterTheDelayAndGoesBackToDefaultAfterThreeHiddenSeconds()
		{
			pic.Setup(server.url + "/face.png", "face.png", 0.5f);
			// Within the 0.5-second delay, nothing has been requested yet.
			Seconds(0.4f);
			Assert.Null(sprite.texture);
			Assert.Empty(server.requests);
			Assert.True(Until(() => sprite.texture != null));
			Assert.Equal(8, sprite.texture.width);
			// The downloaded bytes are written unchanged to the cache file.
			Assert.Equal(png, File.ReadAllBytes(PictureDataManager.MakePictureFilePath("face.png")));

			Show(false);
			// After 2.9 hidden seconds the picture is still loaded; by 3.2 seconds it has gone
			// back to the default.
			Seconds(2.9f);
			Assert.Equal(8, sprite.texture.width);
			Seconds(0.3f);
			Assert.Same(default_picture, sprite.texture);

			// With the served file gone, showing the sprite again must reload from the cache, and
			// the request count stays at one.
			File.Delete(Path.Combine(web, "face.png"));
			Show(true);
			Assert.True(Until(() => sprite.texture != default_picture));
			Assert.Equal(4, sprite.texture.height);
			Assert.Single(server.requests);
		}

		[Fact]
		public void HiddenTimeCountsOnlyWhileHiddenAndNeverTowardTheLoad()
		{
			Show(false);
			// When set up while hidden, the control makes no request for as long as the sprite
			// stays hidden.
			pic.Setup(server.url + "/face.png", "face.png", 0.5f);
			Seconds(1f);
			Assert.Empty(server.requests);
			Show(true);
			Assert.True(Until(() => sprite.texture != null));

			Show(false);
			// Two hidden spans of 2 seconds, split by 0.1 seconds shown, do not add up; each stays
			// under 3 seconds, so the picture stays loaded.
			Seconds(2f);
			Show(true);
			Seconds(0.1f);
			Show(false);
			Seconds(2f);
			Assert.Equal(8, sprite.texture.width);
		}

		[Fact]
		public void AFailedDownloadTriesAgainAfterAnotherDelay()
		{
			// Renaming the served file makes the first download get a 404.
			File.Move(Path.Combine(web, "face.png"), Path.Combine(web, "later.png"));
			pic.Setup(server.url + "/face.png", "face.png", 0.5f);
			Assert.True(Until(() => server.requests.Count == 1 && !PictureDataManager.instance.IsLoading()));
			Assert.Null(sprite.texture);
			// A failed download leaves no cache file behind.
			Assert.False(File.Exists(PictureDataManager.MakePictureFilePath("face.png")));
			// No retry is made within the next 0.4 seconds.
			Seconds(0.4f);
			Assert.Single(server.requests);

			File.Move(Path.Combine(web, "later.png"), Path.Combine(web, "face.png"));
			// Once the file is back, a second request succeeds.
			Assert.True(Until(() => sprite.texture != null));
			Assert.Equal(2, server.requests.Count);
		}

		[Fact]
		public void ABrokenCacheFileIsDownloadedAgain()
		{
			// A cache file that is not a picture must be replaced by exactly one fresh download.
			File.WriteAllText(PictureDataManager.MakePictureFilePath("face.png"), "junk");
			pic.Setup(server.url + "/face.png", "face.png", 0.5f);
			Assert.True(Until(() => sprite.texture != null));
			Assert.Equal(8, sprite.texture.width);
			Assert.Single(server.requests);
			Assert.Equal(png, File.ReadAllBytes(PictureDataManager.MakePictureFilePath("face.png")));
		}
	}
}
