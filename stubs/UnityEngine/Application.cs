// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11
	}

	// Every property can be set by tests; EngineLoop.Reset puts the defaults back.
	public static class Application
	{
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

		public static bool isPlaying { get; set; } = true;

		public static bool isEditor { get; set; }

		static string persistent;
		static string temporaryCache;
		static string streamingAssets;

		// Default folders live under <temp>/telte_standin and are made when first asked for.
		public static string persistentDataPath
		{
			get { return Folder(ref persistent, "persistent"); }
			set { persistent = value; }
		}

		public static string temporaryCachePath
		{
			get { return Folder(ref temporaryCache, "cache"); }
			set { temporaryCache = value; }
		}

		public static string streamingAssetsPath
		{
			get { return Folder(ref streamingAssets, "streaming"); }
			set { streamingAssets = value; }
		}

		static string Folder(ref string field, string leaf)
		{
			if (field == null)
				field = Path.Combine(Path.GetTempPath(), "telte_standin", leaf);
			Directory.CreateDirectory(field);
			return field;
		}

		internal static void ResetState()
		{
			platform = RuntimePlatform.Android;
			isPlaying = true;
			isEditor = false;
			persistent = null;
			temporaryCache = null;
			streamingAssets = null;
		}
	}

	// The screen size in pixels; tests may change it.
	public static class Screen
	{
		public static int width { get; set; } = 960;

		public static int height { get; set; } = 640;

		internal static void ResetState()
		{
			width = 960;
			height = 640;
		}
	}
}
