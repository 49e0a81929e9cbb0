// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	// The stand-in bundle file is a zip archive; each entry is one asset and its name is the
	// asset name. Load finds an entry by its full name, or by its file name without folder and
	// extension ("ui/icon.png" loads as "icon"). What it returns depends on the type asked:
	// GameObject -> new GameObject(name); Texture/Texture2D -> Texture2D sized by LoadImage of
	// the bytes; a Component type -> that component on a new GameObject; Material -> a Material
	// with no shader; any other Object type -> its parameterless constructor. The object gets the
	// asset name, and loading the same asset and type again gives the same object.
	// A GameObject entry holding {"animation":{"clip":"run","length":1.0}} gets an Animation with that clip.
	public sealed class AssetBundle : Object
	{
		ZipArchive zip;
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static AssetBundle FromBytes(byte[] data, string source)
		{
			try
			{
				AssetBundle b = new AssetBundle();
				b.zip = new ZipArchive(new MemoryStream(data, false), ZipArchiveMode.Read);
				b.name = Path.GetFileName(source ?? "");
				return b;
			}
			catch (Exception e)
			{
				Debug.LogError("Error while loading AssetBundle " + source + ": " + e.Message);
				return null;
			}
		}

		public static AssetBundle CreateFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return FromBytes(File.ReadAllBytes(path), path);
		}

		ZipArchiveEntry Find(string name)
		{
			if (zip == null || string.IsNullOrEmpty(name))
			{
				return null;
			}
			ZipArchiveEntry exact = zip.GetEntry(name);
			if (exact != null)
			{
				return exact;
			}
			foreach (ZipArchiveEntry e in zip.Entries)
			{
				if (e.Name.Length > 0 && Path.GetFileNameWithoutExtension(e.Name) == name)
				{
					return e;
				}
			}
			return null;
		}

		public Object Load(string name, Type type)
		{
			ZipArchiveEntry entry = Find(name);
			if (entry == null)
			{
				return null;
			}
			string key = entry.FullName + "|" + type.FullName;
			Object o;
			if (loaded.TryGetValue(key, out o))
			{
				return o;
			}
			if (type == typeof(GameObject))
			{
				GameObject go = new GameObject(name);
				AddAnimation(go, entry);
				o = go;
			}
			else if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				Texture2D t = new Texture2D(2, 2);
				using (Stream s = entry.Open())
				using (MemoryStream m = new MemoryStream())
				{
					s.CopyTo(m);
					t.LoadImage(m.ToArray());
				}
				o = t;
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				o = new GameObject(name).AddComponent(type);
			}
			else if (type == typeof(Material))
			{
				o = new Material((Shader)null);
			}
			else
			{
				o = (Object)Activator.CreateInstance(type);
			}
			o.name = name;
			loaded.Add(key, o);
			return o;
		}

		static void AddAnimation(GameObject go, ZipArchiveEntry entry)
		{
			try
			{
				using (Stream s = entry.Open())
				using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(s))
				{
					System.Text.Json.JsonElement a;
					if (doc.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object || !doc.RootElement.TryGetProperty("animation", out a))
					{
						return;
					}
					AnimationClip clip = new AnimationClip();
					clip.name = a.GetProperty("clip").GetString();
					clip.length = a.GetProperty("length").GetSingle();
					Animation anim = go.AddComponent<Animation>();
					anim.clip = clip;
					anim.AddClip(clip, clip.name);
				}
			}
			catch (Exception)
			{
				// not a JSON description: a bare GameObject
			}
		}
	}
}
