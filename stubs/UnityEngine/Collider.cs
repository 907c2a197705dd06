// Stand-in for Unity's colliders: they hold their shape; no physics runs on them.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// World-space box around the shape (rotation is not taken into account).
		public Bounds bounds
		{
			// Disabled colliders still give their box here, where Unity gives an empty one.
			get
			{
				Vector3 size = LocalSize();
				Vector3 scale = transform.lossyScale;
				return new Bounds(transform.TransformPoint(LocalCenter()), new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)));
			}
		}

		internal virtual Vector3 LocalCenter() { return Vector3.zero; }
		internal virtual Vector3 LocalSize() { return Vector3.zero; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Vector3 LocalCenter() { return center; }
		internal override Vector3 LocalSize() { return size; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Vector3 LocalCenter() { return center; }
		internal override Vector3 LocalSize() { return Vector3.one * (radius * 2.0f); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2.0f;
		// 0, 1, 2: the capsule lies along X, Y or Z.
		public int direction { get; set; } = 1;

		internal override Vector3 LocalCenter() { return center; }
		internal override Vector3 LocalSize()
		{
			float across = radius * 2.0f;
			float along = Mathf.Max(height, across);
			return new Vector3(direction == 0 ? along : across, direction == 1 ? along : across, direction == 2 ? along : across);
		}
	}

	/// <summary>
	/// Its bounds here are a point at its position, not the mesh's box as in Unity.
	/// </summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
	}
}
