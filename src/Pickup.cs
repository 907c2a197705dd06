using UnityEngine;

/// <summary>
/// An item collected by touching it: it sends its message with its parameters to the collector,
/// e.g. "MsgCollectGold" with the amount in m_float, and is then removed.
/// </summary>
public class Pickup : MonoBehaviour
{
	[SerializeField] private string m_message = string.Empty;
	[SerializeField] private MsgParams m_msgParams = new MsgParams();

	public string GetMessage()
	{
		return m_message;
	}

	/// <summary>
	/// Only players with data collect; subclasses add their own conditions.
	/// </summary>
	public virtual bool CanCollect(GameObject obj, IPickupCollector collector)
	{
		return collector != null && collector.GetPlayerData() != null;
	}

	/// <summary>
	/// The test run when a collector touches the pickup.
	/// </summary>
	public bool OnContactCanCollect(GameObject obj, IPickupCollector collector)
	{
		return CanCollect(obj, collector);
	}

	/// <summary>
	/// The message reaches every component on the collector's object; the pickup goes back to
	/// the pool at once, so it is collected only once.
	/// </summary>
	public virtual bool Collect(GameObject obj, IPickupCollector actioner)
	{
		obj.SendMessage(m_message, m_msgParams, SendMessageOptions.DontRequireReceiver);
		gameObject.Despawn();
		return true;
	}
}
