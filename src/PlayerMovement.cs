using UnityEngine;

/// <summary>
/// Integrates character velocity from input, impulses and knockback, then writes it to the
/// Rigidbody. For local players it also sends the motion to other peers.
/// </summary>
public class PlayerMovement : MonoBehaviour {
	#region public accessible members

	[SerializeField]
	private float m_acceleration = 2000.0f;

	[SerializeField]
	private float m_accelerationReverse = 2000.0f;

	[SerializeField]
	private float m_deceleration = 2000.0f;

	[SerializeField]
	private float m_friction = 2000.0f; 

	[SerializeField]
	private float m_speedMax = 110.0f;

	#endregion

	#region private members

	// ***** static members
	// minimum value that input needs to exceed to be considered in the game logic
	private static readonly float MOVE_THRESHOLD = 0.05f;

	// maximum angle (degrees) away from screen-up/screen-down that will cause the hero to 
	// flip their rotation to face it
	private static readonly float FLIP_ANGLE = 91.0f;

	// maximum angle away from screen-up/screen-down that will always prevent the hero from flipping their rotation
	// this creates a small 2 degree valley in the middle of FLIP/NO_FLIP that will prevent atan2 from being too sensitive
	private static readonly float NO_FLIP_ANGLE = 89.0f;

	// knockback per-frame input canceling related members
	private static readonly float KNOCKBACK_STICK_CANCEL_ANGLEPOWER = 1.0f;
	/// <summary>
	/// The largest fraction of a unit push direction that is added back against stick input pushing
	/// the other way.
	/// </summary>
	private static readonly float KNOCKBACK_STICK_CANCEL_MAX = 0.8f;
	private static readonly float KNOCKBACK_STICK_CANCEL_MAG_MIN = 0.0f;
	private static readonly float KNOCKBACK_STICK_CANCEL_MAG_MAX = 100.0f;
	private static readonly float KNOCKBACK_STICK_CANCEL_TIME_MIN = 0.2f;
	private static readonly float KNOCKBACK_STICK_CANCEL_TIME_MAX = 0.6f;

	// ghost movement velocity dampening factor
	// keeps the ghost close to the heroes as they move
	// NOTE: changing this for tuning will retune equal sized origin-based-zoom
	// constraint constants below so the ghosts are at the edge/off the edge of
	// the screen
	private static readonly float GHOST_DAMPENING = 10.0f;

	/// <summary>
	/// Viewport overshoot is scaled by this to give a corrective speed. For example, 0.02 past the
	/// edge gives 1500 × 0.02 = 30 units/s.
	/// </summary>
	private static readonly float GHOST_CONSTRAINT_SPEED = 1500.0f;
	public static readonly float GHOST_CONSTRAINT_HORIZ = 0.95f;
	public static readonly float GHOST_CONSTRAINT_TOP = 0.82f;
	public static readonly float GHOST_CONSTRAINT_BOTTOM = 0.91f;

	// layers the velocity raycast check collides with
	private const int VELOCITY_RAYCAST_MASK = 16777744;

	// ***** state members
	// data
	private PlayerData m_playerData;

	// velocity
	private Vector2 m_velocity;

	// impulse
	private Vector2 m_impulse;

	// face direction
	private Vector2 m_faceDirection = Vector2.right;
	private float m_faceAngle;

	// input vector
	private float m_inputAngle;

	// move state members
	private bool m_isMoving;
	private bool m_hasInput;

	private float m_dampening;
	private float m_animTagVelocity;

	// knockback handling
	private Vector2 m_pushVelocity = Vector2.zero; // the original knockback velocity we started with for checking when we need to cancel input
	/// <summary>
	/// The push magnitude actually applied, which may be zero if the push adds nothing to current
	/// motion.
	/// </summary>
	private float m_pushMag;
	private float m_pushTimer;
	private float m_pushTime;

	private bool m_animMoveStickMove = false;
	private bool m_animMoveEnabled = true;

	private bool m_animMoveFree = false;
	private bool m_animMoveLockFacing = false;

	private float m_animMoveInputRatioMin = 1.0f;
	private float m_animMoveInputRatioMax = 1.0f;

	private Vector2 m_animMoveFreeDirection = Vector2.zero;

	private float m_forwardInput;

	/// <summary>
	/// Any entry, whether timed or not, blocks input. Entries are keyed by source, so each source
	/// releases only its own entry.
	/// </summary>
	private TimedList<string> m_dontMoveList = new TimedList<string>();

	/// <summary>
	/// Values of zero or more scale input while an animation holds it.
	/// </summary>
	private float m_inputMultiplier = -1.0f; // negative value means off

	// network
	private float m_networkSendTimer;
	private Vector2 m_networkSendPos = Vector2.zero;
	private Vector2 m_networkSendVel = Vector2.zero;

	// rigidbody
	private Rigidbody m_body;

	// AI pointer
	private bool m_ai = false;
	private PlayerAI m_playerAI = null;

	private float m_accelerationFinal;
	private float m_decelerationFinal;
	private float m_speedMaxFinal;
	private float m_frictionFinal;

	#endregion
	
	// hard terminates movement
	public void Stop() {
		m_velocity = Vector2.zero;

		if(m_body != null) {
			m_body.velocity = Vector2.zero;
		}
	}

	#region Animation control

	public void AnimInputOff() {
		InputOff("anim");
	}

	public void AnimInputOn() {
		InputOn("anim");
	}

	/// <summary>
	/// The overTime value is ignored, so this behaves like the overload with no arguments.
	/// </summary>
	public void AnimInputOff(float overTime) {
		InputOff("anim");
	}

	public void AnimInputOn(float overTime) {
		InputOn("anim");
	}

	public void AnimInputMultiply(float multiplier) {
		m_inputMultiplier = multiplier;
	}

	public void AnimInputMultiplyFree(float multiplier) {
		m_inputMultiplier = multiplier;
		m_animMoveFree = true;
		m_animMoveLockFacing = true;
		m_animMoveFreeDirection = m_faceDirection;
	}

	public void AnimInputMultiplyFreeFace(float multiplier) {
		m_inputMultiplier = multiplier;
		m_animMoveFree = true;
	}

	public void AnimInputMultiplyStop() {
		m_inputMultiplier = -1.0f;
		m_animMoveFree = false;
		m_animMoveLockFacing = false;
	}

	public void AnimMove(float speed) {
		if(m_animMoveEnabled == false)
			return;

		// Only an increase over the last tagged speed is added as impulse. The difference is
		// removed again each frame by the term in Update.
		if(speed > m_animTagVelocity) {
			Vector2 faceDir = m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;

			m_impulse += faceDir * speed;
		}

		m_animTagVelocity = speed;

		m_animMoveStickMove = false;
	}

	public void AnimMoveStick(float speed) {
		if(m_animMoveEnabled == false)
			return;

		m_animMoveStickMove = true;

		if(speed > m_animTagVelocity) {
			Vector2 faceDir = m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;

			m_impulse += faceDir * speed * CalcAnimMoveStickMultiplier();
		}

		m_animTagVelocity = speed;
	}

	public void AnimCancelKnockback() {
		// cancel any knockback or impulse that is acting in our direction (so backwards actually)

		// cancel impulse being added this frame
		if(Vector2.Dot(m_impulse, m_faceDirection) < 0.0f) {
			// Removes only the component of the impulse that points backward along the facing.
			m_impulse -= m_faceDirection * Vector2.Dot(m_faceDirection, m_impulse);
		}

		// cancel velocity being removed from this frame
		if(Vector2.Dot(m_velocity, m_faceDirection) < 0.0f) {
			// Adds the opposite of the backward velocity, so the knockback is cancelled through
			// the next frame's impulse.
			m_impulse -= m_faceDirection * Vector2.Dot(m_faceDirection, m_velocity);
		}

		// cancel any continuing (on up-keep) knockback
		m_pushTimer = 0.0f;
	}

	/// <summary>
	/// Slides velocity along any surface hit within one fixed step. It runs at most twice and stops
	/// early once a pass hits nothing.
	/// </summary>
	private void VelocityRaycastCheck() {
		if(m_playerData != null && m_playerData.IsAlive == true) {
			// do a 1-2 frame raycast-with-bounce in the direction we are about to go
			// to avoid clipping inside of geometry
			
			float dist = m_velocity.magnitude * Time.fixedDeltaTime;
			
			RaycastHit hit = new RaycastHit();

			// cast from both sides to+- tangent, in case we are adjacent to a vertical wall for example
			Vector3 tangentOffset = Utils.GetVector2Tangent(m_faceDirection) * 0.5f;

			// repeat the 2 raycasts twice if we make a move
			bool makingMove = true;

			for(int i=0; i<2 && makingMove; ++i) {
				makingMove = false;

				// One ray is cast from each side of the body so that a wall parallel to the facing
				// is still caught.
				if(Physics.Raycast(transform.position + tangentOffset, m_velocity, out hit, dist, VELOCITY_RAYCAST_MASK)) {
					makingMove = true;
					m_velocity -= (Vector2)hit.normal * Vector2.Dot(m_velocity, hit.normal);
				}
				
				// do another raycast from the tangent minus pos
				if(Physics.Raycast(transform.position - tangentOffset, m_velocity, out hit, dist, VELOCITY_RAYCAST_MASK)) {
					makingMove = true;
					m_velocity -= (Vector2)hit.normal * Vector2.Dot(m_velocity, hit.normal);
				}
			}
		}
	}

	public void AnimMoveStop() {
		m_animTagVelocity = 0.0f;
		m_animMoveStickMove = false;
	}

	#endregion

	public void SetDirection(Vector2 dir) {
		m_faceDirection = dir;
		m_faceAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
	}

	public void InputOff(string source) {
		m_dontMoveList.Add(source);
	}

	public void InputOff(string source, float time) {
		m_dontMoveList.Add(source, time);
	}

	public void InputOn(string source) {
		m_dontMoveList.Remove(source);
	}

	public void AddImpulseForwards(float amount) {
		if(!enabled)
			return;

		if(m_animMoveEnabled == false)
			return;

		// Scaled by deceleration / max speed / 10. With the defaults that is 2000 / 110 / 10 ≈
		// 1.82 per unit amount.
		m_impulse += m_faceDirection * amount * (m_decelerationFinal / m_speedMaxFinal / 10.0f);
	}

	public void AddImpulse(Vector2 impulse) {
		m_impulse += impulse * (m_decelerationFinal / m_speedMaxFinal / 10.0f);
	}

	public void Push(Vector2 pushVelocity, float time) {
		if(!enabled)
			return;

		// The push is normalised in place, so pushVelocity is a unit vector from here on.
		float origMag = Utils.NormalizeMag(ref pushVelocity);

		// if we are pushing against our own velocity, don't "add", just use the bigger one
		float mag = Mathf.Min(origMag - Vector2.Dot(pushVelocity, m_velocity + m_impulse), origMag);

		// The timer still restarts when the magnitude is zero or less, and the stick-cancel window
		// then uses that magnitude.
		if(mag > 0.0f) {
			m_pushVelocity = pushVelocity * mag;
			m_impulse += m_pushVelocity;
		}

		// these members are required for managing the separate
		// interpolation and calculated components required to "stop"
		// the player regardless of their input during
		// a knockback "state"
		m_pushMag = mag;
		m_pushTime = time;
		m_pushTimer = time;
	}

	#region Public Accessors

	public bool GetIsMoving() {
		return m_isMoving;
	}

	public bool GetHasInput() {
		return m_hasInput;
	}

	public float GetSpeedMax() {
		return m_speedMax;
	}

	public Vector2 GetVelocity() {
		// Includes impulse not yet applied in Update.
		return m_velocity + m_impulse;
	}

	#endregion

	public void InitAsPlayer(PlayerData playerData) {
		m_playerData = playerData;
	}

	public void InitAsAI(PlayerAI playerAI) {
		m_ai = true;
		m_playerAI = playerAI;

		if(m_playerAI != null) {
			// Gives the computer character the same top speed it uses to size its wall probe.
			m_playerAI.SetMaxSpeed(m_speedMax);
		}
	}

	public float GetFaceAngle() {
		return m_faceAngle;
	}

	public Vector2 GetFaceDirection() {
		return m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;
	}

	public Quaternion GetFaceRotation() {
		return Utils.GetDirectionRotation(GetFaceDirection());
	}

	// scalar is assumed to only flip horizontal (x-axis)
	public Quaternion GetFaceRotationNoFlip() {
		// Facing is mirrored on x when the sprite is flipped on x.
		Vector3 dir = GetFaceDirection();

		if(transform.localScale.x < 0.0f) {
			dir.x = -dir.x;
		}

		return Utils.GetDirectionRotation((Vector2)dir);
	}

	public float GetInputAngle() {
		return m_inputAngle;
	}

	// should be const because this function mostly needs to behave like a const
	// but can't because of animmove members
	public void ForceRotationUpdate() {
		Vector2 input = Vector2.zero;
		Vector2 inputDirection = Vector2.zero;
		float inputMagnitude = 0.0f;

		UpdateDirection(ref input, ref inputDirection, ref inputMagnitude, true);
	}

	public void SetAnimMoveEnabled(bool enabled) {
		m_animMoveEnabled = enabled;

		// stop any animmove state when disabling
		if(!enabled) {
			AnimMoveStop();
		}
	}

	public void SetAnimMoveInputRatios(float min, float max) {
		m_animMoveInputRatioMin = min;
		m_animMoveInputRatioMax = max;
	}

	public void StopOnAttackContact() {
		m_velocity -= m_faceDirection * m_animTagVelocity * CalcAnimMoveStickMultiplier();
		SetAnimMoveEnabled(false);
	}

	private void Start() {
		// get rigidbody for updating velocity
		m_body = GetComponent<Rigidbody>();

		// init modifiers
		m_accelerationFinal = m_acceleration;
		m_decelerationFinal = m_deceleration;
		m_speedMaxFinal = m_speedMax;
		m_frictionFinal = m_friction;
	}

	/// <summary>
	/// Builds this frame's input and updates facing and the sprite flip. The ref outputs are used
	/// by Update. A remote player returns early, leaving the outputs and facing unchanged.
	/// </summary>
	private void UpdateDirection(ref Vector2 input, ref Vector2 inputDirection, ref float inputMagnitude, bool skipTagStuffForAFrame) {
		bool changeDirectionOnZeroNodirCondition = true;

		if(m_ai == true) {
			// get AI input
			if(m_playerAI != null) {
				input = m_playerAI.GetFaceDirection() * m_playerAI.GetMoveRatio();
			}
		}
		else if(m_playerData != null) {
			if(m_playerData.IsLocalPlayer == false) {
				// we don't have input data for this player, command should be issued via rpcs
				return;
			}

			input = m_playerData.GetInputMove();

			// update modifiers
			if(m_playerData.IsHero == true) {
				m_accelerationFinal = m_playerData.GameData.Modify(PlayerModifier.eType.HeroAccel, m_acceleration);
				m_decelerationFinal = m_playerData.GameData.Modify(PlayerModifier.eType.HeroDecel, m_deceleration);
				// Friction is scaled by the deceleration modifier, not a separate modifier of its
				// own.
				m_frictionFinal = m_playerData.GameData.Modify(PlayerModifier.eType.HeroDecel, m_friction);
				m_speedMaxFinal = m_playerData.GameData.Modify(PlayerModifier.eType.HeroSpeed, m_speedMax);
			}
			else {
				m_accelerationFinal = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterAccel, m_acceleration);
				m_decelerationFinal = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterDecel, m_deceleration);
				m_frictionFinal = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterDecel, m_friction);
				m_speedMaxFinal = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterSpeed, m_speedMax);
			}
		}

		// can't move over a speed of 1 pixel/frame (i.e. forces a raycast to fail)
		float maxAccel = m_speedMaxFinal / Time.deltaTime;

		// Caps every rate at maxSpeed/deltaTime, so one frame can change velocity by at most the
		// maximum speed.
		m_accelerationFinal = Mathf.Min(m_accelerationFinal, maxAccel);
		m_decelerationFinal = Mathf.Min(m_decelerationFinal, maxAccel);
		m_frictionFinal = Mathf.Min(m_frictionFinal, maxAccel);

		inputDirection = input;

		inputMagnitude = Utils.NormalizeMag(ref inputDirection);
		
		// Only magnitudes above 1 are clamped to unit length; smaller stick input stays analog.
		if(inputMagnitude > 1.0f) {
			input = inputDirection;
			inputMagnitude = 1.0f;
		}

		m_hasInput = inputMagnitude > MOVE_THRESHOLD;

		// if we have input, set input angle (for special things like walk to position)
		if(m_hasInput == true) {
			m_inputAngle = Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg;
		}
		else {
			input = Vector2.zero;
			inputMagnitude = 0.0f;

			// this also makes directino vector sane
			inputDirection = m_faceDirection;
		}
		
		// if we don't have input but still have impulse that is being added while stopped, we will get
		// erroneous direction/flip changes based on the vector
		
		// attack multiplier;
		float inputMagBeforeAttackMult = inputMagnitude;
		Vector2 inputDirectionBeforeAttackMult = inputDirection;

		// With the free flag off, only forward input is kept, and facing is frozen for the current
		// frame.
		if(m_inputMultiplier >= 0.0f && skipTagStuffForAFrame == false) {
			if(m_animMoveFree == false) {
				input = m_faceDirection * Mathf.Max(0.0f, Vector2.Dot(input, m_faceDirection) * m_inputMultiplier);
				inputMagBeforeAttackMult = 0.0f;
				inputDirectionBeforeAttackMult = m_faceDirection;

				changeDirectionOnZeroNodirCondition = false;
			}
			else {
				input = input * m_inputMultiplier;
			}

			inputDirection = input;
			inputMagnitude = Utils.NormalizeMag(ref inputDirection);
		}

		// knockback controls/input
		if(m_pushTimer > 0.0f) {
			float pushStickCancelTime = Utils.Interpolate(	KNOCKBACK_STICK_CANCEL_TIME_MIN, 
															KNOCKBACK_STICK_CANCEL_TIME_MAX,
															KNOCKBACK_STICK_CANCEL_MAG_MIN,
															KNOCKBACK_STICK_CANCEL_MAG_MAX,
															m_pushMag);

			// Cancellation applies only at the start of the push. The window grows from 20% of the
			// push time at magnitude 0 to 60% at magnitude 100.
			if(m_pushTimer > m_pushTime - m_pushTime * Mathf.Clamp01(pushStickCancelTime)) {
				// get direction of original push
				Vector2 pushDirection = m_pushVelocity.normalized;

				// dot the negative of the push dir against new input
				float pushInputCancelAmt = Mathf.Clamp01(-Vector2.Dot(pushDirection, input));

				// cancel per frame as necessary
				if(pushInputCancelAmt > 0.0f) {
					// Stick input against the push is partly cancelled by adding back up to 0.8 of
					// the push direction.
					input += pushDirection * (Mathf.Pow(pushInputCancelAmt, KNOCKBACK_STICK_CANCEL_ANGLEPOWER) * KNOCKBACK_STICK_CANCEL_MAX);
				}
			}
		}

		// Recorded before the don't-move list can clear the input, so stick attack moves still see
		// the stick.
		m_forwardInput = Vector2.Dot(input, m_faceDirection);

		// if don't move (time) list has an item
		if(!m_dontMoveList.Empty() && skipTagStuffForAFrame == false) {
			input = Vector2.zero;
			inputMagnitude = 0.0f;
			inputDirection = m_faceDirection;

			inputMagBeforeAttackMult = 0.0f;
			inputDirectionBeforeAttackMult = m_faceDirection;

			changeDirectionOnZeroNodirCondition = false;
		}

		// set face direction according to state
		if(inputMagBeforeAttackMult > MOVE_THRESHOLD) {
			m_faceDirection = inputDirectionBeforeAttackMult;
			m_faceAngle = Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg;
		}
		else if(changeDirectionOnZeroNodirCondition && m_ai == true && m_playerAI != null) {
			// if we are not moving, still update facing direction (since raw input has been cleared)
			m_faceDirection = m_playerAI.GetFaceDirection();
			m_faceAngle = Mathf.Atan2(m_faceDirection.y, m_faceDirection.x) * Mathf.Rad2Deg;
		}

		// check for need to flip
		bool doFlipCheck = (m_faceAngle < NO_FLIP_ANGLE) && (m_faceAngle > -NO_FLIP_ANGLE) && (transform.localScale.x < 0.0f);
		doFlipCheck |= ((m_faceAngle > FLIP_ANGLE) || (m_faceAngle < -FLIP_ANGLE)) && (transform.localScale.x > 0.0f);
		doFlipCheck &= !m_animMoveLockFacing;

		if(doFlipCheck) {
			transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
		}

		// if player ended up or is facing close to opposite direction of scalar, force deviate facing to 90, but away from facing vector's sign

		// scalar +x
		if(transform.localScale.x > 0.0f) {
			// Keeps facing on the side that matches the sprite, just short of vertical, until the
			// flip threshold is crossed.
			if((m_faceAngle >= 90.0f) && (m_faceAngle <= FLIP_ANGLE)) {
				m_faceAngle = 89.999f; // +y
				m_faceDirection = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
			else if(m_faceAngle <= -90.0f && m_faceAngle >= -FLIP_ANGLE) {
				m_faceAngle = -89.999f; // -y
				m_faceDirection = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
		}
		// scalar -x
		else if(transform.localScale.x < 0.0f) {
			if((m_faceAngle <= 90.0f) && (m_faceAngle >= NO_FLIP_ANGLE)) {
				m_faceAngle = 90.001f; // +y
				m_faceDirection = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
			else if(m_faceAngle >= -90.0f && m_faceAngle <= -NO_FLIP_ANGLE) {
				m_faceAngle = -90.001f; // -y
				m_faceDirection = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
		}
	}

	// frame update
	private void Update() {
		// need to update database of timed don't move entries
		m_dontMoveList.Update();

		// calc player velocity, including adding any impulses, such as from getting hit
		m_velocity = m_body.velocity;
		m_velocity += m_impulse;
		m_impulse = Vector2.zero;

		// calc inputs
		Vector2 input = Vector2.zero;

		float inputMagnitude = 0.0f;
		Vector2 inputDirection = Vector2.zero;

		UpdateDirection(ref input, ref inputDirection, ref inputMagnitude, false);

		// update moving state
		m_isMoving = (inputMagnitude > MOVE_THRESHOLD);

		m_dampening = m_decelerationFinal / m_speedMaxFinal;

		// calc dot producte
		float forwardInput = Vector2.Dot(m_velocity, m_faceDirection);

		// Accelerates only while forward speed is under input times max speed. Acceleration blends
		// toward the reverse rate as input opposes current motion.
		if(forwardInput <= inputMagnitude * m_speedMaxFinal) {
			Vector2 direction = m_velocity.normalized;

			float neg = Mathf.Max(0.0f, Vector2.Dot(-direction, input));

			// movement velocity
			m_velocity += input * (m_accelerationFinal * (1.0f - neg) + m_accelerationReverse * neg) * Time.deltaTime;
			
			// update dampening
			m_dampening = m_accelerationFinal / m_speedMaxFinal;
		}
		else {
			// update dampening
			m_dampening = m_decelerationFinal / m_speedMaxFinal;
		}

		// calc forwards and sideways deceleration
		Vector2 orientForwards = forwardInput * m_faceDirection * m_dampening * Time.deltaTime;

		Vector2 tangentDirection = Utils.GetVector2Tangent(m_faceDirection);
		orientForwards += Vector2.Dot(m_velocity, tangentDirection) * tangentDirection * (m_frictionFinal / m_speedMaxFinal) * Time.deltaTime;
		
		float inputModifier = 1.0f;

		if(m_animMoveStickMove == true) {
			float inputDiffMinMaxRan = m_animMoveInputRatioMax - m_animMoveInputRatioMin;
			
			if(m_playerData != null) {
				inputDiffMinMaxRan = m_playerData.GameData.Modify(PlayerModifier.eType.AttackMovement, inputDiffMinMaxRan);
			}

			inputModifier = m_animMoveInputRatioMin + m_forwardInput * inputDiffMinMaxRan;
		}

		Vector2 faceDir = m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;

		orientForwards -= m_animTagVelocity * inputModifier * faceDir * m_dampening * Time.deltaTime;

		if(m_pushTimer > 0.0f) {
			m_pushTimer -= Time.deltaTime;

			// velocity curve on interpolation
			float pushVelocityT = SystemLevel.GetKnockbackCurve().Evaluate(1.0f - m_pushTimer/m_pushTime);

			// auto slow per frame (in addition to stick swaying)
			orientForwards -= m_faceDirection * Vector2.Dot(m_pushVelocity, m_faceDirection) * m_dampening * Time.deltaTime * pushVelocityT;

			// sideways
			orientForwards -= tangentDirection * Vector2.Dot(m_pushVelocity, tangentDirection) * (m_frictionFinal / m_speedMaxFinal) * Time.deltaTime * pushVelocityT;
		}

		// If the combined deceleration opposes velocity it is dropped. If it exceeds velocity,
		// velocity snaps to zero instead of reversing.
		if(Vector2.Dot(orientForwards, m_velocity) < 0.0f) {
			// if the deceleration would cause us to accelerate backwards, just cancel the deceleration
			orientForwards = Vector2.zero;
		}
		else if(orientForwards.sqrMagnitude < m_velocity.sqrMagnitude) {
			// decelerate by a founded amount, else clear the entire velocity below
			m_velocity -= orientForwards;
		}
		else {
			m_velocity = Vector2.zero;
		}

		// ghosts are constrained, to follow the zoom zone
		if(m_playerData != null && m_playerData.IsAlive == false && m_playerData.GameObject == gameObject) {
			// Ghosts are pulled back inside the viewport margins only while the camera is not
			// zoomed, and are frozen while it is zoomed.
			if(SystemLevel.GetCamera().GetZoomed() == false) {
				// screen position
				Vector3 viewportPos = SystemLevel.GetCamera().camera.WorldToViewportPoint(transform.position);
			
				Vector2 constrainedVelocity = m_velocity;
				
				if(viewportPos.x < 1.0f - GHOST_CONSTRAINT_HORIZ) {
					constrainedVelocity.x = Mathf.Max(m_velocity.x, GHOST_CONSTRAINT_SPEED * ((1.0f - GHOST_CONSTRAINT_HORIZ) - viewportPos.x));
				}
	
				if(viewportPos.x > GHOST_CONSTRAINT_HORIZ) {
					constrainedVelocity.x = Mathf.Min(m_velocity.x, -GHOST_CONSTRAINT_SPEED * (viewportPos.x - GHOST_CONSTRAINT_HORIZ));
				}
				
				if(viewportPos.y < 1.0f - GHOST_CONSTRAINT_BOTTOM) {
					constrainedVelocity.y = Mathf.Max(m_velocity.y, GHOST_CONSTRAINT_SPEED * ((1.0f - GHOST_CONSTRAINT_BOTTOM) - viewportPos.y));
				}
	
				if(viewportPos.y > GHOST_CONSTRAINT_TOP) {
					constrainedVelocity.y = Mathf.Min(m_velocity.y, -GHOST_CONSTRAINT_SPEED * (viewportPos.y - GHOST_CONSTRAINT_TOP));
				}
				
				// Blends toward the constrained velocity at 10 per second. For example, at 60 fps
				// about 17% of the gap closes each frame; the blend is capped at 1.
				m_velocity += (constrainedVelocity - m_velocity) * Mathf.Min(1.0f, GHOST_DAMPENING * Time.deltaTime);
			}
			else {
				m_velocity = Vector2.zero;
			}
		}

		// scan for penetration
		VelocityRaycastCheck();

		// update velocity on rigidbody NOTE: this is a physics system sync
		m_body.velocity = new Vector3(m_velocity.x, m_velocity.y, 0.0f);

		// only clients send movement updates
		if(m_playerData != null && m_playerData.IsLocalPlayer == true && networkView != null && Utils.IsOnline) {
			// Sends when the time interval elapses, the position drifts too far, the velocity
			// changes enough, or the body has just come to a stop.
			bool sync = m_networkSendTimer > Constants.Get.m_networkSendTime;
			sync = sync || (m_networkSendPos - (Vector2)m_body.position).sqrMagnitude >= Constants.Get.m_networkSendDistSqr;

			if(!sync) {
				float velocityChange = (m_networkSendVel - (Vector2)m_body.velocity).sqrMagnitude;
				// second check on a zero is for the heroes to sync their zero-ing of velocity (so they don't creep around when stopped due to imprecision)
				sync = velocityChange >= Constants.Get.m_networkSendVelDiffSqr || (velocityChange > 0.001f && m_body.velocity.sqrMagnitude < 0.001f);
			}

			// update rpc
			if(sync) {
				Vector3 pos = m_body.position;
				Vector3 vel = m_body.velocity;

				// The face direction travels in the unused z fields, so it needs no extra RPC
				// arguments.
				pos.z = m_faceDirection.x;
				vel.z = m_faceDirection.y;

				networkView.RPC("RpcMove", RPCMode.Others, pos, vel);

				m_networkSendPos = m_body.position;
				m_networkSendVel = m_body.velocity;
				m_networkSendTimer = 0.0f;
			}

			m_networkSendTimer += Time.deltaTime;
		}
	}

	private float CalcAnimMoveStickMultiplier() {
		if(m_animMoveStickMove == true) {
			return m_animMoveInputRatioMin + m_forwardInput * (m_animMoveInputRatioMax - m_animMoveInputRatioMin);
		}

		return 1.0f;
	}
	
	#region remote movement syncs

	[RPC]
	void RpcMove(Vector3 pos, Vector3 vel) {
		// unpack facedirections
		m_faceDirection.x = pos.z;
		m_faceDirection.y = vel.z;
		pos.z = m_body.position.z;
		vel.z = 0.0f;

		// set vel + pos
		m_body.velocity = vel;
		// Moves 90% toward the sent position to soften corrections.
		m_body.position = Vector3.Lerp(m_body.position, pos, 0.9f);

		// update facedirection visuals and re-evaluate the facedirection
		m_faceAngle = Mathf.Atan2(m_faceDirection.y, m_faceDirection.x) * Mathf.Rad2Deg;

		// The remote flip uses the single 91° threshold without the 89° band, so facing exactly
		// 91° leaves the sprite unchanged.
		bool rotate = (m_faceAngle < FLIP_ANGLE) && (m_faceAngle > -FLIP_ANGLE) && (transform.localScale.x < 0.0f);
		rotate |= ((m_faceAngle > FLIP_ANGLE) || (m_faceAngle < -FLIP_ANGLE)) && (transform.localScale.x > 0.0f);
		rotate &= !m_animMoveLockFacing;
		
		if(rotate) {
			transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
		}
	}

	#endregion

}
