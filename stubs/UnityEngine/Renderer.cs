// Stand-in for UnityEngine.Renderer: holds its material and enabled state; its bounds are a unit box at its transform's scale.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material m_material;

		public bool enabled { get; set; } = true;
		public Material material { get { return m_material; } set { m_material = value; } }
		public Material sharedMaterial { get { return m_material; } set { m_material = value; } }

		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}
}
