// Stand-in for Unity's legacy networking: always offline, so nothing is sent or received.
namespace UnityEngine
{
	public enum NetworkPeerType
	{
		Disconnected = 0,
	}

	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		All = 2,
	}

	[System.AttributeUsage(System.AttributeTargets.Method)]
	public sealed class RPC : System.Attribute
	{
	}

	public struct NetworkPlayer
	{
		private int m_index;

		internal NetworkPlayer(int index)
		{
			m_index = index;
		}

		public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs)
		{
			return lhs.m_index == rhs.m_index;
		}

		public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs)
		{
			return lhs.m_index != rhs.m_index;
		}

		public override bool Equals(object other)
		{
			return other is NetworkPlayer && this == (NetworkPlayer)other;
		}

		public override int GetHashCode()
		{
			return m_index;
		}

		public override string ToString()
		{
			return m_index.ToString();
		}
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender { get; set; }
	}

	public sealed class Network
	{
		public static NetworkPeerType peerType
		{
			get { return NetworkPeerType.Disconnected; }
		}

		public static bool isServer
		{
			get { return false; }
		}

		// This machine's player: the same one on every call.
		public static NetworkPlayer player
		{
			get { return new NetworkPlayer(0); }
		}

		// Offline nothing can be created over the network.
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			Debug.LogError("Network.Instantiate: not connected");
			return null;
		}
	}

	public sealed class NetworkView : Behaviour
	{
		/// <summary>
		/// The body is empty, so no method marked [RPC] is called through this, whatever the mode;
		/// in Unity this sends the named call to the peers the mode picks.
		/// </summary>
		public void RPC(string name, RPCMode mode, params object[] args)
		{
		}
	}
}
