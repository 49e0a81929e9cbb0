// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// Any name finds a shader; the same name always gives the same Shader object.
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly List<string> id_names = new List<string>();

		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			Shader s;
			if (!found.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				found[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id))
			{
				id = id_names.Count;
				ids.Add(name, id);
				id_names.Add(name);
			}
			return id;
		}

		internal static string IDToName(int id)
		{
			return id >= 0 && id < id_names.Count ? id_names[id] : null;
		}
	}

	// Properties are kept by name; unset ones read as default values.
	public class Material : Object
	{
		const string MainTex = "_MainTex";
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		internal Renderer instance_owner;

		public Shader shader;
		/// <summary>
		/// Starts at a fixed 2000 whatever the shader; Unity's getter returns the shader's own
		/// queue until a value is set.
		/// </summary>
		public int renderQueue = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		internal override Object CloneAsset()
		{
			return new Material(this);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture(MainTex); }
			set { SetTexture(MainTex, value); }
		}

		public Vector2 mainTextureOffset
		{
			get { Vector2 v; return offsets.TryGetValue(MainTex, out v) ? v : new Vector2(0f, 0f); }
			set { offsets[MainTex] = value; }
		}

		public void SetColor(string propertyName, Color value)
		{
			colors[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : default(Color);
		}

		public void SetTexture(string propertyName, Texture value)
		{
			textures[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return propertyName != null && textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public Texture GetTexture(int nameID)
		{
			return GetTexture(Shader.IDToName(nameID));
		}
	}
}
