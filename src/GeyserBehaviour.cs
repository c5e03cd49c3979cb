using UnityEngine;

class GeyserBehaviour : RaceableObject
{
	#region Variables

	public float m_attackDuration;              // the total animation duration    
	public float m_attackWaitTime;              // time before the attack starts
    public float m_attackSignalTime;            // time before the attack starts when the bubble particles are playing
    private float m_behaviourTimer;             // the internal behaviour timer
    
    public Transform m_krav;                    // the krav transform
    private Collider m_kravCollider;            // the krav collider

    // krav attack animation data
    public Vector3 m_kravRestingPosition;       
    public Vector3 m_kravAttackPosition;
    public AnimationCurve m_kravAttackCurve;
    public Vector3 m_kravOriginalRotation;
    public Vector3 m_kravTargetRotation;
    public AnimationCurve m_kravRotationCurve;

    private GeyserState m_currState;            // the actual state of the behaviour of the geyser
    public Animator m_animator;                 // geyser animator     

    public float m_recoveryTime;            // the total time a car keeps its speed after hitting the volcano
    private float m_recoveryTimer;          // the remaining time

    public ParticleSystem m_hitEffect;      // effect when the krav hit the player

    public ParticleSystem m_signalParticles;    // particles indicating attack is about to occur
    public ParticleSystem m_attackParticles;    // particles when the geyser is attacking

	#endregion
	#region Public methods

	internal override float AccelerationEffect()
	{
		return 10.0f;
	}

	internal override bool IsColliding(Vector3 position)
	{
		return true;
	}

	internal override float SpeedEffect()
	{
		return 0.5f;
	}

	internal override Vector3 SpeedVector(Vector3 kartForward)
	{
		return kartForward * 5.0f;
	}
	
	internal override float GetBoost()
	{
		return 1.0f;
	}

	// subscribe to the krav event
	protected override void Start()
	{
		base.Start();

		m_krav.GetComponent<CollisionEventsToEvents>().OnTriggerEnterEvent += KravOnTriggerEnter;

		m_kravCollider = m_krav.GetComponent<Collider>();

		// reset the krav animation and behaviour (the state starts as Waiting, so enter it for real)
		m_currState = GeyserState.Attacking;
		ResetKrav();
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		if(GameModeBase.GameModeStatus == GameModeState.Building)
		{
			return;
		}

        if (m_cullingState == ObjectCullingState.Active)
        {
            UpdateState(Time.fixedDeltaTime);
        }
    }

    #endregion
    #region Private methods
	
	/// <summary>
	/// Each time the state changes, leave un action
	/// </summary>
	/// <param name="nextState"></param>
	public void EnterState(GeyserState nextState)
	{
		if(nextState == m_currState){return;}

		var prevState = m_currState;
		m_currState = nextState;
		LeaveState(prevState, m_currState);
		
		switch(m_currState)
		{
		case GeyserState.Waiting:
			// restart the timer
			m_behaviourTimer = 0.0f;

			m_kravCollider.enabled = false;
			
			// update the geyser animation to the reset position
			m_krav.transform.localPosition = m_kravRestingPosition;
			m_krav.transform.localRotation = Quaternion.Euler(m_kravOriginalRotation);
			break;
			
		case GeyserState.Attacking:
            if (m_animator)
            {
                m_animator.SetTrigger("Attack");
            }

			m_kravCollider.enabled = true;

			// restart the timer
			m_behaviourTimer = 0.0f;

			// stop the signal particle
			m_signalParticles.Stop();
			
			// start atack particles
			m_attackParticles.Play();
			break;
		}
	}
    
	/// <summary>
	/// Update each frame the current state
	/// </summary>
	public void UpdateState(float dt)
	{
		switch(m_currState)
		{
		case GeyserState.Waiting:

			m_behaviourTimer += dt;

			// signal that an attack is coming
			if (m_behaviourTimer >= m_attackSignalTime && !m_signalParticles.isPlaying)
			{
				m_signalParticles.Play();
			}

			if(m_behaviourTimer >= m_attackWaitTime)
			{
				EnterState(GeyserState.Attacking);
			}
			break;
		
		case GeyserState.Attacking:
			m_behaviourTimer += dt;

			// calculate the t interpolator acording to the ma animation duration
			float t = m_behaviourTimer / m_attackDuration;
			// update the position/rotation of the krav
			m_krav.transform.localPosition = Vector3.Lerp(m_kravRestingPosition, m_kravAttackPosition, m_kravAttackCurve.Evaluate(t));
			m_krav.transform.localRotation = Quaternion.Euler(Vector3.Lerp(m_kravOriginalRotation, m_kravTargetRotation, m_kravRotationCurve.Evaluate(t)));

			if(m_behaviourTimer >= m_attackDuration)
			{
				EnterState(GeyserState.Waiting);
			}
			break;
		}
	}

	/// <summary>
	/// Clear any action needed on exit a state
	/// </summary>
	public void LeaveState(GeyserState prevState, GeyserState newState)
	{
		switch(prevState)
		{
		case GeyserState.Waiting:
			break;
			
		case GeyserState.Attacking:

			m_attackParticles.Stop();
			break;
		}
	}
	
	// Here is when the krav entered into contact with another object collider
	private void KravOnTriggerEnter(GameObject obj, Collider other)
    {
        if (other.gameObject.tag == TagManager.Kart)
        {
            bool killedEnemy = false;

            var character = other.transform.GetComponentInChildren<KartBehaviour>();
            if (!character)
            {
                character = other.transform.GetComponentInParent<KartBehaviour>();
            }
            if (character)
            {
                killedEnemy = character.EnemyHit(EnemyHitForce.Medium);
            }

            var vDiff = m_krav.transform.position - other.transform.position;
            m_hitEffect.transform.localPosition = Vector3.zero;
            m_hitEffect.transform.position = m_krav.transform.position - (vDiff)  + other.transform.up * 0.5f;
            m_hitEffect.transform.rotation = Quaternion.LookRotation(vDiff);

            m_hitEffect.Play();
            
            // callback
            Hit(character != null && character.behaviourType == KartBehaviourType.Player, killedEnemy);
        }
    }

	// The krav has hit a player
    private void Hit(bool isPlayer, bool hitDone)
    {
        if (isPlayer)
        {
            m_recoveryTimer = m_recoveryTime;
        }

    }

	#endregion
	#region Override ObjectBase methods

    public override void EnableObject()
	{
		base.EnableObject();
        // make the krav fall into the resting position
        ResetKrav();		
	}

	// the resting position for the krav for idle animation
	private void ResetKrav()
	{
		EnterState(GeyserState.Waiting);
	}
    #endregion
}
