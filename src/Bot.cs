/*
 * Runs an AI bot's targeting on a Unity object. Each Update smooths a follow point toward the
 * current target and derives aim positions, directions, distances and a randomly jittered aim
 * angle. It also chains raycasts to build a path toward the target. Update turns the component off
 * when player data or bot data is missing or the player is dead, so SetPlayerData must come first.
 * The SetTarget overloads reset the follow state and recompute the target values at once.
 * EvaluateDirectionCollision steers a direction away from hits found by two angled rays, using
 * left/right cooldowns that carry over between calls.
 */
using UnityEngine;

public class Bot : MonoBehaviour
{
	public static readonly int DIRECTION_COLLISION_MASK = 20972048;
	public static readonly int ROOM_COLLISION_MASK = 16777744;
	
	//Position of the middle of player head.
	private Vector2 m_attackPos = Vector2.zero;
	
	public Vector2 GetAttackPos()
	{
		return m_attackPos;
	}
	
	/// <summary>
	/// The vertical offset is the attack spawn node height scaled by the absolute x of the base
	/// direction. A target straight above or below gives zero, and a level target gives the full
	/// height; for example, a node height of 2 and a direction of (0.6, 0.8) give 1.2.
	/// </summary>
	public Vector2 GetAttackPosOffset()
	{
		if (m_player == null)
		{
			return Vector2.zero;
		}
		return new Vector2(0, m_player.GetAttackSpawnNode(-1).y * Mathf.Abs(m_targetDirBase.x));
	}

	protected Player m_player;
	protected PlayerData m_data;
	protected PlayerBotData m_botData;
	protected PlayerMovement m_move;
	protected Health m_health;
	protected Attacks m_attacks;
	protected Room m_currentRoom;

	private bool m_statusShouldRunAway;

	private float m_targetErrorUpdateTimer;

	private GameObject m_target;
	private PlayerMovement m_targetMovement;
	/// <summary>
	/// Default offset used whenever no target object is set; SetTarget(null) restores it.
	/// </summary>
	private Vector2 m_targetOffset = new Vector2(0.0f, 5.0f);

	//Position to aim at, the follow position shifted by the target offset.
	private Vector2 m_targetPos = Vector2.zero;
	//Direction from the attack position towards the aim position.
	private Vector2 m_targetDir = Vector2.right;
	/// <summary>
	/// Unit vector at m_targetAngleError, meaning the true aim direction plus the random jitter.
	/// </summary>
	private Vector2 m_targetDirError = Vector2.right;

	//Position of the target without the aim offset.
	private Vector2 m_targetPosBase = Vector2.zero;
	/// <summary>
	/// Unit vector measured from the transform position, not from m_attackPos.
	/// </summary>
	private Vector2 m_targetDirBase = Vector2.right;

	private float m_targetAngle;
	private float m_targetDist;
	private float m_targetAngleError;
	/// <summary>
	/// Random jitter in degrees, re-rolled in Update whenever m_targetErrorUpdateTimer runs out.
	/// </summary>
	private float m_targetAngleErrorOffset;
	private float m_targetDistBase;

	/// <summary>
	/// Smoothed estimate of the target position; it lags the real target and is set directly by
	/// SetTarget.
	/// </summary>
	private Vector2 m_followPosition = Vector2.zero;
	private Vector2 m_followVelocity = Vector2.zero;
	private Vector2 m_followDir = Vector2.zero;
	private float m_followDist;

	/// <summary>
	/// Set to the first path waypoint, which equals the target position whenever the direct line is
	/// clear.
	/// </summary>
	private Vector2 m_targetLastSeen = Vector2.zero; //pos
	private Vector2 m_targetLastSeenDir = Vector2.zero;
	private float m_targetLastSeenDist;

	/// <summary>
	/// Fixed buffer of ten points; only entries 0 through m_pathToTargetCount are meaningful.
	/// </summary>
	private Vector2[] m_pathToTarget = new Vector2[10];
	private int m_pathToTargetCount;
	private bool m_hasPathToTarget;

	/// <summary>
	/// Cooldowns that block steering to one side for a short while after steering to the other
	/// side, which stops the bot flipping back and forth.
	/// </summary>
	private float m_avoidedTimerLeft;
	private float m_avoidedTimerRight;

	/// <summary>
	/// Switched on and off by the timer in Update; it decides whether damage raycasts are made in
	/// EvaluateDirectionCollisionInternal.
	/// </summary>
	protected bool m_damageAvoidOn = true;
	private float m_damageAvoidTimer;

	public GameObject GetTarget()
	{
		return m_target;
	}

	public Vector2 GetTargetPos()
	{
		return m_targetPos;
	}

	public Vector2 GetTargetDir()
	{
		return m_targetDir;
	}

	public Vector2 GetTargetDirError()
	{
		return m_targetDirError;
	}

	public float GetTargetAngle()
	{
		return m_targetAngle;
	}

	public float GetTargetDist()
	{
		return m_targetDist;
	}

	public float GetTargetAngleError()
	{
		return m_targetAngleError;
	}

	public Vector2 GetTargetPosBase()
	{
		return m_targetPosBase;
	}

	public Vector2 GetTargetDirBase()
	{
		return m_targetDirBase;
	}

	public float GetTargetDistBase()
	{
		return m_targetDistBase;
	}

	public Vector2 GetTargetLastSeenPos()
	{
		return m_targetLastSeen;
	}

	public Vector2 GetTargetLastSeenDir()
	{
		return m_targetLastSeenDir;
	}

	/// <summary>
	/// Returns the internal array itself, so callers read live data that the next Update
	/// overwrites.
	/// </summary>
	public Vector2[] GetPathToTarget()
	{
		return m_pathToTarget;
	}

	public int GetPathToTargetCount()
	{
		return m_pathToTargetCount;
	}

	public bool HasPathToTarget()
	{
		return m_hasPathToTarget;
	}

	public Vector2 GetFollowDir()
	{
		return m_followDir;
	}

	public float GetFollowDist()
	{
		return m_followDist;
	}

	/// <summary>
	/// Must be called before Update runs; otherwise Update finds no data and disables the
	/// component.
	/// </summary>
	public virtual void SetPlayerData(PlayerData data)
	{
		m_data = data;
		m_botData = m_data.BotData;
	}
	
	protected virtual bool GetAggressive()
	{
		return true;
	}
	
	public bool GetStatusShouldRunAway()
	{
		return m_statusShouldRunAway;
	}
	
	public Vector2 GetFollowPosition()
	{
		return m_followPosition;
	}
	
	// Use this for initialization
	protected void Start ()
	{	
		m_player = GetComponent<Player>();
		if (m_player != null)
		{
			m_attacks = m_player.GetAttackComponent();
		}
		m_move = GetComponent<PlayerMovement>();
		m_health = GetComponent<Health>();
	}

	protected void Update ()
	{
		if (m_data == null)
		{
			// Disabling stops further Update calls, and nothing here turns the component back on.
			enabled = false;
			return;
		}

		m_botData = m_data.BotData;
		if (m_botData == null)
		{
			enabled = false;
			return;
		}

		if (m_player != null && m_player.GetHealthComponent().IsDead())
		{
			enabled = false;
			return;
		}

		// OnRoomChange runs before m_currentRoom is updated, so an override can still see the old
		// room. It also fires on the first frame, when m_currentRoom is still null.
		if (SystemLevel.GetCurrentRoom() != m_currentRoom)
		{
			OnRoomChange(SystemLevel.GetCurrentRoom());
			m_currentRoom = SystemLevel.GetCurrentRoom();
		}

		m_targetErrorUpdateTimer -= Time.deltaTime;
		if (m_targetErrorUpdateTimer < 0.0f)
		{
			m_targetAngleErrorOffset = Random.Range(-SystemBot.DataPVP.m_targetAngleErrorMax, SystemBot.DataPVP.m_targetAngleErrorMax);
			m_targetErrorUpdateTimer = SystemBot.DataPVP.m_targetErrorUpdateFrequency.GetRandom();
		}

		// The on phase ends with a random off time, unless the off range is zero or a boss
		// encounter is active; in that case the timer stays expired and the bot stays on. The off
		// phase ends the same way unless the on range is zero.
		m_damageAvoidTimer -= Time.deltaTime;
		if (m_damageAvoidTimer <= 0.0f)
		{
			if (m_damageAvoidOn && !SystemBot.Data.m_damageAvoidOffTime.IsZero() && !SystemLevel.GetBossEncounterActive())
			{
				m_damageAvoidOn = false;
				m_damageAvoidTimer = SystemBot.Data.m_damageAvoidOffTime.GetRandom();
			}
			else if (!m_damageAvoidOn && !SystemBot.Data.m_damageAvoidOnTime.IsZero())
			{
				m_damageAvoidOn = true;
				m_damageAvoidTimer = SystemBot.Data.m_damageAvoidOnTime.GetRandom();
			}
		}
	
		// Must come before UpdateTarget, which measures the aim direction from m_attackPos.
		// UpdateFollowPoint also has to run first so this frame's follow position is used.
		m_attackPos = (Vector2)transform.position + GetAttackPosOffset();

		UpdateFollowPoint();
		UpdateTarget(false);

		m_statusShouldRunAway = m_player != null && m_player.GetStatusManager() != null && m_player.GetStatusManager().GetBotShouldRunAway();
	}

	protected virtual void OnRoomChange(Room newRoom)
	{
	}
	
	/// <summary>
	/// The aim offset is set to 0.8 of the target's attack node height or of its renderer center
	/// height. An object with neither keeps the previous offset. The follow state then snaps to the
	/// object and the last-seen values are reset from the new base values.
	/// </summary>
	protected void SetTarget(GameObject obj)
	{
		m_target = obj;
		if (m_target != null)
		{
			Player player = obj.GetComponent<Player>();
			if (player != null)
			{
				m_targetOffset.x = 0.0f;
				m_targetOffset.y = player.GetAttackSpawnNode(-1).y * 0.8f;
			}
			else if (obj.renderer != null)
			{
				m_targetOffset.x = 0.0f;
				m_targetOffset.y = (obj.renderer.bounds.center - obj.transform.position).y * 0.8f;
			}
			m_targetMovement = m_target.GetComponent<PlayerMovement>();
			m_followPosition = m_target.transform.position;
			m_followVelocity = Vector2.zero;
			UpdateTarget(false);
			m_targetLastSeen = m_targetPosBase;
			m_targetLastSeenDir = m_targetDirBase;
		}
		else
		{
			m_targetMovement = null;
			m_targetOffset.Set(0.0f, 5.0f);
		}
	}

	/// <summary>
	/// Targets a fixed point. The forced UpdateTarget fills in the aim values, but no path is
	/// traced because m_target is null.
	/// </summary>
	protected void SetTarget(Vector2 pos)
	{
		SetTarget((GameObject)null);
		m_followPosition = pos;
		m_followVelocity = Vector2.zero;
		UpdateTarget(true);
		m_targetLastSeen = m_targetPosBase;
		m_targetLastSeenDir = m_targetDirBase;
	}

	/// <summary>
	/// The velocity is blended toward the target's velocity twice, then pulled by the position
	/// error, then integrated. For example, a tightness of 10 and a delta time of 0.02 give a
	/// factor of 0.2: velocity 0 toward 10 becomes 2, then 3.6. Clamp01 keeps a long frame from
	/// overshooting.
	/// </summary>
	private void UpdateFollowPoint()
	{
		if (m_target == null)
		{
			return;
		}
		if (m_targetMovement == null)
		{
			return;
		}

		m_followVelocity += (m_targetMovement.GetVelocity() - m_followVelocity) * Mathf.Clamp01(SystemBot.DataPVP.m_followVelTightness * Time.deltaTime);
		m_followVelocity += (m_targetMovement.GetVelocity() - m_followVelocity) * Mathf.Clamp01(SystemBot.DataPVP.m_followVelTightness * Time.deltaTime);
		m_followVelocity += ((Vector2)m_target.transform.position - m_followPosition) * Mathf.Clamp01(SystemBot.DataPVP.m_followPosTightness * Time.deltaTime);

		m_followPosition += m_followVelocity * Time.deltaTime;
	}

	/// <summary>
	/// force lets a point target with no object still compute values. The base values use the
	/// transform position, while the aim values use m_attackPos plus the offset.
	/// </summary>
	private void UpdateTarget(bool force)
	{
		if (m_target == null && !force)
		{
			return;
		}

		m_targetPosBase = m_followPosition;
		m_targetDirBase = m_targetPosBase - (Vector2)transform.position;
		m_targetDistBase = Utils.NormalizeMag(ref m_targetDirBase);

		m_targetPos = m_followPosition + m_targetOffset;
		m_targetDir = m_targetPos - m_attackPos;
		m_targetDist = Utils.NormalizeMag(ref m_targetDir);

		// Angle in degrees taken from eulerAngles.z. Adding the offset can leave the 0 to 360
		// range, which Quaternion.Euler accepts.
		m_targetAngle = m_targetDir.GetDirectionRotation().eulerAngles.z;
		m_targetAngleError = m_targetAngle + m_targetAngleErrorOffset;

		m_targetDirError = Quaternion.Euler(0.0f, 0.0f, m_targetAngleError) * Vector2.right;

		if (m_target != null)
		{
			UpdatePathToTarget();
		}
	}

	/// <summary>
	/// The side offset is 5 units wide if the previous call found a path and 1 otherwise. Each
	/// waypoint is a target position stored on an earlier call, when that spot could be seen from
	/// the waypoint before it.
	/// </summary>
	private void UpdatePathToTarget()
	{
		Vector2 side = m_targetDir.GetTangent() * (m_hasPathToTarget ? 5.0f : 1.0f);

		// Once the bot is within 5.1 of the first waypoint, the buffer shifts left to drop it; the
		// last slot keeps its old value.
		if (m_targetLastSeenDist < 5.1f)
		{
			for (int i = 0; i + 1 < m_pathToTarget.Length; ++i)
			{
				m_pathToTarget[i] = m_pathToTarget[i + 1];
			}
		}

		RaycastHit rayHit;
		m_hasPathToTarget = false;
		// Tests from the bot, then from each stored waypoint, up to one past the current count. If
		// no segment is clear, the count stays as it was and m_hasPathToTarget stays false.
		for (int i = 0; i <= m_pathToTargetCount + 1 && i < m_pathToTarget.Length; ++i)
		{
			//Get a vector towards the target, starting at the last path point, or from the bot's own position.
			Vector2 pos = i == 0 ? (Vector2)transform.position : m_pathToTarget[i - 1];
			Vector2 dirToTarget = (Vector2)m_target.transform.position - pos;
			float dist = Utils.NormalizeMag(ref dirToTarget);

			//attempt to detect without obstructions using 3 rays, 2 offset along the tangent to target dir
			bool foundObstruction = false;
			if (Physics.Raycast(pos + side, dirToTarget, out rayHit, dist, DIRECTION_COLLISION_MASK))
			{
				// Side-ray hits at distance zero are ignored, but any hit on the center ray counts
				// as blocked.
				if (rayHit.distance > 0.0f)
				{
					foundObstruction = true;
				}
			}
			if (!foundObstruction)
			{
				rayHit.distance = 0.0f;
				if (Physics.Raycast(pos - side, dirToTarget, out rayHit, dist, DIRECTION_COLLISION_MASK))
				{
					if (rayHit.distance > 0.0f)
					{
						foundObstruction = true;
					}
				}
			}
			if (!foundObstruction)
			{
				rayHit.distance = 0.0f;
				if (Physics.Raycast(pos, dirToTarget, out rayHit, dist, DIRECTION_COLLISION_MASK))
				{
					foundObstruction = true;
				}
			}

			//If we have a path, store it in the array and mark it as found
			if (!foundObstruction)
			{
				// The first clear segment ends the search, and the target's current position
				// becomes the new end of the path.
				m_pathToTarget[i] = m_target.transform.position;
				m_pathToTargetCount = i;
				m_hasPathToTarget = true;
				break;
			}
		}

		m_targetLastSeen = m_pathToTarget[0];
		m_targetLastSeenDir = m_targetLastSeen - (Vector2)transform.position;
		m_targetLastSeenDist = Utils.NormalizeMag(ref m_targetLastSeenDir);
	}
	
	/// <summary>
	/// Uses the default mask and allows two correction passes.
	/// </summary>
	public Vector2 EvaluateDirectionCollision(Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle)
	{
		return EvaluateDirectionCollisionInternal(transform.position, direction, radiusMin, radiusMax, rayAngle, correctionAngle, DIRECTION_COLLISION_MASK, 2);
	}

	/// <summary>
	/// Returns the nearest hit distance, or float.MaxValue if there is none. Hits at distance zero
	/// are skipped. On layers 13 and 19, hits whose DamageEffect or StatusZone source is this bot's
	/// own player data are skipped as well.
	/// </summary>
	private float RaycastForDamage(Vector3 pos, Vector3 dir, float dist, int mask)
	{
		RaycastHit[] results = Physics.RaycastAll(pos, dir, dist, mask);

		int index = -1;
		for (int i = 0; i < results.Length; ++i)
		{
			RaycastHit result = results[i];

			bool hasSource = true;
			if (result.collider.gameObject.layer == 13 || result.collider.gameObject.layer == 19)
			{
				DamageEffect effect = result.collider.gameObject.GetComponentInParents<DamageEffect>();
				if (effect)
				{
					if (effect.GetSource() != null)
					{
						hasSource = effect.GetSource().m_sourcePlayer != m_data;
					}
				}
				else
				{
					StatusZone statusZone = result.collider.gameObject.GetComponentInParents<StatusZone>();
					if (statusZone && statusZone.GetSource() != null)
					{
						hasSource = statusZone.GetSource().m_sourcePlayer != m_data;
					}
				}
			}

			if (hasSource && result.distance > 0.0f)
			{
				if (index < 0 || result.distance < results[index].distance)
				{
					index = i;
				}
			}
		}

		if (index >= 0)
		{
			return results[index].distance;
		}
		return float.MaxValue;
	}

	public Vector2 EvaluateDirectionCollision(Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask)
	{
		return EvaluateDirectionCollisionInternal(transform.position, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, 1);
	}
	
	public Vector2 EvaluateDirectionCollision(Vector2 pos, Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask)
	{
		return EvaluateDirectionCollisionInternal(pos, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, 1);
	}
	
	/// <summary>
	/// Two rays at plus and minus rayAngle measure the free space on each side. The damage raycasts
	/// run only while avoidance is on or the bot is not aggressive; otherwise both distances stay
	/// at MaxValue and nothing is corrected. Each correction runs the check again until the
	/// iterations are used up.
	/// </summary>
	private Vector2 EvaluateDirectionCollisionInternal(Vector2 pos, Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask, int iterations)
	{
		Quaternion rayAngleRot = Quaternion.Euler(0.0f, 0.0f, rayAngle);
		Quaternion rayAngleRotNeg = Quaternion.Euler(0.0f, 0.0f, -rayAngle);

		float distRight = float.MaxValue;
		float distLeft = float.MaxValue;
		if ((mask & 8192) == 0 && (mask & 524288) == 0)
		{
			RaycastHit hit;
			if (Physics.Raycast(pos, rayAngleRot * direction, out hit, radiusMax, mask))
			{
				distRight = hit.distance;
			}
			hit.distance = 0.0f;
			if (Physics.Raycast(pos, rayAngleRotNeg * direction, out hit, radiusMax, mask))
			{
				distLeft = hit.distance;
			}
		}
		else if (m_damageAvoidOn || !GetAggressive())
		{
			distRight = RaycastForDamage(pos, rayAngleRot * direction, radiusMax, mask);
			distLeft = RaycastForDamage(pos, rayAngleRotNeg * direction, radiusMax, mask);
		}
	

		// Closeness from 0 to 1. For example, with radiusMin 1, radiusMax 4 and a hit at 2, the
		// value is 1 - 0.25 = 0.75, so a correctionAngle of 40 turns the direction by 30 degrees.
		float tDiffRight = 1.0f - Mathf.Clamp01((distRight - radiusMin) / radiusMax);
		float tDiffLeft = 1.0f - Mathf.Clamp01((distLeft - radiusMin) / radiusMax);

		// The timers go down by the delta time on every call, recursive calls included.
		m_avoidedTimerRight -= Time.deltaTime;
		m_avoidedTimerLeft -= Time.deltaTime;
		bool corrected = false;
		if (tDiffRight >= tDiffLeft || m_avoidedTimerLeft > 0.0f)
		{
			if (tDiffRight > 0.0f && m_avoidedTimerRight <= 0.0f)
			{
				if (Application.isEditor)
				{
					Debug.DrawLine(pos, pos + (Vector2)(rayAngleRot * direction * radiusMax), Color.red);
				}
				if (m_avoidedTimerLeft <= 0.0f)
				{
					m_avoidedTimerLeft = Random.Range(0.2f, 0.8f);
				}

				// A hit on the right ray turns the direction by a negative angle, away from that
				// side.
				direction = Quaternion.Euler(0.0f, 0.0f, tDiffRight * -correctionAngle) * direction;
				corrected = true;
			}
		}
		if (!corrected && (tDiffLeft > tDiffRight || m_avoidedTimerRight > 0.0f))
		{
			if (tDiffLeft > 0.0f && m_avoidedTimerLeft <= 0.0f)
			{
				if (Application.isEditor)
				{
					Debug.DrawLine(pos, pos + (Vector2)(rayAngleRotNeg * direction * radiusMax), Color.red);
				}
				if (m_avoidedTimerRight <= 0.0f)
				{
					m_avoidedTimerRight = Random.Range(0.2f, 0.8f);
				}

				direction = Quaternion.Euler(0.0f, 0.0f, tDiffLeft * correctionAngle) * direction;
				corrected = true;
			}
		}
		
		if (!corrected)
		{
			return direction;
		}
		
		--iterations;
		if (iterations > 0)
		{
			return EvaluateDirectionCollisionInternal(pos, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, iterations);
		}
		return direction;
	}

	/// <summary>
	/// A rangeMax outside (0, 180) always passes. A tangentDistMax below 0 or above 500 skips the
	/// sideways check.
	/// </summary>
	protected bool GetTargetInAngleRange(float angle, float rangeMax, float tangentDistMax)
	{
		if (rangeMax <= 0.0f || rangeMax >= 180.0f)
		{
			return true;
		}
		if (Mathf.Abs(Utils.ClampAngle(angle - m_targetAngle, -rangeMax, rangeMax)) >= rangeMax)
		{
			return false;
		}
		if (tangentDistMax < 0.0f || tangentDistMax > 500.0f)
		{
			return true;
		}
		// Rotating by -angle lines x up with the given angle, so y is the target's sideways
		// distance from that line.
		Vector2 tangent = Quaternion.Euler(0.0f, 0.0f, -angle) * (m_targetPos - (Vector2)transform.position);
		if (tangent.y > tangentDistMax || tangent.y < -tangentDistMax)
		{
			return false;
		}
		return true;
	}
}
