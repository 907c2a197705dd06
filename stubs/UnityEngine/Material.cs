// Stand-in for UnityEngine.Material, Shader and Texture: a material holds its shader and the properties set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private const string STR_COLOR = "_Color";
		private Dictionary<string, object> m_properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			m_properties = new Dictionary<string, object>(source.m_properties);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return m_properties.TryGetValue(STR_COLOR, out object c) ? (Color)c : Color.white; }
			set { m_properties[STR_COLOR] = value; }
		}

		/// <summary>
		/// True only for properties set here or copied from a source material; Unity asks the
		/// shader instead, which also counts properties never set.
		/// </summary>
		public bool HasProperty(string propertyName) { return m_properties.ContainsKey(propertyName); }
		public void SetColor(string propertyName, Color color) { m_properties[propertyName] = color; }
		public void SetTexture(string propertyName, Texture texture) { m_properties[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			return m_properties.TryGetValue(propertyName, out object t) ? t as Texture : null;
		}
	}

	public class Shader : Object
	{
	}

	public class Texture : Object
	{
	}
}
