// Stand-in for UnityEngine.LayerMask: a bit mask of layers, convertible from int.
namespace UnityEngine
{
	public struct LayerMask
	{
		private int m_mask;

		public int value { get { return m_mask; } }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_mask = intVal;
			return mask;
		}
	}
}
