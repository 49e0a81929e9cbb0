// Stand-in for the Android Java plugin com.evlerel.Common.GStoneCommon (the device-side plugin
// AssetManager.GetPlugin reaches through AndroidJavaClass), plus the part of Unity's Java
// bridge it answers through (UnityPlayer.UnitySendMessage).
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Plugins
{
	// The Java object GetPluginInstance returns.
	public class GStoneCommon : AndroidJavaObject
	{
		public const string ClassName = "com.evlerel.Common.GStoneCommon";

		// The GameObject the answers go to, as the device plugin has it.
		public const string Receiver = "AssetManager";

		static readonly GStoneCommon instance = new GStoneCommon();

		// Makes the class known to AndroidJavaClass; runs by itself when this assembly is first
		// used (src touches it through Loom / GooglePlayDownloader, e.g. in AssetManager.PrepareSingleton).
		[ModuleInitializer]
		internal static void Register()
		{
			AndroidJavaClass.Register(ClassName, new Statics());
		}

		// The static side of the Java class.
		class Statics : AndroidJavaObject
		{
			public override object Invoke(string methodName, object[] args)
			{
				if (methodName == "GetPluginInstance")
				{
					return instance;
				}
				return base.Invoke(methodName, args);
			}
		}

		public override object Invoke(string methodName, object[] args)
		{
			if (methodName == "get_free_space")
			{
				get_free_space((string)args[0]);
				return null;
			}
			return base.Invoke(methodName, args);
		}

		// Answers {"free_space":N}: N = the megabytes free to this process on the drive that
		// holds path (like StatFs.getAvailableBlocks * getBlockSize / 1024 / 1024 on the device).
		void get_free_space(string path)
		{
			long free_mb = GetFreeSpaceBytes(path) / (1024 * 1024);
			UnityPlayer.UnitySendMessage(Receiver, "OnGetFreeSpace", "{\"free_space\":" + free_mb + "}");
		}

		public static long GetFreeSpaceBytes(string path)
		{
			string full = Path.GetFullPath(path);
			DriveInfo best = null;
			foreach (DriveInfo d in DriveInfo.GetDrives())
			{
				string root = d.RootDirectory.FullName;
				if (full.StartsWith(root, StringComparison.Ordinal) == false)
				{
					continue;
				}
				if (root.Length > 1 && root.EndsWith(Path.DirectorySeparatorChar.ToString()) == false
					&& full.Length > root.Length && full[root.Length] != Path.DirectorySeparatorChar)
				{
					continue;	// "/mnt/a" does not hold "/mnt/ab"
				}
				if (best == null || root.Length > best.RootDirectory.FullName.Length)
				{
					best = d;
				}
			}
			if (best == null)
			{
				best = new DriveInfo(full);
			}
			return best.AvailableFreeSpace;
		}
	}

	// Stand-in for com.unity3d.player.UnityPlayer.UnitySendMessage (Unity's Java side): calls the
	// method on the active GameObject of that name, on the calling thread.
	public static class UnityPlayer
	{
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			GameObject go = GameObject.Find(gameObjectName);
			if (ReferenceEquals(go, null))
			{
				Debug.LogError("UnitySendMessage: no GameObject " + gameObjectName);
				return;
			}
			go.SendMessage(methodName, message);
		}
	}
}
