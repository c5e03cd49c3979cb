/*
 * Offsets the kart body's local position and rotation by two effects: a random engine jitter, and
 * a pitch and roll that follow changes in speed and turning. FixedUpdate computes both into fields
 * on each physics step, and Update copies them onto the transform, so every rendered frame shows
 * the values from the last physics step. Both effects are scaled by a curve from the global visual
 * config, evaluated at the kart's speed percent.
 */
using UnityEngine;

internal class KartBodyController : KartMonoBehaviour {
	public KartPhysics kartInput;
	Vector3 enginePos;
	Quaternion engineRot;
	float lastSpeed;
	Quaternion physicRot;
	
	void Start() {
		// GetComponentInParent searches this object and its ancestors; if it finds nothing, the
		// error is logged and PhysicEffect returns early on every step.
		kartInput = gameObject.GetComponentInParent<KartPhysics>();

		if (kartInput == null) 
		{
			Debug.LogError("KartInputBase not found here!");
		}
	}

	void FixedUpdate() 
	{
		float dt = Time.fixedDeltaTime;
		GenerateEngineVibration(dt);
		PhysicEffect(dt);
	}

	void Update() {
		transform.localPosition = enginePos;
		// The physics tilt is multiplied on the left, so the engine wobble is applied inside the
		// tilted frame.
		transform.localRotation = physicRot * engineRot;
	}

	void GenerateEngineVibration(float dt) 
	{
		KartVisualConfigGlobal config = PrefabManager.PrefabEntity.visualConfigGlobal;
		float speedFactor = config.BodyEngineEffectSpeedFactor.Evaluate(kartInput.SpeedPercent());
	
		float yAmount = speedFactor * config.BodyMovY;
		float yMoveSpeed = speedFactor * config.BodyMovSpeed;

		float rotAmount = speedFactor * config.BodyRotMax;
		float rotSpeed = speedFactor * config.BodyRotSpeed;

		// A new random target is chosen on every step, and MoveTowards limits how far the body
		// moves toward it. For example, with yMoveSpeed 0.5 and dt 0.02, the body moves at most
		// 0.01 per step, which smooths the jitter.
		Vector3 pos = new Vector3(0f, Random.Range(-yAmount, yAmount), 0f);
		Quaternion rot = Quaternion.Euler(0f, 0f, Random.Range(-rotAmount, rotAmount));

		enginePos = Vector3.MoveTowards(enginePos, pos, dt * yMoveSpeed);
		engineRot = Quaternion.RotateTowards(engineRot, rot, dt * rotSpeed);
	}

	void PhysicEffect(float dt) 
	{
		if (kartInput == null) 
		{
			return;
		}
		KartVisualConfigGlobal config = PrefabManager.PrefabEntity.visualConfigGlobal;
		float speedFactor = config.BodyEngineEffectSpeedFactor.Evaluate(kartInput.SpeedPercent());
	
		float xRoll = speedFactor * config.BodyRollEffectMaxXAngle;
		float zRoll = speedFactor * config.BodyRollEffectMaxZAngle;
		float rollSpeed = speedFactor * Mathf.Lerp(config.BodyRollEffectSpeedMin,config.BodyRollEffectSpeedMax, kartInput.m_config.drift);
		
		float speedDiffMin = speedFactor * config.BodyRollSpeedDeltaMin;
		float speedDiffMax = speedFactor * config.BodyRollSpeedDeltaMax;
		float currentSpeed = kartInput.SpeedPercent();
		float speedDiff = currentSpeed - lastSpeed;
		
		// Speeding up gives a negative pitch and slowing down gives a positive one. For example,
		// with deltas from 0.01 to 0.05 and a diff of 0.03, the result is half of xRoll.
		float xAngle = Mathf.Sign(-speedDiff) *  Mathf.InverseLerp(speedDiffMin, speedDiffMax, Mathf.Abs(speedDiff)) * xRoll;
		float zAngle = 0f;
		
		// Remaps a turn of -1..1 to 0..1. A full left turn gives 0 and a full right turn gives 1.
		float turnFactor = Mathf.InverseLerp(-1f, 1f, kartInput.TurnPercent());
		
		if (kartInput.m_isDriftTurningLeft)
		{
			// While drifting left, a full right turn gives -zRoll and a full left turn gives -0.5
			// zRoll. The right-drift branch mirrors this, from 0.5 to 1.
			zAngle = Mathf.Lerp(-1f, -0.5f, 1f -turnFactor) * zRoll;
		}
		else if(kartInput.m_isDriftTurningRight)
		{
			zAngle = Mathf.Lerp(0.5f, 1f, 1f - turnFactor) * zRoll;
		}
		else
		{
			zAngle = kartInput.TurnPercent() * zRoll;
		}
		
		// Rolls smaller than 0.01 are snapped to zero.
		if(Mathf.Abs(zAngle)<0.01f)
			zAngle = 0f;
			
		Quaternion rot = Quaternion.Euler(xAngle, 0f, zAngle);
		physicRot = Quaternion.RotateTowards(physicRot, rot, dt * rollSpeed);
		
		// The speed is stored once per physics step, so speedDiff measures the change over one
		// fixed step.
		lastSpeed = currentSpeed;
		
	}
}
