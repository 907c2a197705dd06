using UnityEngine;

/// <summary>
/// The door between two rooms, shared by both. A slam shuts it while enemies remain and blocks it
/// while a lock holds; it can be passed only when it is open and not blocked.
/// </summary>
public class Door : MonoBehaviour
{
	public enum eDoorStyle
	{
		Normal,
		Treasure,
	}

	public AudioCue m_soundOpen;
	public AudioCue m_soundClose;

	/// <summary>
	/// Indexed by eDoorStyle.
	/// </summary>
	[SerializeField] private exSpriteAnimClip[] m_animOpen;
	[SerializeField] private exSpriteAnimClip[] m_animClose;
	/// <summary>
	/// Shown while a lock blocks the door.
	/// </summary>
	[SerializeField] private GameObject m_blockedObject;
	/// <summary>
	/// Shown until the rooms on both sides have been seen.
	/// </summary>
	[SerializeField] private GameObject m_unseenObject;

	private Room m_roomFrom;
	private Room m_roomTo;
	private eDoorStyle m_style = eDoorStyle.Normal;
	private bool m_open = true;
	private bool m_blocked = false;
	private float m_alphaFrom = 1f;
	private float m_alphaTo = 1f;

	/// <summary>
	/// MapGenerator passes the door's data; the door needs nothing from it.
	/// </summary>
	public void SetData(DoorData data)
	{
	}

	public void SetRooms(Room from, Room to)
	{
		m_roomFrom = from;
		m_roomTo = to;
	}

	public bool GetOpen()
	{
		return m_open;
	}

	public bool GetBlocked()
	{
		return m_blocked;
	}

	public void Open()
	{
		m_open = true;
		PlayClip(m_animOpen);
		UpdateCollider();
	}

	/// <summary>
	/// close shuts the door, e.g. while the room's enemies spawn; block bars it while a lock is
	/// active. Either can happen without the other.
	/// </summary>
	public void Slam(bool close, bool block)
	{
		if (close && m_open)
		{
			m_open = false;
			PlayClip(m_animClose);
		}
		if (block)
		{
			m_blocked = true;
			if (m_blockedObject != null)
			{
				m_blockedObject.SetActive(true);
			}
		}
		UpdateCollider();
	}

	public void Unblock()
	{
		m_blocked = false;
		if (m_blockedObject != null)
		{
			m_blockedObject.SetActive(false);
		}
		UpdateCollider();
	}

	/// <summary>
	/// The open or shut clip of the new style replaces the current one.
	/// </summary>
	public void SetDoorStyle(eDoorStyle style)
	{
		m_style = style;
		PlayClip(m_open ? m_animOpen : m_animClose);
	}

	/// <summary>
	/// Each room gives its own value for the door: its floor alpha if it is at least as visible as
	/// the room beyond, else 1 so that the other room decides. The door takes the lower of the two,
	/// so roomAlpha, the caller's floor alpha, is not needed beyond that.
	/// </summary>
	public void SetDoorAlpha(Room room, float roomAlpha, float doorAlpha)
	{
		if (room == m_roomFrom)
		{
			m_alphaFrom = doorAlpha;
		}
		else
		{
			m_alphaTo = doorAlpha;
		}
		float alpha = Mathf.Min(m_alphaFrom, m_alphaTo);
		foreach (exSprite sprite in GetComponentsInChildren<exSprite>(true))
		{
			Color color = sprite.color;
			color.a = alpha;
			sprite.color = color;
		}
	}

	/// <summary>
	/// Told by each room on its first entry.
	/// </summary>
	public void OnRoomSeen()
	{
		if (m_unseenObject != null)
		{
			m_unseenObject.SetActive(!(m_roomFrom.GetSeenRoom() && m_roomTo.GetSeenRoom()));
		}
	}

	private void PlayClip(exSpriteAnimClip[] clips)
	{
		exSpriteAnimation spriteAnimation = GetComponent<exSpriteAnimation>();
		if (spriteAnimation != null && clips.IsIndexValid((int)m_style) && clips[(int)m_style] != null)
		{
			spriteAnimation.AddAnimation(clips[(int)m_style]);
			spriteAnimation.Play(clips[(int)m_style].name);
		}
	}

	private void UpdateCollider()
	{
		if (collider != null)
		{
			collider.enabled = !m_open || m_blocked;
		}
	}
}
