// Stand-in for Unity's Rigidbody: holds what is set on it; nothing simulates it.
namespace UnityEngine
{
	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezeAll = 126,
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }

		// The body sits where its transform is.
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public bool IsSleeping() { return false; }
		public void WakeUp() { }
	}
}
