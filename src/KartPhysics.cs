/*
 * Moves one kart's Rigidbody every fixed step. It merges queued fuel, boost and hit requests into
 * the incoming input state, casts each wheel against the track, and rebuilds the speed and
 * acceleration multipliers from slope, offroad, skidding, drifting and track objects.
 * HandlingManager then aligns the kart to the track normal, steers or drifts, and replaces the
 * velocity on the ground. Boost timers, drift time and external force vectors carry over between
 * steps. SetInputEntity must supply the kart and config before Start runs, because ResetVars
 * reaches m_kart.effect through UnDriftBoost.
 */
using UnityEngine;

public class KartPhysics : KartMonoBehaviour
{
	#region Properties
	/// <summary>
	/// Found among the children in Start. Every fixed step it supplies the track distance, the
	/// track normal, the touch percent and the per-wheel ground casts.
	/// </summary>
	[SerializeField, ReadOnly] protected StabilizerController m_stabilizer;
	public KartInputConfig m_config;

	//------------------------------------------------------------
	// Control variables.
	//------------------------------------------------------------
	protected KartBehaviour m_kart;
	/// <summary>
	/// Most movement is written straight into this body's velocity rather than applied as forces.
	/// Gravity and kart-to-kart pushes are the exceptions.
	/// </summary>
	protected Rigidbody m_rigidBody;
	
	internal OurAutoCam m_kartCamera;
	internal KartStateRecorder m_recorder;

	/// <summary>
	/// Captured at the end of every HandlingManager pass, before the physics engine resolves
	/// contacts. CollisionRotation and OnCollisionExit can therefore use the speed the kart had
	/// before the impact.
	/// </summary>
	private Vector3 m_preCollisionVelocity;
	private float m_preLerpVelocityMagnitude;
	private float m_autoCorrectAngle;
	private float m_hitRecover;
	private bool m_heavyKartCollision;
	private bool m_tweenStarted;

	/// <summary>
	/// Copied from the stabilizer distance (or the custom override) each step, after handling has
	/// run.
	/// </summary>
	internal float m_currentKartDistanceToTrack;

	/// <summary>
	/// The hit fields drive a spin after a hit. The curve is evaluated over the elapsed fraction of
	/// m_hitAnimationTime, and the rotation is lerped from m_preHitRotation to m_posHitRotation.
	/// </summary>
	private AnimationCurve m_hitAnimationCurve;
	private float m_hitRotationAngle;
	private float m_hitAnimationTimer;
	private float m_hitAnimationTime;
	private float m_hitTimeLight;
	private float m_hitTimeMedium;
	private float m_hitTimeHard;
	private Quaternion m_preHitRotation;
	private Quaternion m_posHitRotation;

	public delegate void KartTouchGroundEvent(Vector3 position);
	public event KartTouchGroundEvent OnKartTouchGround;

	/// <summary>
	/// Reassigned every fixed step to either the normal or the wrong-way maximum, and rebuilt
	/// whenever fuel changes the config.
	/// </summary>
	[SerializeField, ReadOnly] private float m_currentMaxSpeed;
	[SerializeField, ReadOnly] internal float m_currentForwardSpeed;

	/// <summary>
	/// The outer external force that was added last step. It is subtracted again before the next
	/// velocity update so the force does not pile up, and GetKartSpeed removes its magnitude from
	/// the reported speed.
	/// </summary>
	protected Vector3 m_externalOuterLastSpeedVector;
	/// <summary>
	/// Extra forward velocity that UpdateDash shapes by the dash curve while the dash timer runs.
	/// </summary>
	protected Vector3 m_dashSpeedVector;

	[SerializeField, ReadOnly] private float m_currentAcceleration;

	/// <summary>
	/// Rebuilt from zero each step and added to the acceleration curve value in AccelerationUpdate.
	/// </summary>
	[ReadOnly] protected float m_maxAccelerationBoostFactor;
	private float m_currMaxAccelBoostFactor;
	private float m_currDriftMaxAccelBoostFactor;
	private float m_rampFallBoost;

	protected float m_raceableObjAccelerationBoostFactor;
	 [ReadOnly] private float m_turningBoostFactor;

	/// <summary>
	/// Rebuilt each step from a base of 1. It multiplies every speed cap in AccelerationUpdate,
	/// FrozenUpdate and the water slowdown checks.
	/// </summary>
	protected internal float m_maxSpeedboostFactor { get; protected set; }
	protected float m_raceableObjSpeedBoostFactor;
	/// <summary>
	/// Both vectors are zeroed at the start of UpdateRaceableObjectsSpeedEffects. Values set
	/// between steps therefore last only until that call.
	/// </summary>
	public Vector3 m_externalOuterSpeedVector { get; protected set; }
	public Vector3 m_externalInnerSpeedVector { get; protected set; }

	/// <summary>
	/// Seconds of continuous steering. CalculateTurningFactor uses it to ramp in the skid speed
	/// loss, and NormalSteeringUpdate zeroes it when there is no turn input.
	/// </summary>
	private float m_turningTime;
	internal float m_skiddingValue;

	internal virtual bool m_isTurningRight
	{
		// Input counts as turning only past the global dead zone, so small stick noise reads as
		// straight.
		get { return m_turning > PrefabManager.PrefabEntity.inputConfigGlobal.deadInputFactor; }
	}

	internal virtual bool m_isTurningLeft
	{
		get { return m_turning < -PrefabManager.PrefabEntity.inputConfigGlobal.deadInputFactor; }
	}

	internal virtual bool m_isTurning
	{
		get { return (m_isTurningRight || m_isTurningLeft) && m_isTurningRight != m_isTurningLeft; }
	}

	/// <summary>
	/// COLLISION_TURN_MIN_TIME is passed as the slide threshold for "Wall" contacts.
	/// COLLISION_TURN_MAX_TIME is the drift time after which steering input starts to modulate the
	/// drift angle.
	/// </summary>
	private const float COLLISION_TURN_MAX_TIME = .2f;
	private const float COLLISION_TURN_MIN_TIME = .05f;
	private float m_collisionTurnTimer;
	private float m_collisionTurnAngle;
	/// <summary>
	/// Fixed time until which another crash sound and effect are suppressed.
	/// </summary>
	private float m_collisionLockTime;

	/// <summary>
	/// Accumulates while drifting and selects the boost category. ClearDrift zeroes it, and
	/// ResetDriftTime caps it at the first threshold.
	/// </summary>
	[HideInInspector] public float m_driftTime = 0;
	[ReadOnly] public bool m_isDriftTurningLeft = false;
	[ReadOnly] public bool m_isDriftTurningRight = false;
	protected bool m_isDriftInCoolDown;
	/// <summary>
	/// A 0.1 s cooldown set by ClearDrift. While it runs, CanDrift refuses to start a new drift.
	/// </summary>
	internal float m_driftCooldownTimer;
	internal float m_driftBoostTimer;

	[Header("Inputs Status")]
	[ReadOnly] public bool m_isAccelerating;
	[ReadOnly] public bool m_isBraking;
	[ReadOnly] public bool m_isDrifting;
	[ReadOnly] public float m_turning;

	[ReadOnly] public bool m_isBoosted;
	[ReadOnly] public bool m_isDriftBoosted;
	[ReadOnly] public bool m_isBoostAutoAccelerating;
	[ReadOnly] public bool m_normalizeSpeedAfterBoost;

	/// <summary>
	/// Kept so that FixedUpdate can record it and NormalHandlingUpdate can read its external
	/// forces.
	/// </summary>
	private KartInputState m_currInputState;
	private KartParamsState m_currParamsState;

	private KartInputStatus m_currConfigStatus;
	/// <summary>
	/// The unscaled stats. Fuel scaling always multiplies this value, never the current one, so the
	/// loss does not compound.
	/// </summary>
	protected KartInputStatus m_originalConfigStatus;

	[Header("Kart state Info")]
	internal bool m_isWrongWay;
	[ReadOnly] public bool m_isReverse;
	/// <summary>
	/// Fixed time until which ground contact is forced false, so a drum launch is not cancelled by
	/// the wheels still touching.
	/// </summary>
	private float m_touchingGroundLockedUntil;
	private const int MISS_GROUND_IGNORE_FRAME_COUNT = 3;
	/// <summary>
	/// Counts down the steps after contact is lost. Steering keeps its ground behaviour for 3 fixed
	/// steps, which hides single-step misses.
	/// </summary>
	private int m_touchingGroundFrameIgnore = MISS_GROUND_IGNORE_FRAME_COUNT;
	private bool m_prevIsTouchingGround = true;

	protected bool m_enableRecord = false;
	private bool m_isAutoSpeed;
	/// <summary>
	/// Consecutive fixed steps without ground contact. It controls the landing sound threshold and
	/// pitch.
	/// </summary>
	private int m_offGroundFrames;

	[HideInInspector] public float m_lastOffroadAmount = 0;
	/// <summary>
	/// While this runs after first touching offroad, the offroad slowdown is not applied.
	/// </summary>
	private float m_offroadImmunityTimer = 0;

	public bool m_useCustomStabilizerVars;
	public float m_customDistanceToTrack;

	[Header("Track Objects Interaction")]
	[ReadOnly] public float m_onIceAmount;
	[ReadOnly] public float m_onWaterAmount;
	[ReadOnly] public float m_onLavaAmount;
	internal float m_waterTurnAdd;
	internal float m_burnTimer;
	internal float m_burnTarget;
	internal const float BURN_TIME = 3f;

	[HideInInspector] public float lastWaterAmount;
	[HideInInspector] public float lastLavaAmount;
	[HideInInspector] public float lastIceAmount;
	[HideInInspector] public float lastMudAmount;


	/// <summary>
	/// The fuel factor starts at 1.1, refills by 0.6 per pickup, decays 0.3 per second, and stats
	/// scale from 0.8 at zero fuel up to 1 at full. These constants are also used as plain
	/// multipliers elsewhere in this class.
	/// </summary>
	internal const float m_statsFuelMax = 1.1f;
	internal const float m_statsFuelRefill = 0.6f;
	internal const float m_statsFuelDecay = 0.3f;
	internal const float m_statsFueltMin = 0.8f;

	public bool m_isStatsFuelEnabled;
	public float m_statsFuelFactor { get; protected set; }
	/// <summary>
	/// These requests are queued by AddFuel, AddBoost and EnemyHit. The next SetInputState consumes
	/// them.
	/// </summary>
	protected bool m_addFuel;
	protected bool m_addBoost;
	protected bool m_enemyHit;
	protected bool m_enemyHitM;
	protected bool m_enemyHitH;

	internal float m_itemBoostTimer;

	public bool m_isOnAir { get; protected set; }
	public bool m_isTouchingGround { get; protected set; }

	public float m_currMaxDistanceToGround { get; protected set; }

	/// <summary>
	/// A drum launch lasts m_drumTime (0.3 s). Another launch is locked out for 0.75 s after it
	/// starts.
	/// </summary>
	private float m_drumLockedUntil;
	internal const float m_drumTime = .3f;
	protected Vector3 m_drumForce;
	protected float m_drumTimer;
	protected bool m_drumHit;
	protected AnimationCurve m_drumJumpCurve;

	public bool m_rampJump { get; protected set; }

	protected bool m_activateDash;
	protected int m_dashSlots;
	protected int m_dashCount;
	protected float m_dashTimer;

	protected int m_shieldSlots;
	protected int m_shieldCount;
	/// <summary>
	/// Each remaining value is slots minus used count. These are zero until SetSpecialPoints runs.
	/// </summary>
	public int GetShieldCount() { return m_shieldCount; }
	public int GetShieldSlots() { return m_shieldSlots; }
	public int GetShieldRemaining() { return m_shieldSlots - m_shieldCount; }
	public int GetDashCount() { return m_dashCount; }
	public int GetDashSlots() { return m_dashSlots; }
	public int GetDashRemaining() { return m_dashSlots - m_dashCount; }

	protected int m_superDriftSlots;
	protected int m_superDriftCount;
	public int GetSuperDriftCount() { return m_superDriftCount; }
	public int GetSuperDriftSlots() { return m_superDriftSlots; }
	public int GetSuperDriftRemaining() { return m_superDriftSlots - m_superDriftCount; }
	#endregion

	protected void SetPosition(Vector3 position)
	{
		this.transform.position = position;
	}

	/// <summary>
	/// Reads the build's nitro, shield and super-drift points as slot counts. Used counts are not
	/// reset here.
	/// </summary>
	public void SetSpecialPoints(KartBuild build)
	{
		m_dashSlots = build.buildStats.GetSpecialPoints(KartSpecialType.Nitro);
		m_shieldSlots = build.buildStats.GetSpecialPoints(KartSpecialType.Shield);
		m_superDriftSlots = build.buildStats.GetSpecialPoints(KartSpecialType.SuperDrift);
	}

	#region Methods
	/// <summary>
	/// Caches components and the global hit-animation tuning, then resets the runtime state. m_kart
	/// must already be assigned, because ResetVars reaches m_kart.effect.
	/// </summary>
	protected virtual void Start()
	{
		m_rigidBody = GetComponent<Rigidbody>();
		m_stabilizer = GetComponentInChildren<StabilizerController>();
		m_kartCamera = m_rigidBody.GetComponent<KartBehaviour>().camera;


		m_hitAnimationCurve = PrefabManager.PrefabEntity.visualConfigGlobal.HitAnimationCurve;
		m_hitRotationAngle = PrefabManager.PrefabEntity.visualConfigGlobal.HitRotationAmount;

		m_hitTimeLight = PrefabManager.PrefabEntity.visualConfigGlobal.HitAnimationDurationLight;
		m_hitTimeMedium = PrefabManager.PrefabEntity.visualConfigGlobal.HitAnimationDurationMedium;
		m_hitTimeHard = PrefabManager.PrefabEntity.visualConfigGlobal.HitAnimationDurationHard;



		ResetVars();
	}

	/// <summary>
	/// Runs before any Unity callback. The speed multiplier starts at 1 so that speed caps are not
	/// zero before the first fixed step.
	/// </summary>
	public KartPhysics()
	{
		this.m_recorder = new KartStateRecorder(string.Empty);
		this.m_maxSpeedboostFactor = 1.0f;
		this.m_maxAccelerationBoostFactor = 0.0f;
	}

	/// <summary>
	/// Refills fuel and clears drift without granting its boost (ClearDrift(false)). This leaves
	/// the 0.1 s drift cooldown running.
	/// </summary>
	public virtual void ResetVars()
	{
		m_statsFuelFactor = m_statsFuelMax;
		m_currMaxDistanceToGround = 0;
		m_preLerpVelocityMagnitude = 0f;
		m_preCollisionVelocity = Vector3.zero;

		m_isAccelerating = false;
		m_isDrifting = false;
		m_heavyKartCollision = false;

		if (m_kartCamera)
			m_kartCamera.SetNormalConfig();

		UnDriftBoost();
		ClearDrift(false);
	}

	/// <summary>
	/// Builds the tuning config from the stats and stores the same stats as both the original and
	/// the current config status.
	/// </summary>
	internal void SetInputEntity(KartBehaviour kart, KartInputStatus status)
	{
		this.m_kart = kart;

		this.m_config = new KartInputConfig(status);
		this.m_currentMaxSpeed = m_config.maxSpeed;
		this.m_originalConfigStatus = status;
		this.m_currConfigStatus = status;
	}

	protected void Accelerating(bool state)
	{
		this.m_isAccelerating = state;
	}

	protected void Braking(bool state)
	{
		this.m_isBraking = state;
	}

	protected void Drifting(bool state)
	{
		this.m_isDrifting = state;
	}

	/// <summary>
	/// Buttons already pressed in the incoming state are kept. Otherwise the locally queued
	/// requests are written into it, so the state stored for recording carries them. Each effect is
	/// applied once, and then the queue is cleared.
	/// </summary>
	public void SetInputState(KartInputState inputState)
	{
		if (inputState == null) {
			Debug.LogError("Cannot set the Input, InputState is null!");
			return;
		}
		bool fuelInput = inputState.GetButton(InputButtonType.FuelBonus);
		bool boostInput = inputState.GetButton(InputButtonType.BoostBonus);
		bool enemyHitInput = inputState.GetButton(InputButtonType.EnemyHit);
		bool enemyHitMInput = inputState.GetButton(InputButtonType.EnemyHitMedium);
		bool enemyHitHInput = inputState.GetButton(InputButtonType.EnemyHitHard);

		if (!fuelInput) {
			inputState.SetButton(InputButtonType.FuelBonus, m_addFuel);
		}

		if (!boostInput) {
			inputState.SetButton(InputButtonType.BoostBonus, m_addBoost);
		}

		if (!enemyHitInput) {
			inputState.SetButton(InputButtonType.EnemyHit, m_enemyHit);
		}
		if (!enemyHitMInput) {
			inputState.SetButton(InputButtonType.EnemyHitMedium, m_enemyHitM);
		}
		if (!enemyHitHInput) {
			inputState.SetButton(InputButtonType.EnemyHitHard, m_enemyHitH);
		}
		
		this.m_currInputState = inputState;
		// Applying the axis and buttons here means FixedUpdate works from the latest state stored
		// in m_currInputState.
		SetTurn(inputState.GetAxis());
		Drifting(inputState.GetButton(InputButtonType.Drift));
		Accelerating(inputState.GetButton(InputButtonType.Accelerate));

		DashEffect(inputState.GetButton(InputButtonType.Dash));

		//fuel
		if (m_addFuel || fuelInput) {
			m_statsFuelFactor = Mathf.Min(m_statsFuelMax, m_statsFuelFactor + m_statsFuelRefill);
		}
		//boost
		if (m_addBoost || boostInput) {
			BoostEffect(m_config.driftBoostDuration, GetMaxRegularBoost(), true);
		}

		//hit
		if (m_enemyHitH || enemyHitHInput) {
			HitEffect(EnemyHitForce.Hard);
		}
		else if(m_enemyHitM || enemyHitMInput) {
			HitEffect(EnemyHitForce.Medium);
		}
		else if(m_enemyHit || enemyHitInput) {
			HitEffect(EnemyHitForce.Light);
		}

		m_addFuel = false;
		m_addBoost = false;
		m_enemyHit = false;
		m_enemyHitM = false;
		m_enemyHitH = false;
	}

	/// <summary>
	/// Ignored unless fuel stats are enabled, so no refill is queued.
	/// </summary>
	public virtual void AddFuel()
	{
		if(m_isStatsFuelEnabled)
			m_addFuel = true;
	}

	public virtual void AddBoost()
	{
		m_addBoost = true;
	}

	public void EnemyHit(EnemyHitForce hitForce)
	{
		switch (hitForce) {
		case EnemyHitForce.Light:
			m_enemyHit = true;
			break;
		case EnemyHitForce.Medium:
			m_enemyHitM = true;
			break;
		case EnemyHitForce.Hard:
			m_enemyHitH = true;
			break;
		}
	}

	public void TogglePhysics(bool option)
	{
		m_rigidBody.isKinematic = !option;
	}

	public void ToggleAutoSpeed(bool option)
	{
		this.m_isAutoSpeed = option;
	}

	public void ToggleRecord(bool option)
	{
		this.m_enableRecord = option;
	}

	#region Speed & Turning Functions

	public const float kartMaxSpeed = 16.0f;

	/// <summary>
	/// Forward speed, minus the outer external push, over 16. For example, 12 forward with a push
	/// of 2 gives (12 − 2) / 16 = 0.625. The result can go negative and returns 0 without a body.
	/// </summary>
	public float GetKartSpeed()
	{
		float outerSpeedMagnitude = m_externalOuterLastSpeedVector.magnitude;

		return m_rigidBody != null ?
			(Vector3.Project(m_rigidBody.velocity, this.m_rigidBody.transform.forward).magnitude - outerSpeedMagnitude) / kartMaxSpeed : 0.0f;
	}

	public virtual void SetSpeedUp(float speedUp)
	{
	}

	/// <summary>
	/// Sets the speed to exactly maxSpeed along the current direction and stops spin. A zero
	/// velocity stays zero because its normalized vector is zero.
	/// </summary>
	public void AdjustKartSpeedWithStats()
	{
		m_rigidBody.velocity = m_rigidBody.velocity.normalized * m_config.maxSpeed;
		m_rigidBody.angularVelocity = Vector3.zero;
	}

	/// <summary>
	/// Sums additive terms onto 1. For example, 1 + 0.2 slope − 0.1 offroad − 0.15 drift = 0.95. AI
	/// karts take only 0.6 of the track object speed term. The result is kept positive so the caps
	/// built from it never reach zero.
	/// </summary>
	protected void UpdateMaxSpeedBoostValue(float dt)
	{
		m_maxSpeedboostFactor = 1f;

		m_maxSpeedboostFactor += CalculateGravityMaxSpeed();
		m_maxSpeedboostFactor += CalculateGroundSpeedEffect(dt);
		m_maxSpeedboostFactor += CalculateTurningFactor();
		m_maxSpeedboostFactor += CalculateDriftingFactor();
		m_maxSpeedboostFactor += (m_kart.behaviourType == KartBehaviourType.AI ?
		                          this.m_raceableObjSpeedBoostFactor * m_statsFuelRefill : this.m_raceableObjSpeedBoostFactor);

		if (m_maxSpeedboostFactor <= 0)
			m_maxSpeedboostFactor = 0.001f;
	}

	/// <summary>
	/// The turning and drifting penalties are reused here, so skidding slows both top speed and
	/// acceleration. The track object term read here is the one gathered in the previous step,
	/// because FixedUpdate recomputes it right after this call.
	/// </summary>
	internal void UpdateMaxAccelerationBoostValue()
	{
		m_maxAccelerationBoostFactor = 0f;

		m_maxAccelerationBoostFactor += CalculateGravityAcceleration();
		m_maxAccelerationBoostFactor += CalculateTurningFactor();
		m_maxAccelerationBoostFactor += CalculateDriftingFactor();
		m_maxAccelerationBoostFactor += (m_kart.behaviourType == KartBehaviourType.AI ?
		                                 this.m_raceableObjAccelerationBoostFactor * m_statsFuelRefill : this.m_raceableObjAccelerationBoostFactor);
	}

	/// <summary>
	/// With auto speed it reports a fixed 0.25. Otherwise it is forward speed over maxSpeed ×
	/// boost, which is not clamped. MaxTurning clamps it, while AccelerationUpdate passes it raw
	/// into the curve.
	/// </summary>
	internal float SpeedPercent(float boost = 1f)
	{
		return m_isAutoSpeed ? .25f : Vector3.Project(m_kart.rigidbody.velocity, m_kart.rigidbody.transform.forward).magnitude / (m_config.maxSpeed * boost);
	}

	public void ImpactEffect(float intensity)
	{
		// Lasts only until the next UpdateRaceableObjectsSpeedEffects zeroes the inner vector.
		m_externalInnerSpeedVector = transform.up* intensity * 4f;
		m_kartCamera.FallImpact(intensity * 3f);
	}

	#region Ground Effect
	public enum Wheel
	{
		RearL, RearR, FrontL, FrontR
	}

	/// <summary>
	/// Averages the four wheels: each wheel on offroad adds offroadSlowEffect, so 2 wheels give 0.5
	/// × offroadSlowEffect. Leaving clean ground starts the immunity timer, and while it runs the
	/// result is 0. Fully clean ground stops the timer.
	/// </summary>
	protected float CalculateGroundSpeedEffect(float dt)
	{
		float lastOffroadAmount = m_lastOffroadAmount;
		m_lastOffroadAmount = (ReturnGroundSpeedEffect(m_kart.entity.build.wheelFrontL, Wheel.FrontL)
		                       + ReturnGroundSpeedEffect(m_kart.entity.build.wheelFrontR, Wheel.FrontR)
		                       + ReturnGroundSpeedEffect(m_kart.entity.build.wheelRearL, Wheel.RearL)
		                       + ReturnGroundSpeedEffect(m_kart.entity.build.wheelRearR, Wheel.RearR)) * 0.25f;

		if (lastOffroadAmount == 0 && m_lastOffroadAmount != 0) {
			m_offroadImmunityTimer = m_config.groundImmunityTime;
		} else if (m_lastOffroadAmount == 0) {
			m_offroadImmunityTimer = 0;
		}

		if (m_offroadImmunityTimer > 0) {
			m_offroadImmunityTimer -= dt;
			return 0.0f;
		}

		float newBoostFactor = m_lastOffroadAmount * m_config.groundEffectFactor;

		return newBoostFactor;
	}

	/// <summary>
	/// Also sets each wheel's offroad visual flag as a side effect, so effects follow the same
	/// contact test as the slowdown.
	/// </summary>
	private float ReturnGroundSpeedEffect(KartWheel wheel, Wheel type)
	{
		if (m_isTouchingGround && wheel.racePhysicCast != null && wheel.racePhysicCast.onOffroad) {
			switch (type) {
			case Wheel.RearL:
				m_kart.effect.OffroadWheelRearL = true;
				break;
			case Wheel.RearR:
				m_kart.effect.OffroadWheelRearR = true;
				break;
			case Wheel.FrontL:
				m_kart.effect.OffroadWheelFrontL = true;
				break;
			case Wheel.FrontR:
				m_kart.effect.OffroadWheelFrontR = true;
				break;
			default:
				break;
			}
			return PrefabManager.PrefabEntity.inputConfigGlobal.offroadSlowEffect;
		}
		switch (type) {
		case Wheel.RearL:
			m_kart.effect.OffroadWheelRearL = false;
			break;
		case Wheel.RearR:
			m_kart.effect.OffroadWheelRearR = false;
			break;
		case Wheel.FrontL:
			m_kart.effect.OffroadWheelFrontL = false;
			break;
		case Wheel.FrontR:
			m_kart.effect.OffroadWheelFrontR = false;
			break;
		default:
			break;
		}
		return 0.0f;
	}
	#endregion

	#region Objects Effect
	/// <summary>
	/// Rebuilds the track object factors from zero each step, one quarter per wheel. Airborne
	/// player karts get none, while AI karts sample even in the air. A drum hit starts a 0.3 s
	/// launch whose force follows the drum curve.
	/// </summary>
	protected void UpdateRaceableObjectsSpeedEffects()
	{
		m_raceableObjAccelerationBoostFactor = 0f;
		m_raceableObjSpeedBoostFactor = 0f;
		m_externalOuterSpeedVector = Vector3.zero;
		m_externalInnerSpeedVector = Vector3.zero;
		m_drumHit = false;

		if (m_isTouchingGround || m_kart.behaviourType == KartBehaviourType.AI)
		{
			lastWaterAmount = 0;
			lastLavaAmount = 0;
			lastIceAmount = 0;
			lastMudAmount = 0;
			ReturnRaceableObjectSpeedEffect(m_kart.entity.build.wheelFrontL);
			ReturnRaceableObjectSpeedEffect(m_kart.entity.build.wheelFrontR);
			ReturnRaceableObjectSpeedEffect(m_kart.entity.build.wheelRearL);
			ReturnRaceableObjectSpeedEffect(m_kart.entity.build.wheelRearR);
		}

		// Decremented every step, so it goes negative between launches. Only a positive value
		// applies force.
		m_drumTimer -= Time.fixedDeltaTime;

		if (m_drumHit && Time.fixedTime > m_drumLockedUntil)
		{
			m_drumTimer = m_drumTime;
			// The retrigger lock covers 0.3 + 0.45 = 0.75 s, and ground contact is ignored for the
			// 0.3 s launch.
			m_drumLockedUntil = Time.fixedTime + (m_drumTime + .45f);
			m_touchingGroundLockedUntil = Time.fixedTime + m_drumTime;
			ManagerSounds.Play3D(this.transform, 10, "Jump drum");
		}

		if (m_drumTimer > 0)
		{
			// The curve runs over the elapsed fraction. For example, a timer of 0.15 of 0.3
			// evaluates it at 0.5.
			m_externalInnerSpeedVector += m_drumForce* m_drumJumpCurve.Evaluate(1f - m_drumTimer / m_drumTime);
		}
	}

	/// <summary>
	/// Each wheel on an object adds a quarter of that object's acceleration, speed and push. Four
	/// wheels on a pad therefore give its full effect.
	/// </summary>
	private void ReturnRaceableObjectSpeedEffect(KartWheel wheel)
	{
		if (wheel.racePhysicCast == null || !wheel.racePhysicCast.onRaceableObject) {
			return;
		}
		RaceableObject raceableObj = wheel.racePhysicCast.hit.collider.gameObject.GetComponentInParent<RaceableObject>();

		if (raceableObj) {
			if (raceableObj.IsColliding(wheel.racePhysicCast.hit.point)) {
				this.m_raceableObjAccelerationBoostFactor += raceableObj.AccelerationEffect() * 0.25f;
				this.m_raceableObjSpeedBoostFactor += raceableObj.SpeedEffect() * 0.25f;
				this.m_externalOuterSpeedVector += raceableObj.SpeedVector(m_rigidBody.velocity.normalized) * 0.25f;

				float boostValue = raceableObj.GetBoost();
				if (boostValue > 0) {
					// BoostApplied fires only when the kart is not already boosted, so a pad under
					// several wheels notifies it once. Each wheel still refreshes the 0.5 s timer.
					if (!this.m_isBoosted)
						raceableObj.BoostApplied(this.m_kart);
					m_currMaxAccelBoostFactor = boostValue;
					this.m_isBoosted = true;
					m_itemBoostTimer = 0.5f;
				}

				//mud
				if (raceableObj is PoolBehaviour && ((PoolBehaviour)raceableObj).m_type == PoolType.Mud) {
					// Multiplies the whole speed factor accumulated so far, including other
					// wheels. With offRoad 0.5 the factor becomes 0.8 of its value.
					this.m_raceableObjSpeedBoostFactor *= Mathf.Lerp(1f, m_statsFuelRefill, this.m_config.offRoad);
					lastMudAmount += .25f;
				}

				//ramp
				else if (raceableObj is RampBehaviour) {
					this.m_rampJump = true;
				}

				//drum
				else if (raceableObj is DrumBehaviour) {
					this.m_drumHit = true;
					DrumBehaviour drum = (DrumBehaviour)raceableObj;
					if (m_kart.behaviourType == KartBehaviourType.Player) {
						drum.ActivateAnimation();
					}
					this.m_drumForce = drum.GetJumpForce(this.m_rigidBody.velocity, out this.m_drumJumpCurve);
				}
			}
		}
	}

	/*-----------------------------  WATER, ICE AND LAVA ----------------------------- */

	public void UpdateGroundSpecialEffect()
	{
		m_onWaterAmount = 0f;
		m_onIceAmount = 0f;
		m_onLavaAmount = 0f;

		GetGroundSpecialEffect(m_kart.entity.build.wheelFrontL);
		GetGroundSpecialEffect(m_kart.entity.build.wheelFrontR);
		GetGroundSpecialEffect(m_kart.entity.build.wheelRearL);
		GetGroundSpecialEffect(m_kart.entity.build.wheelRearR);

		// The clamp's lower bound is the current target, so this line can only raise the burn. For
		// example, a target of 0.3 with a lava value of 0.1 stays at 0.3. Water, BurnedUpdate or
		// leaving the Playing state lower it.
		m_burnTarget = Mathf.Clamp(GetLavaAmountStatsBased(), m_burnTarget, 1);

		// Any water contact cancels lava and burning completely.
		if (m_onWaterAmount > 0)
		{
			m_onLavaAmount = 0;
			m_burnTarget = 0f;
			m_burnTimer = 0;
		}
		if (GameModeBase.GameModeStatus != GameModeState.Playing)
		{
			m_onWaterAmount = 0f;
			m_onIceAmount = 0f;
			m_onLavaAmount = 0f;
			m_burnTarget = 0f;
		}
	}

	/// <summary>
	/// Stops the wheel's special particle unless a pool under it just played a custom one.
	/// </summary>
	public void GetGroundSpecialEffect(KartWheel wheel)
	{
		bool specialEffectChanged = false;
		if (m_isTouchingGround && wheel.racePhysicCast != null && wheel.racePhysicCast.onRaceableObject) {
			RaceableObject hitObj = wheel.racePhysicCast.hit.collider.gameObject.GetComponentInParent<RaceableObject>();
			if (hitObj && hitObj is PoolBehaviour) {
				specialEffectChanged = ManagePoolEffect(wheel, hitObj as PoolBehaviour);
			}
				
		}

		if (!specialEffectChanged) {
			wheel.StopSpecialEffectParticle();
		}

	}

	float GetWaterAmountStatsBased()
	{
		// A heavier kart feels less water. A normalized weight of 1 halves the amount, and a
		// weight of 0 keeps it whole.
		return m_onWaterAmount * (1 - 0.5f * KartInputStatus.GetStatNormalized(m_currConfigStatus.weight));
	}

	float GetLavaAmountStatsBased()
	{
		// Lava scales up with weight, so a normalized weight of 0 feels no lava.
		return m_onLavaAmount * KartInputStatus.GetStatNormalized(m_currConfigStatus.weight);
	}

	float GetIceAmountStatsBased()
	{
		return m_onIceAmount;
	}

	/// <summary>
	/// Returns true only when a custom particle was started. The caller uses that to decide whether
	/// to stop the wheel particle.
	/// </summary>
	private bool ManagePoolEffect(KartWheel wheel, PoolBehaviour pool)
	{
		if (wheel.racePhysicCast != null) {
			if (!pool.IsColliding(wheel.racePhysicCast.hit.point)) {
				return false;
			}
		}

		switch (pool.m_type) {
		case PoolType.Water:
			m_onWaterAmount += .25f;
			break;
		case PoolType.Ice:
			m_onIceAmount += .25f;
			break;
		case PoolType.Lava:
			m_onLavaAmount += .25f;
			break;
		}

		bool specialEffectChanged = false;
		if (pool.m_customParticles != null) {
			wheel.PlaySpecialEffectParticle(pool.m_customParticles, pool.m_type);
			specialEffectChanged = true;
		}

		if (pool.m_lastingParticles != null) {
			wheel.PlayLastingEffectParticle(pool.m_lastingParticles, pool.m_type, pool.m_lastingParticlesTime);
		}

		return specialEffectChanged;
	}

	internal void WaterRotation(float rotationAmount)
	{
		// Eases toward the target at 2 × dt per step. At dt 0.02 it closes 4% of the gap each
		// step, and the result is applied as yaw.
		m_waterTurnAdd = Mathf.Lerp(m_waterTurnAdd, rotationAmount, Time.fixedDeltaTime * 2f) ;
		RotateKart(m_waterTurnAdd);
	}

	/// <summary>
	/// Keeps the speed but points it along the given direction. The boost normalization flag is
	/// cleared once the speed is back under the cap.
	/// </summary>
	internal void FrozenUpdate(Vector3 forwardAlignedIn)
	{
		Vector3 frozenVelocity = forwardAlignedIn.normalized * m_rigidBody.velocity.magnitude;
		m_rigidBody.velocity = frozenVelocity;
		
		if (frozenVelocity.magnitude <= m_config.maxSpeed * m_maxSpeedboostFactor)
			m_normalizeSpeedAfterBoost = false;
	}
	/// <summary>
	/// The burn ends 3 s after it starts accumulating. This clears the lava amount and the burn
	/// target.
	/// </summary>
	internal void BurnedUpdate()
	{
		m_burnTimer += Time.fixedDeltaTime;
		if(m_burnTimer >= BURN_TIME)
		{
			m_burnTimer = 0;
			m_onLavaAmount = 0;
			m_burnTarget = 0;
		}
	}
	#endregion

	#region Physics
	protected float CalculateGravityMaxSpeed()
	{
		TrackBehaviour track = TrackBehaviour.instance;
		if (track == null)
			return 0.0f;

		// Positive when the nose points down. For example, forward.y of −0.5 gives 0.5 ×
		// (GravityMaxSpdUp + weight factor), while a climb uses GravityMaxSpdDown with a negative
		// contribution.
		float speedContribution = -this.transform.forward.y;

		return speedContribution > 0 ?
			speedContribution * (track.GravityMaxSpdUp + m_config.weightInTrackGravityFactor) :
			speedContribution * (track.GravityMaxSpdDown + m_config.weightInTrackGravityFactor);
	}

	private float CalculateGravityAcceleration()
	{
		TrackBehaviour track = TrackBehaviour.instance;
		if (track == null)
			return 0.0f;

		// The sign test uses forward.y directly and picks the same way as
		// CalculateGravityMaxSpeed: nose down selects GravityAccelUp.
		float accelerationContribution = -this.transform.forward.y;

		return this.transform.forward.y < 0 ?
			accelerationContribution * (track.GravityAccelUp + m_config.weightInTrackGravityFactor) :
			accelerationContribution * (track.GravityAccelDown + m_config.weightInTrackGravityFactor);
	}


	protected void RotateKart(float angle)
	{
		this.transform.Rotate(new Vector3(0, angle, 0));
	}

	/// <summary>
	/// Returns 0 below the minimum speed or inside MaxTurning plus the skidding offset. Otherwise
	/// the skid is the overshoot ratio times a time ramp. For example, with a cap of 0.5, input 0.8
	/// and a full ramp, the skid is 0.6 and the factor is −0.6 × amountOfSpeedLostByTurning.
	/// </summary>
	protected float CalculateTurningFactor()
	{
		m_skiddingValue = 0f;
		
		if (m_kart.rigidbody.velocity.magnitude < m_config.minSpeedToLossInTurnig 
			|| Mathf.Abs(m_turning) < MaxTurning() + m_config.skiddingOffset)
			return 0.0f;

		float turnTimeCorrectionFactor = Mathf.InverseLerp(m_config.minTimeTurningToLossSpeed,
		                                                   m_config.maxTimeTurningToLossSpeed, m_turningTime);
		m_skiddingValue = Mathf.Clamp01((Mathf.Abs(m_turning) - MaxTurning()) / MaxTurning())
			* turnTimeCorrectionFactor;
		
		float currTurningFactor = m_skiddingValue * -m_config.amountOfSpeedLostByTurning;

		return currTurningFactor;
	}

	/// <summary>
	/// Turning authority is doubled when driving the wrong way.
	/// </summary>
	internal void UpdateTurningBoostValue()
	{
		m_turningBoostFactor = 1f;

		if (m_isWrongWay)
			m_turningBoostFactor += 1f;

		if (m_turningBoostFactor <= 0)
			m_turningBoostFactor = 0.001f;
	}

	internal float MaxTurning()
	{
		// The turning cap comes from the config curve over speed percent clamped to 0..1.
		return m_config.turningCurve.Evaluate(Mathf.Clamp01(SpeedPercent()));
	}

	/// <summary>
	/// Input above the cap returns the cap with the input's sign, and smaller input is scaled by
	/// the cap. With a cap of 0.5, input 0.8 gives 0.5 and input 0.4 gives 0.2.
	/// </summary>
	internal virtual float TurnPercent()
	{
		if (MaxTurning() * m_turningBoostFactor < Mathf.Abs(m_turning))
		{
			return Mathf.Sign(m_turning) * MaxTurning() * m_turningBoostFactor;
		}
		else
		{
			return m_turning * MaxTurning() * m_turningBoostFactor;
		}
	}

	internal float TurnForAnimation()
	{
		if (!this.m_isDrifting) {
			return TurnPercent();
		} else {
			return TurnPercent();
		}
	}

	protected void SetTurn(Vector2 input)
	{
		SetTurn(input.x);
	}

	protected void SetTurn(float value)
	{
		// The stick magnitude goes through the global response curve and the sign is restored
		// afterwards.
		m_turning = Mathf.Sign(value) * PrefabManager.PrefabEntity.inputConfigGlobal.curveInputFactor.Evaluate(Mathf.Abs(value));
	}

	/// <summary>
	/// Caps drift time at the first (Red) threshold. A Blue or Super charge drops back to Red,
	/// while a Red charge is kept. For example, a total of 2 and a first percent of 0.4 cap it at
	/// 0.8.
	/// </summary>
	protected void ResetDriftTime()
	{
		m_driftTime = Mathf.Min(m_driftTime, m_config.firstDriftBoostTimePercent * m_config.driftBoostTotalTime);
	}

	/// <summary>
	/// A flat penalty applied while any drift time exists at speed. It does not grow with drift
	/// length.
	/// </summary>
	protected float CalculateDriftingFactor()
	{
		if (m_driftTime <= 0 || m_kart.rigidbody.velocity.magnitude < m_config.minSpeedToLossInTurnig)
			return 0.0f;

		float currSpeedDrifting = -m_config.amountOfSpeedLostByDrifting;

		return currSpeedDrifting;
	}

	public enum DriftBoostCategory
	{
		None, Red, Blue, Super
	}

	/// <summary>
	/// Thresholds are checked from highest to lowest. Super requires both a full drift and a
	/// super-drift slot left, and otherwise a full drift counts as Blue.
	/// </summary>
	internal DriftBoostCategory GetDriftBoostCategory()
	{
		if (m_driftTime >= m_config.driftBoostTotalTime && GetSuperDriftRemaining() > 0)
			return DriftBoostCategory.Super;
		if (m_driftTime >= m_config.secondDriftBoostTimePercent * m_config.driftBoostTotalTime)
			return DriftBoostCategory.Blue;
		if (m_driftTime >= m_config.firstDriftBoostTimePercent * m_config.driftBoostTotalTime)
			return DriftBoostCategory.Red;
		return DriftBoostCategory.None;
	}

	internal float DriftToBoostPercent()
	{
		switch (GetDriftBoostCategory())
		{
		case DriftBoostCategory.None:
			return 0.0f;
		case DriftBoostCategory.Red:
			return m_config.firstDriftBoostBonusPercent;
		case DriftBoostCategory.Blue:
			return m_config.secondDriftBoostBonusPercent;
		case DriftBoostCategory.Super:
			return 1.0f;
		}
		return 0.0f;
	}

	public float GetDriftBoostDuration()
	{
		switch (GetDriftBoostCategory())
		{
		case DriftBoostCategory.None:
			return 0.0f;
		case DriftBoostCategory.Red:
			return m_config.firstDriftBoostDurationPercent;
		case DriftBoostCategory.Blue:
			return m_config.secondDriftBoostDurationPercent;
		case DriftBoostCategory.Super:
			return m_config.superDriftBoostDurationPercent;
		}
		return 0.0f;
	}

	/// <summary>
	/// With no super slots left, a full bar reports the Blue threshold, so the UI does not show an
	/// unreachable Super.
	/// </summary>
	internal float DriftTimePercentage()
	{
		if (m_config.driftBoostTotalTime <= 0)
			return 0f;
		float percentage = Mathf.Clamp01(m_driftTime / m_config.driftBoostTotalTime);
		if (percentage >= 1 && GetSuperDriftRemaining() <= 0)
			percentage = m_config.secondDriftBoostTimePercent;
		return percentage;
	}

	private DriftBoostCategory m_prevDriftBoostCategory = DriftBoostCategory.None;

	/// <summary>
	/// Consumes a super slot when Super is reached and scales the boost length by the category. The
	/// sound uses interp = (category − 1)/3: Red gives volume 0.5 and pitch 1.2, Blue about 0.67
	/// and 1.07, Super about 0.83 and 0.93.
	/// </summary>
	internal void DriftBoostEffect()
	{
		float boostPercentage = DriftToBoostPercent();
		if (boostPercentage == 0) {
			return;
		}

		DriftBoostCategory category = GetDriftBoostCategory();
		if (category == DriftBoostCategory.Super)
			m_superDriftCount++;
		
		if (category != DriftBoostCategory.None) {
			float interp = Mathf.Clamp01(((int)category - 1) / (4 - 1f));
			float volume = Mathf.Lerp(0.5f, 1f, interp);
			float pitch = Mathf.Lerp(KartPhysics.m_statsFuelMax + 0.1f, KartPhysics.m_statsFueltMin, interp);
			ManagerSounds.Play3D(this.transform, 2, "Powerup super drift use",0, volume, pitch);
		}

		m_currDriftMaxAccelBoostFactor = m_config.boostForDriftPercent.Evaluate(boostPercentage);
		m_isDriftBoosted = true;
		m_driftBoostTimer = m_config.driftBoostDuration * GetDriftBoostDuration();
		m_kart.effect.ShowBoost(true);
	}

	/// <summary>
	/// Burning blocks drifting. Dropping below the minimum speed also forgets the drift direction.
	/// A drift cannot begin during cooldown or without turn input.
	/// </summary>
	private bool CanDrift()
	{
		if (m_burnTarget > 0)
			return false;
		
		if (m_currentForwardSpeed < m_config.driftMinumumSpeed)
		{
			m_isDriftTurningLeft = m_isDriftTurningRight = false;
			return false;
		}

		if (m_isDriftInCoolDown || (m_driftTime == 0 && m_turning == 0))
		{
			return false;
		}

		return true;
	}

	internal void UnDriftBoost()
	{
		this.m_isDriftBoosted = false;
		m_driftBoostTimer = 0;
		m_kart.effect.ShowBoost(false);
	}

	/// <summary>
	/// DriftBoostEffect must run before the drift time is zeroed, since it reads that time to pick
	/// the boost.
	/// </summary>
	private void ClearDrift(bool activate=true)
	{
		if (m_kartCamera) {
			m_kartCamera.SetNormalConfig();
		}

		this.m_isDriftTurningLeft = this.m_isDriftTurningRight = false;
		if (activate)
			DriftBoostEffect();
		this.m_isDriftInCoolDown = true;
		this.m_driftCooldownTimer = 0.1f;
		this.m_driftTime = 0;
		this.m_waterTurnAdd = 0;
	}

	private void RemoveDriftCoolDown()
	{
		this.m_isDriftInCoolDown = false;
	}

	#region Dash
	/// <summary>
	/// Marks the recording invalid and gives practically unlimited dashes.
	/// </summary>
	public void DashCheat()
	{
		m_recorder.isRecordingValid = false;
		this.m_dashSlots = int.MaxValue;
	}

	/// <summary>
	/// Fires only in Playing state, with slots left, on press, and after the previous 1 s dash has
	/// finished. It grants a 0.5 s auto-accelerating boost at factor boostBonus.
	/// </summary>
	internal void DashEffect(bool doDash)
	{
		if (GameModeBase.GameModeStatus == GameModeState.Playing && m_dashCount < m_dashSlots && doDash && m_dashTimer <= 0)
		{
			BoostEffect(.5f, m_config.boostBonus, true);
			m_dashTimer = 1;
			ManagerSounds.Play3D(this.transform, 10, "Powerup dash");
			m_dashCount++;
		}
	}

	internal void UpdateDash(float dt)
	{
		if (m_dashTimer > 0)
		{
			// The curve is evaluated at the elapsed time 1 − timer, so the dash shape spans
			// exactly one second.
			m_dashSpeedVector = transform.forward * m_config.boostBonus * m_config.dashCurve.Evaluate(1 - m_dashTimer);
			m_dashTimer -= dt;
		}
		else
		{
			m_dashSpeedVector = Vector3.zero;
		}
	}

	public bool IsBoostDash()
	{
		return m_dashTimer > 0;
	}
	#endregion

	#region Shield
	public bool TestShieldDefend()
	{
		// Reports whether a shield is available without spending it.
		return  (m_shieldCount < m_shieldSlots);
	}

	/// <summary>
	/// Spends one shield slot if one remains. HitEffect returns early when this succeeds.
	/// </summary>
	public bool ApplyShieldDefend()
	{
		if (m_shieldCount < m_shieldSlots)
		{
			ManagerSounds.Play3D(this.transform, 10, "Powerup shield");
			m_shieldCount++;
			return true;
		}
		return false;
	}
	#endregion

	public float GetBoostLvl()
	{
		// The boost stat scaled by 0.01, so a stat of 50 gives 0.5.
		return m_originalConfigStatus.boost * 0.01f;
	}

	public float GetMaxRegularBoost()
	{
		// The drift boost curve at the Blue threshold. Boost pickups use it as their factor.
		return m_config.boostForDriftPercent.Evaluate(m_config.secondDriftBoostTimePercent);
	}

	/// <summary>
	/// Replaces any running boost's factor and timer rather than stacking them.
	/// </summary>
	internal void BoostEffect(float duration, float accelBoostFactor, bool isAutoAcceleratingIn)
	{
		m_isBoostAutoAccelerating = isAutoAcceleratingIn;
		m_currMaxAccelBoostFactor = accelBoostFactor;
		m_itemBoostTimer = duration;
		m_isBoosted = true;
	}

	internal void UnBoost()
	{
		m_isBoosted = false;
		m_isBoostAutoAccelerating = false;
	}

	/// <summary>
	/// Unlike AccelerationUpdate, this sum is not capped at boostBonus.
	/// </summary>
	public float GetBoostFX()
	{
		float boostFX = 0;
		if (m_isBoosted)
			boostFX += (m_currMaxAccelBoostFactor * m_config.boostBonus);
		if (m_isDriftBoosted)
			boostFX += (m_currDriftMaxAccelBoostFactor * m_config.boostBonus);
		return boostFX;
	}

	#endregion

	private void Update() {}

	protected virtual void FixedUpdate()
	{
		// The stabilizer and wheel casts run first so that ground, offroad and pool checks below
		// all use this step's contact data.
		m_stabilizer.StabilizedNormal(m_kart.entity.build.distanceToTrackContact, m_config.stabilizerRayDistance,
		                              m_config.distanceToTrackGravitate*0.1f);

		UpdateWheelsPhysic();

		// Update boost values;
		if (m_driftBoostTimer > 0)
		{
			m_driftBoostTimer -= Time.fixedDeltaTime;

			if (m_driftBoostTimer <= 0)
			{
				UnDriftBoost();
			}
		}

		if (m_driftCooldownTimer > 0)
		{
			m_driftCooldownTimer -= Time.fixedDeltaTime;
			if (m_driftCooldownTimer <= 0)
			{
				RemoveDriftCoolDown();
			}
		}

		if (m_itemBoostTimer > 0)
		{
			m_itemBoostTimer -= Time.fixedDeltaTime;
			if (m_itemBoostTimer <= 0)
			{
				UnBoost();
			}
		}

		// Captured before any rotation this step, so the recorded pose is the one at the start of
		// the step.
		KartParamsState currState = new KartParamsState {currPosition = m_kart.transform.position, currRotation = m_kart.transform.rotation};

		UpdateCollisionRotation();
		
		// While the timer runs, the rotation is driven from the curve. Handling stays blocked
		// through m_heavyKartCollision until ReturnControl.
		if (m_hitAnimationTimer > 0)
		{
			m_hitAnimationTimer -= Time.fixedDeltaTime;

			float currAnimTime = 1f - (m_hitAnimationTimer / m_hitAnimationTime);
			float evaluatedValue = m_hitAnimationCurve.Evaluate(currAnimTime);

			transform.rotation = Quaternion.Lerp(m_preHitRotation, m_posHitRotation, evaluatedValue);

			if (m_hitAnimationTimer <= 0)
			{
				ReturnControl();
			}
		}

		if (this.m_isStatsFuelEnabled && GameModeBase.GameModeStatus == GameModeState.Playing)
		{
			// Example: full fuel of 1.1 decays to 0.8 after 1 s, giving a stat factor of lerp(0.8,
			// 1, 0.8) = 0.96. The config is rebuilt only when the scaled stats differ.
			m_statsFuelFactor = Mathf.Max(0, m_statsFuelFactor - m_statsFuelDecay * Time.fixedDeltaTime);
			float statChangeFactor = Mathf.Lerp(m_statsFueltMin, 1f, Mathf.Min(1, m_statsFuelFactor) );
			KartInputStatus newStats = this.m_originalConfigStatus * statChangeFactor;

			if (newStats != this.m_currConfigStatus) {
				this.m_config = new KartInputConfig(newStats);
				this.m_currentMaxSpeed = m_config.maxSpeed;
				this.m_currConfigStatus = newStats;
			}
		}
		
		// Boost factors must be rebuilt before HandlingManager, which consumes them through
		// steering and AccelerationUpdate.
		UpdateMaxAccelerationBoostValue();
		UpdateRaceableObjectsSpeedEffects();
		UpdateMaxSpeedBoostValue(Time.fixedDeltaTime);
		UpdateTurningBoostValue();
		UpdateGroundSpecialEffect();
		UpdateDash(Time.fixedDeltaTime);
		
		if (m_isWrongWay)
			m_currentMaxSpeed = m_config.maxWrongWaySpeed;
		else
			m_currentMaxSpeed = m_config.maxSpeed;

		HandlingManager();

		if(m_enableRecord) {
			m_currInputState.m_currDistanceToTrack = (bool)m_stabilizer ?  m_stabilizer.m_trackDistanceMin : -1f;
			m_recorder.AddState(m_currInputState, currState);
		}
		

		DriftBoostCategory currDriftBoostCategory = GetDriftBoostCategory();
		// The start sound plays only when the category rises. A drop back to None on release
		// re-arms it for the next drift.
		if (currDriftBoostCategory > m_prevDriftBoostCategory)
		{
			float interp = Mathf.Clamp01(((int)currDriftBoostCategory - 1) / (4 - 1f));
			float volume = Mathf.Lerp(0.5f, 1f, interp);
			float pitch = Mathf.Lerp(KartPhysics.m_statsFuelMax + 0.1f, KartPhysics.m_statsFueltMin, interp);
			ManagerSounds.Play3D(this.transform, 2, "Powerup super drift start",0, volume, pitch);
		}
		m_prevDriftBoostCategory = currDriftBoostCategory;
	}

	private void HandlingManager()
	{
		float distanceKartTrack = m_stabilizer.m_trackDistanceMin;
		Vector3 trackNormal = m_stabilizer.m_trackNormal;
		bool onTrack = m_stabilizer.m_onTrack;
		// Computed from the real stabilizer distance before the custom override replaces it.
		float projectedLevel = distanceKartTrack / m_config.stabilizerRayDistance;

		if (m_useCustomStabilizerVars)
		{
			distanceKartTrack = m_customDistanceToTrack;
		}

		// A zero normal means no track was found. The fallback blends the track's up, derived from
		// its direction and right vector, with the kart's own up by projectedLevel. At 0.25 that
		// is 25% track up and 75% kart up.
		if (trackNormal.Equals(Vector3.zero))
		{
			Vector3 fallingNormal = Vector3.up;
			if (m_kart.trackable)
			{
				fallingNormal = -Vector3.Cross(m_kart.trackable.Direction, m_kart.trackable.RightVector);
			}
			trackNormal = (projectedLevel * fallingNormal) + (1 - projectedLevel) * transform.up;
		}

		// Tilts toward the track normal only when close enough to the track, so karts in high
		// flight keep their attitude.
		if (   distanceKartTrack <m_config.distanceToTrackGravitate) {
			transform.rotation = Quaternion.Lerp(transform.rotation,
			                                     Quaternion.FromToRotation(transform.up, trackNormal) * transform.rotation,
			                                     Time.fixedDeltaTime *  m_config.kartRotationToTrackNormalAmount);
		}

		// Angular velocity is cleared so that only the script rotates the kart.
		m_rigidBody.angularVelocity = Vector3.zero;

		if (!m_heavyKartCollision)
		{
			// Rotating the normal 90 degrees about the kart's right axis gives the kart's heading
			// laid flat on the track.
			Vector3 forwardAligned = Quaternion.AngleAxis(90, transform.right) * trackNormal;

			if (  m_burnTarget > 0)
				BurnedUpdate();
			NormalHandlingUpdate(forwardAligned, trackNormal, distanceKartTrack, m_stabilizer.m_trackStabilizedDist);
		}

		// A value of 1 means fully airborne. The kart counts as on air as soon as any part loses
		// contact, but peak height and the ramp cheer are tracked only while fully airborne.
		float touchPercent = 1 - m_stabilizer.TouchPercent;
		m_isOnAir = touchPercent > 0;

		if (touchPercent >= 1) {
			if (distanceKartTrack > m_currMaxDistanceToGround)
			{
				m_currMaxDistanceToGround = distanceKartTrack;
			}

			if (m_rampJump)
			{
				m_kart.animController.CheerUp();
				m_kart.voices.PlayJump(m_currMaxDistanceToGround);

				m_rampJump = false;
				m_rampFallBoost = 1;
			}
		} else {
			m_kart.voices.ClearJump();

			// From recording version 3 on, the kart is moved along the normal to its contact
			// distance while any wheel touches.
			int customStabilizerStatus = m_kart.GetRecordingVersion();
			if (customStabilizerStatus >= 3)
			{ 
				// If kart didnt sink to the ground it will change position
				this.SetPosition(this.transform.position +  trackNormal * (m_kart.entity.build.distanceToTrackContact - distanceKartTrack));
			}

			// A recorded peak above zero marks a landing. Events, camera shake and dust fire once,
			// and then the peak is cleared.
			if (m_currMaxDistanceToGround > 0) {
				if (OnKartTouchGround != null && !onTrack) {
					OnKartTouchGround(this.transform.position);
				}
				if (m_kartCamera != null) {
					m_kartCamera.FallImpact(m_currMaxDistanceToGround);
				}

				if (m_kart.behaviourType == KartBehaviourType.Player && m_currMaxDistanceToGround > 0.5f) {
					Transform dust = GameObject.Instantiate<Transform>(PrefabManager.PrefabEntity.kartDustParticles);
					dust.position = m_stabilizer.m_groundTouchPosCenter;
					dust.rotation = Quaternion.LookRotation(m_stabilizer.m_trackNormal, transform.right);
					GameObject.Destroy(dust.gameObject, 2);
				}
				m_currMaxDistanceToGround = 0;
			}
		}

		if ( TrackBuildBehaviourDebugger.DebugKartJump ) {
			if ( this.m_rigidBody.transform.position.y > 0.045f ){
				Debug.Break();
			}
		}
		
		// The pull along the track normal scales with airborne fraction plus a curve bonus. On the
		// ground only the curve's value at 0 remains.
		float extraGravityFactor = m_config.gravityBonusFlyingCurve.Evaluate(touchPercent) * m_config.gravityBonusFlying;
		m_rigidBody.AddForce(trackNormal * -m_config.gravityMagnitude * (touchPercent + extraGravityFactor));

		m_currentForwardSpeed = m_rigidBody.velocity.magnitude;
		m_preCollisionVelocity = m_rigidBody.velocity;
		m_currentKartDistanceToTrack = distanceKartTrack;
		
		// Velocity components below 0.01 are zeroed so a resting kart does not creep.
		Vector3 currVelocity = m_rigidBody.velocity;
		if (Mathf.Abs(currVelocity.x) < 0.01f)
			currVelocity.x = 0;
		if (Mathf.Abs(currVelocity.y) < 0.01f)
			currVelocity.y = 0;
		if (Mathf.Abs(currVelocity.z) < 0.01f)
			currVelocity.z = 0;
		m_rigidBody.velocity = currVelocity;
	}

	protected void UpdateWheelsPhysic()
	{
		m_kart.entity.build.wheelRearL.racePhysicCast = m_stabilizer.CastForWheel(m_kart.entity.build.wheelRearL);
		m_kart.entity.build.wheelRearR.racePhysicCast = m_stabilizer.CastForWheel(m_kart.entity.build.wheelRearR);
		m_kart.entity.build.wheelFrontL.racePhysicCast = m_stabilizer.CastForWheel(m_kart.entity.build.wheelFrontL);
		m_kart.entity.build.wheelFrontR.racePhysicCast = m_stabilizer.CastForWheel(m_kart.entity.build.wheelFrontR);
	}

	/// <summary>
	/// Handles ground detection, steering mode, the new velocity and external forces, in that
	/// order.
	/// </summary>
	private void NormalHandlingUpdate(Vector3 forwardAligned, Vector3 trackNormal, float distanceToTrack, float stabilizedDistance)
	{
		m_prevIsTouchingGround = m_isTouchingGround;
		
		m_isTouchingGround = m_touchingGroundLockedUntil < Time.fixedTime && distanceToTrack - stabilizedDistance < m_kart.entity.build.distanceToTrackContact;

		if (m_isTouchingGround && !m_prevIsTouchingGround && m_offGroundFrames > 15)
		{
			if (m_rigidBody.velocity.magnitude > 1f) {
				// Pitch falls with airtime. For example, 75 frames gives lerp(1.5, 0.75, 0.5) =
				// 1.125, and 150 frames or more gives 0.75.
				ManagerSounds.Play3D(this.transform, 10, "Landing", 0, 1, Mathf.Lerp(1.5f, .75f, Mathf.Min(1f, (m_offGroundFrames / 150f) )) );	
			}
		}

		if (m_isTouchingGround)
		{
			m_offGroundFrames = 0;
		}
		else
		{
			m_offGroundFrames++;
		}

		// Any offroad contact drops a charged drift back to the Red level.
		if (m_lastOffroadAmount != 0)
		{
			ResetDriftTime();
		}

		if (m_isTouchingGround || m_touchingGroundFrameIgnore > 0)
		{
			if (m_isDrifting && ( CanDrift() || m_onWaterAmount > 0 ) )
			{
				DriftingUpdate();
			}
			else if (m_isReverse)
			{
				ReverseUpdate();
			}
			else
			{
				// NormalSteeringUpdate also ends a drift in progress and grants its boost.
				// Releasing the drift button therefore lands here.
				NormalSteeringUpdate(1);
			}
		}
		else
		{
			NormalSteeringUpdate(1);
		}

		
		// Remove last outer external force
		m_rigidBody.velocity -= m_externalOuterLastSpeedVector;

		Vector3 accelerationVelocity = AccelerationUpdate(forwardAligned, trackNormal);
		// The computed velocity replaces the body's only on the ground. In the air the physics
		// velocity carries on and the ignore counter runs down.
		if (m_isTouchingGround)
		{
			m_rigidBody.velocity = accelerationVelocity;
			m_touchingGroundFrameIgnore = MISS_GROUND_IGNORE_FRAME_COUNT;
		}
		else
		{
			m_touchingGroundFrameIgnore--;
		}

		if (m_currInputState != null) {
			// Remembered so the next step can subtract it first. The inner force is not remembered
			// and stays added.
			this.m_externalOuterLastSpeedVector = this.m_currInputState.m_currOuterExternalForce;
			this.m_rigidBody.velocity += this.m_currInputState.m_currOuterExternalForce;
			this.m_rigidBody.velocity += this.m_currInputState.m_currInnerExternalForce;
		}
	}

	private void DriftingUpdate()
	{
		// The drift direction is fixed when the drift starts. Without turn input at that moment it
		// defaults to left (−1).
		if (!m_isDriftTurningLeft && !m_isDriftTurningRight)
		{
			if (m_kartCamera) {
				m_kartCamera.SetDriftConfig();
			}
			m_isDriftTurningLeft = m_isTurningLeft;
			m_isDriftTurningRight = m_isTurningRight;
		}

		int driftDirection = m_isDriftTurningRight ? 1 : -1;
		float angleToApply = driftDirection * MaxTurning() * m_turningBoostFactor * m_config.driftTurnBonus;
		float waterAmountStatsBased = GetWaterAmountStatsBased();

		angleToApply *= 1f - 1f * GetIceAmountStatsBased();

		if (m_driftTime > COLLISION_TURN_MAX_TIME
		    && m_isTurning)
		{
			// After 0.2 s, steering reshapes the angle, and counter-steering weighs 3×. With
			// correction 0.5 and a right drift, input −0.4 gives 1 + 0.5 × (−1.2) = 0.4, while
			// input 0.4 gives 1.2.
			angleToApply *= 1+ m_config.driftControlCorrectionFactor * (Mathf.Sign(m_turning * driftDirection) == 1f ? m_turning :m_turning*3f )* driftDirection;
		}
		m_driftTime += Time.fixedDeltaTime;

		WaterRotation(angleToApply * m_rigidBody.velocity.magnitude * .5f * waterAmountStatsBased);

		if (waterAmountStatsBased > 0) {
			if (m_rigidBody.velocity.magnitude >= m_config.maxSpeed*m_maxSpeedboostFactor*.5f) {
				// In water at more than half the cap, each step removes 1.5% of speed per unit of
				// water amount.
				m_rigidBody.velocity *= 1f -.015f * GetWaterAmountStatsBased();
			}
		}

		// Full water converts the whole drift yaw into the smoothed water rotation applied above.
		angleToApply *= 1f - 1f * waterAmountStatsBased;

		RotateKart(angleToApply);
	}

	private void NormalSteeringUpdate(float turnFactor)
	{
		if (m_driftTime != 0)
		{
			ClearDrift();
		}
		// Water keeps this running without input so the current can still turn the kart.
		bool touchingSpecialGround = m_onWaterAmount > 0;
		if (!this.m_isTurning && !touchingSpecialGround) {
			m_waterTurnAdd = 0;
			m_turningTime = 0;
			return;
		}

		m_turningTime += Time.fixedDeltaTime;

		// Special ground,ice and water adjust input turning
		float angleToApply = m_turning * m_config.maxTurnSpeed * MaxTurning() * m_turningBoostFactor * turnFactor;
		float waterAmount = GetWaterAmountStatsBased();

		//if on lava
		angleToApply *= 1f - 0.5f * m_burnTarget;

		//if on ice
		angleToApply *= 1f - 1f * GetIceAmountStatsBased();

		WaterRotation(angleToApply * m_rigidBody.velocity.magnitude * 0.6f * waterAmount);

		
		if (waterAmount > 0 && m_isTurning) {
			if (m_rigidBody.velocity.magnitude >= m_config.maxSpeed*m_maxSpeedboostFactor*.75f) {
				m_rigidBody.velocity *= 1f -.01f * waterAmount;
			}
		}

		angleToApply *= 1f - 1f * waterAmount;

		// Velocity is turned by the unreduced base angle while the body turns by the reduced one.
		// On ice or water the heading and travel direction can therefore drift apart.
		RotateKart(angleToApply);
		m_rigidBody.velocity = Quaternion.AngleAxis(m_turning * m_config.maxTurnSpeed * MaxTurning() * m_turningBoostFactor, transform.up) * m_rigidBody.velocity;
	}

	private void ReverseUpdate()
	{
		if (!m_isTurning)
			return;

		// Reverse steering scales only the body's yaw by the reverse factor and ignores the
		// wrong-way boost.
		RotateKart(m_turning * m_config.maxTurnSpeed * MaxTurning() * m_config.reverseTurnSpeedFactor);
		m_rigidBody.velocity = Quaternion.AngleAxis(m_turning * m_config.maxTurnSpeed * MaxTurning(), transform.up) * m_rigidBody.velocity;
	}

	private Vector3 AccelerationUpdate(Vector3 forwardAligned, Vector3 trackNormal)
	{
		// Example: a curve value of 0.6 plus a factor of 0.1, times maxAcceleration 20, gives 14.
		// The combined boost added next is capped at boostBonus.
		m_currentAcceleration = (m_config.accelerationCurve.Evaluate(SpeedPercent()) + m_maxAccelerationBoostFactor) * m_config.maxAcceleration;

		float boostFactor = 0;

		if (m_isDriftBoosted)
		{
			boostFactor += m_currDriftMaxAccelBoostFactor * m_config.boostBonus;
		}
		if (m_isBoosted)
		{
			boostFactor += m_currMaxAccelBoostFactor * m_config.boostBonus;
		}

		boostFactor = Mathf.Min(boostFactor, m_config.boostBonus);
		m_currentAcceleration += boostFactor;

		
		
		Vector3 projected = Vector3.ProjectOnPlane(m_rigidBody.velocity, trackNormal);

		Vector3 details;

		if (m_isAccelerating || m_isBoostAutoAccelerating || m_config.autoAcceleration)
		{
			if (!m_normalizeSpeedAfterBoost)
			{
				float finalAcceleration = m_currentAcceleration * Time.fixedDeltaTime;

				if (!m_isReverse)
				{
					details = forwardAligned.normalized * (projected.magnitude) + forwardAligned.normalized * finalAcceleration;
					details += m_dashSpeedVector;

					Vector3 projectedDetails = Vector3.ProjectOnPlane(details, trackNormal);

					// Up to the cap, (maxSpeed + boost) × speed multiplier, the new velocity is
					// used as is.
					if (projectedDetails.magnitude <= (this.m_config.maxSpeed + boostFactor) * (m_maxSpeedboostFactor))
					{
						return details;
					}
					else
					{
						//This if statement is primary a fail safe. It shouldn't affect gameplay at all.
						if (projectedDetails.magnitude >= (this.m_config.maxSpeed + boostFactor) * (m_maxSpeedboostFactor) * m_statsFuelMax && !m_isBoosted)
						{
							m_normalizeSpeedAfterBoost = true;
							return m_rigidBody.velocity;
						}
						else {
							// Overshoot below 1.1 × cap, or any overshoot while boosted, is
							// clamped to the cap.
							return details.normalized * ((this.m_config.maxSpeed + boostFactor) * m_maxSpeedboostFactor);
						}
					}
				}
				else
				{
					details = m_rigidBody.velocity + m_rigidBody.velocity.normalized * finalAcceleration;
					details += m_dashSpeedVector;
					// Throttle while reversing speeds up backward motion until the new magnitude
					// exceeds the old one. At that point reverse ends and the code falls through.
					if (details.magnitude > m_rigidBody.velocity.magnitude)
						m_isReverse = false;
					else
						return details;
				}
			}
		}
		if (m_normalizeSpeedAfterBoost)
		{
			// If normalisation flag is true the kart is self subtracting its speed to the max km/h of the kart...
			if (!m_isReverse)
			{
				// Normalization removes basicDecelerationFactor × maxAcceleration × dt per step
				// until the speed is within the cap.
				details = forwardAligned.normalized * (projected.magnitude) -
					forwardAligned.normalized * (m_config.basicDecelerationFactor * m_config.maxAcceleration * Time.fixedDeltaTime);

				Vector3 projectedDetails = Vector3.ProjectOnPlane(details, trackNormal);
				// A growing magnitude means the step would flip the direction, so normalization
				// stops instead.
				if (projectedDetails.magnitude > projected.magnitude)
				{
					m_normalizeSpeedAfterBoost = false;
				}
				else
				{
					if (projectedDetails.magnitude <= (this.m_config.maxSpeed * m_maxSpeedboostFactor) + boostFactor)
					{
						m_normalizeSpeedAfterBoost = false;						
					}
					return details;
				}
			}
			else
			{
				details = -forwardAligned.normalized * m_rigidBody.velocity.magnitude +
					forwardAligned.normalized * (m_config.basicDecelerationFactor * m_config.maxAcceleration * Time.fixedDeltaTime);

				if (details.magnitude > m_rigidBody.velocity.magnitude)
					m_isReverse = false;
				else
					return details;
			}
		}
		// With no throttle and no normalization this returns zero, which NormalHandlingUpdate
		// assigns as the ground velocity.
		return Vector3.zero;
	}

	internal void HitEffect(EnemyHitForce hitForce)
	{
		// A remaining shield absorbs the hit completely.
		if (ApplyShieldDefend())
		{
			return;
		}
		if (this.m_kart.behaviourType == KartBehaviourType.Player) {
			OurAutoCam.Instance.FallImpact(100);
		}
		this.m_kart.voices.Speak(KartVoices.Line.Crash);

		this.m_heavyKartCollision = true;

		float lockedTimeFactor = .75f;
		switch (hitForce) {
		case EnemyHitForce.Light:
			lockedTimeFactor = .75f;
			break;
		case EnemyHitForce.Medium:
			lockedTimeFactor = .5f;
			break;
		case EnemyHitForce.Hard:
			lockedTimeFactor = .25f;
			break;
		default:
			break;
		}
		// Heavier karts keep more speed. With a normalized weight of 1, a Light hit gives 0.25 and
		// speed × 0.775, and a Hard hit gives 0.75 and speed × 0.325. With weight 0, speed × 0.1
		// for any force.
		float weightLockedTimeFactor = 1 - lockedTimeFactor * KartInputStatus.GetStatNormalized(m_currConfigStatus.weight);

		switch (hitForce) {
		case EnemyHitForce.Light:
			m_hitAnimationTime = m_hitTimeLight;
			break;
		case EnemyHitForce.Medium:
			m_hitAnimationTime = m_hitTimeMedium;
			break;
		case EnemyHitForce.Hard:
			m_hitAnimationTime = m_hitTimeHard;
			break;
		default:
			break;
		}

		m_hitAnimationTimer = m_hitAnimationTime;
		m_preHitRotation = transform.rotation;
		// The spin target is the current rotation turned by the global hit angle about local up.
		m_posHitRotation = transform.rotation * Quaternion.AngleAxis(m_hitRotationAngle, Vector3.up);

		m_rigidBody.velocity *= (1f - .9f *weightLockedTimeFactor);

		m_hitRecover = m_statsFueltMin * weightLockedTimeFactor;
		// Reset all Stuff
		UnDriftBoost();

		ClearDrift(false);
	}

	#region Collision
	public void UpdateCollisionRotation()
	{
		// Skipped while the game is paused, so the queued turn resumes afterwards.
		if (Time.timeScale > 0)
		{
			if (m_collisionTurnTimer > 0)
			{
				RotateKart(m_collisionTurnAngle);
				m_collisionTurnTimer -= Time.fixedDeltaTime;
			}
		}
	}

	/// <summary>
	/// Chooses sliding along the wall when the slide vector is at least minDotToSlide long, and
	/// bouncing otherwise. The signed angle is spread over the turn time: 30° over 0.1 s at dt 0.02
	/// becomes 6° per step.
	/// </summary>
	public void CollisionRotation(Vector3 collisionPoint, Vector3 collisionNormal, float minDotToSlide)
	{
		if (Time.fixedDeltaTime == 0) return;
		m_preLerpVelocityMagnitude = m_preCollisionVelocity.magnitude;

		float normalDot = Vector3.Dot(transform.forward.normalized, collisionNormal);
		Vector3 slideVelocity = transform.forward - collisionNormal * normalDot;
		Vector3 bounceVelocity = Vector3.Reflect(transform.forward, collisionNormal);

		Vector3 finalDirection =  slideVelocity.magnitude >= minDotToSlide ?
			slideVelocity :
			bounceVelocity ;

		float finalAngle = Vector3.Angle(transform.forward,finalDirection);
		Vector3 cross = Vector3.Cross(transform.up, transform.forward);
		finalAngle *= Mathf.Sign(Vector3.Dot(cross, finalDirection)) ;

		m_collisionTurnAngle = finalAngle;
		// Head-on hits, where |dot| is near 1, turn for the maximum time, and glancing ones for
		// the minimum.
		m_collisionTurnTimer = Mathf.Lerp(m_config.minCollisionTurnTime, m_config.maxCollisionTurnTime, Mathf.Abs(normalDot));
		m_collisionTurnAngle /= (m_collisionTurnTimer / Time.fixedDeltaTime);
	}
	#endregion

	/// <summary>
	/// Wall contacts always cap drift and queue a turn, but count as a hit only on the ground. Kart
	/// contacts always speak and push above 0.5 relative speed. The sound and effects are throttled
	/// to once per 0.5 s.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		bool isHit = false;
		if (collision.gameObject.layer == LayerManager.Walls) {
			if (collision.gameObject.tag == "Wall") {
				ResetDriftTime();
				CollisionRotation(collision.contacts[0].point, collision.contacts[0].normal, COLLISION_TURN_MIN_TIME);
			} else {
				CollisionRotation(collision.contacts[0].point, collision.contacts[0].normal, 0.01f);
				ResetDriftTime();
			}
			if (this.m_isTouchingGround) {
				isHit = true;
			}
		}

		// Kart hit!
		if (collision.gameObject.tag == "KartAI" || collision.gameObject.tag == "Player") {
			this.m_kart.voices.Speak(KartVoices.Line.Crash);

			if (collision.relativeVelocity.magnitude > 0.5f) {
				KartHit(collision);
				isHit = true;
			}
		}

		if (isHit && Time.fixedTime > m_collisionLockTime)
		{
			m_collisionLockTime = Time.fixedTime + .5f;

			float mag = collision.relativeVelocity.magnitude;
			if (mag > 1 && collision.contacts.Length > 0)
			{
				// Pitch drops with impact. A magnitude of 5 gives lerp(1.5, 0.75, 0.5) = 1.125.
				ManagerSounds.Play3D(collision.contacts[0].point, 10, "Crash", 0, 1, Mathf.Lerp(1.5f, .75f, Mathf.Min(mag / 10, 1)));
				this.m_kart.effect.CreateHitFX(collision.contacts[0].point, collision.contacts[0].normal, this.transform);
			}
		}
	}

	/// <summary>
	/// Continuous contact keeps re-steering the kart. "Wall" contacts also cancel the drift boost
	/// and push away from the contact point.
	/// </summary>
	private void OnCollisionStay(Collision collision)
	{//ON WALL CRASH
		if (collision.gameObject.layer == LayerManager.Walls) {
			if (collision.gameObject.tag == "Wall") {
				UnDriftBoost();
				ResetDriftTime();
				CollisionRotation(collision.contacts[0].point, collision.contacts[0].normal, COLLISION_TURN_MIN_TIME);

				this.m_externalInnerSpeedVector += transform.position - collision.contacts[0].point;
			} else {
				ResetDriftTime();
				CollisionRotation(collision.contacts[0].point, collision.contacts[0].normal, 0.01f);
			}
		}
	}

	/// <summary>
	/// Pushes against the relative velocity at the mean contact point, and also removes a tenth of
	/// it from velocity directly.
	/// </summary>
	protected virtual void KartHit(Collision collision)
	{
		Vector3 position = Vector3.zero;
		for (int i = 0; i < collision.contacts.Length; i++) {
			position += collision.contacts[i].point;
		}

		position /= collision.contacts.Length;

		m_rigidBody.AddForceAtPosition(-collision.relativeVelocity, position, ForceMode.Acceleration);
		m_rigidBody.velocity -= collision.relativeVelocity * .1f;
	}

	private void OnCollisionExit(Collision collision)
	{
		if (collision.gameObject.tag == "Wall") {
			// Leaving a "Wall" restarts motion straight ahead at a third of the speed recorded
			// before the collision.
			m_rigidBody.velocity = transform.forward * (m_preLerpVelocityMagnitude / 3);
		}
	}

	/// <summary>
	/// Ends the hit lock so handling resumes. Only the kart matching the static instance re-enables
	/// camera follow.
	/// </summary>
	private void ReturnControl()
	{
		m_heavyKartCollision = false;
		m_tweenStarted = false;
		if (KartBehaviour.instance == this.m_kart) {
			OurAutoCam.Instance.ToggleFollow(true);
		}
	}
	#endregion
	#endregion
}
