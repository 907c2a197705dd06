// Stand-in for Unity's Physics queries and contact data: there is no physics world, so rays hit nothing.
namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance)
		{
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layermask)
		{
			return new RaycastHit[0];
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	// What the engine passes to OnCollisionEnter/Stay; a test fills it in as the engine would.
	public class Collision
	{
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; }

		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Collider otherCollider { get; set; }
	}
}
