/*
 * Circular pool area: a kart is inside within m_radius of the centre, and only water pools change
 * anything, cutting speed; acceleration, push vector and boost stay zero for every type.
 */
using UnityEngine;

class PoolBehaviour : RaceableObject 
{
	#region Variables

	[Header("Pool")]
	public PoolType 	m_type;
	public float		m_radius = 1.35f;
	public ParticleSystem m_customParticles;
	public ParticleSystem m_lastingParticles;
	public float		m_lastingParticlesTime = 1.0f;

	#endregion

	#region Public methods

	// Affect speed
    internal override float SpeedEffect()
	{
		if(m_type == PoolType.Water)
		{
			return -0.6f;
		}
		else
		{
			return 0;
		}
	}

	// No acceleration effects	
	internal override float AccelerationEffect()
	{
		return 0;
	}

	// Not affects the speed vector
	internal override Vector3 SpeedVector(Vector3 kartForward)
	{
		return Vector3.zero;
	}
	
    // No enemy boost defined
    internal override float GetBoost()
	{
		return 0;
	}

	// check the radius
	internal override bool IsColliding(Vector3 position)
	{
		// Squared distances avoid a square root; with radius 1.35 a point 1.3 away gives 1.69
		// against 1.8225, so it collides.
		return (transform.position - position).sqrMagnitude <= m_radius*m_radius;
	}

	#endregion
}
