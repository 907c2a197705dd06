// Stand-in for UnityEngine.TextMesh and Font: hold the text settings set on them.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public float characterSize { get; set; } = 1f;
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }
	}
}
