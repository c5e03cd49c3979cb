// A wheel of a kart: its side, helpers (hub and ground contact), the spinning visual, its ground cast, suspension, steering and pool particle effects.
using System;
using UnityEngine;

public class KartWheel : KartPart
{
	public const string VISUAL = "Visual";
	public const string HELPER = "Helper";
	public const string BASE_HELPER = "BaseHelper";

	// Share of the wheel's radius that the suspension lets it move up or down.
	private const float SUSPENSION_TRAVEL = 0.5f;

	public WheelPosition wheelPosition;

	// The hub, and the point under it where the wheel touches the ground.
	public Transform helper;
	public Transform baseHelper;
	// The spinning mesh; its parent is moved up and down by the suspension.
	public Transform visual;

	// Steering angle in degrees at full turn.
	public float m_maxTurnAngle = 25f;

	// Longest ground cast of the kart's stabilizers (set from the kart's config).
	public float m_rayMaxDistance;
	// Height of this wheel's stabilizer above the hub.
	public float stabilizerPivotDistance;
	// This wheel's stabilizer cast of the last physics step.
	internal RacePhysicCastResult racePhysicCast;

	public SoundBlender soundDrifting;
	public AnimMaterial[] animMaterials;

	// One effect object per pool type, made on first use.
	private ParticleSystem[] m_specialEffects;
	private ParticleSystem m_currentSpecialEffect;
	private ParticleSystem[] m_lastingEffects;
	private float[] m_lastingTimers;

	public bool IsVisible
	{
		get
		{
			Renderer visualRenderer = visual != null ? visual.GetComponentInChildren<Renderer>() : null;
			return visualRenderer != null ? visualRenderer.isVisible : gameObject.activeInHierarchy;
		}
	}

	public override void InitAsset()
	{
		base.InitAsset();
		visual = FindHelper(visual, VISUAL);
		helper = FindHelper(helper, HELPER);
		baseHelper = FindHelper(baseHelper, BASE_HELPER);
	}

	// Euler angles (per unit of turn) that steer the wheel about its up axis.
	public Vector3 GetWheelTurnVector()
	{
		return Vector3.up * m_maxTurnAngle;
	}

	// Hub to ground distance, in the wheel's own units or (worldScale) in world units.
	public float GetRadiusY(bool worldScale)
	{
		float radius = Vector3.Distance(helper.position, baseHelper.position);
		if (worldScale)
		{
			return radius;
		}
		float scale = GetWorldScale();
		return scale > 0f ? radius / scale : radius;
	}

	public float GetWorldScale()
	{
		return transform.lossyScale.y;
	}

	/// <summary>
	/// Suspension: how far (world units) the wheel moves up from rest to follow the ground its cast
	/// found, compared with the kart's contact distance; a wheel over nothing hangs down, and one
	/// with no cast yet stays at rest. Limited to a share of the radius either way.
	/// </summary>
	public float GetWheelMoveDelta(KartPhysics kartPhysics)
	{
		float travel = GetRadiusY(true) * SUSPENSION_TRAVEL;
		if (racePhysicCast == null)
		{
			return 0f;
		}
		if (!racePhysicCast.hitFound || racePhysicCast.hit.distance > m_rayMaxDistance)
		{
			return -travel;
		}

		KartBehaviour kart = kartPhysics.GetComponent<KartBehaviour>();
		if (kart == null || kart.entity == null || kart.entity.build == null)
		{
			return 0f;
		}
		return Mathf.Clamp(kart.entity.build.distanceToTrackContact - racePhysicCast.hit.distance, -travel, travel);
	}

	// Plays the pool's particles at the wheel while it is in the pool (one effect at a time).
	public void PlaySpecialEffectParticle(ParticleSystem particles, PoolType type)
	{
		if (m_specialEffects == null)
		{
			m_specialEffects = new ParticleSystem[Enum.GetValues(typeof(PoolType)).Length];
		}

		ParticleSystem effect = GetEffect(m_specialEffects, particles, type);
		if (effect != m_currentSpecialEffect)
		{
			StopSpecialEffectParticle();
			m_currentSpecialEffect = effect;
		}
		if (!effect.isPlaying)
		{
			effect.Play();
		}
	}

	public void StopSpecialEffectParticle()
	{
		if (m_currentSpecialEffect != null)
		{
			m_currentSpecialEffect.Stop();
		}
		m_currentSpecialEffect = null;
	}

	// Plays the pool's lasting particles, which go on for duration seconds after the last call.
	public void PlayLastingEffectParticle(ParticleSystem particles, PoolType type, float duration)
	{
		if (m_lastingEffects == null)
		{
			m_lastingEffects = new ParticleSystem[Enum.GetValues(typeof(PoolType)).Length];
			m_lastingTimers = new float[m_lastingEffects.Length];
		}

		ParticleSystem effect = GetEffect(m_lastingEffects, particles, type);
		m_lastingTimers[(int)type] = duration;
		if (!effect.isPlaying)
		{
			effect.Play();
		}
	}

	void Update()
	{
		if (m_lastingEffects == null)
		{
			return;
		}

		for (int i = 0; i < m_lastingEffects.Length; i++)
		{
			if (m_lastingTimers[i] <= 0f)
			{
				continue;
			}
			m_lastingTimers[i] -= Time.deltaTime;
			if (m_lastingTimers[i] <= 0f && m_lastingEffects[i] != null)
			{
				m_lastingEffects[i].Stop();
			}
		}
	}

	// This wheel's copy of the particles for a pool type, put at the ground contact.
	private ParticleSystem GetEffect(ParticleSystem[] effects, ParticleSystem particles, PoolType type)
	{
		ParticleSystem effect = effects[(int)type];
		if (effect == null)
		{
			Transform at = baseHelper != null ? baseHelper : transform;
			effect = Instantiate(particles, at.position, at.rotation, at);
			effects[(int)type] = effect;
		}
		return effect;
	}
}
