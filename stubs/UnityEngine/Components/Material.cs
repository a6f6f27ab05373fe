// Stand-in for the engine's Material: keeps the colours, floats, vectors and textures set on it by property name; leaves out shaders and keywords.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		internal Renderer instanceFor;

		/// <summary>The blank placeholder that Resources.Load gives where no asset exists.</summary>
		private Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}

		public Color color
		{
			get => GetColor("_Color");
			set => SetColor("_Color", value);
		}

		public Texture mainTexture
		{
			get => GetTexture("_MainTex");
			set => SetTexture("_MainTex", value);
		}

		private T Get<T>(string name, T fallback) => properties.TryGetValue(name, out object v) && v is T t ? t : fallback;

		public Color GetColor(string name) => Get(name, Color.white);
		public void SetColor(string name, Color value) => properties[name] = value;
		public float GetFloat(string name) => Get(name, 0f);
		public void SetFloat(string name, float value) => properties[name] = value;
		public Vector4 GetVector(string name) => Get(name, Vector4.zero);
		public void SetVector(string name, Vector4 value) => properties[name] = value;
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public void SetTexture(string name, Texture value) => properties[name] = value;
	}
}
