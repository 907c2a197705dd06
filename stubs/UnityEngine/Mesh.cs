// Stand-in for UnityEngine.Mesh and MeshFilter: a filter holds the mesh set on it.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}
}
