using UnityEngine;

public class ObjectFollowTrack : MonoBehaviour {		
	
	private Trackable m_target;
    public StabilizerController m_stabilizer;
    public Rigidbody m_rigidBody;
    public float m_maxSpeed;
	private GameModeState m_lastGameState;

    private bool m_isMoving = false;
    private bool m_isInitialized = false;
	// Use this for initialization
	void Start () {
		if(m_target == null) {
			m_target = GetComponentInChildren<Trackable>();
			m_target.ResetPosition();
		}
        m_isInitialized = false;
	}
	

	/// <summary>
	/// Resets the sphere to a default point on the track
	/// </summary>
	public void ResetFollower()
	{
        if (m_target == null)
        {
			return;
		}
		if(!m_isInitialized)
		{
			m_target.SetInitialOffset(true);
			m_isInitialized = true;
		}
		else
		{
	        m_target.ResetToInitialOffset();
		}
		if(GameModeBase.GameModeStatus == GameModeState.Playing)
		{
			// recalculate the visual orientation and position
			this.transform.rotation = Quaternion.LookRotation(m_target.Direction, m_target.Normal);
		}
	}

    public void ToggleMove(bool option)
    {
        m_isMoving = option;
    }
	
	/// <summary>
	/// Here we update the position of the sphere when in game mode
	/// </summary>
	void FixedUpdate() {
		if (GameModeBase.GameModeStatus == GameModeState.Playing) 
		{
            if (m_isMoving)
			{
                m_stabilizer.StabilizedNormal(0.25f, 10.0f);

                var trackNormal = m_stabilizer.m_trackNormal;
                m_rigidBody.AddForce(-trackNormal * 4.0f, ForceMode.Acceleration);

                if (m_isMoving)
                {
					// proper way to accelerate -> modify velocity with dt
                    float dt = Time.fixedDeltaTime;
					float deltaPos = m_maxSpeed * dt;
                    if(m_target.GetObjectDelta(transform.position) > Mathf.Max(m_maxSpeed,1.0f))
                    {
                        deltaPos = 0.0f;
                    }

			        m_target.MoveWithTouchDelta(new Vector2(0.0f, -deltaPos));

                    float arrivalThreshold = 0.001f;
                    Vector3 arrivalForce = Arrival(arrivalThreshold, trackNormal);
					float velAlignment = Vector3.Dot(m_target.Direction, arrivalForce.normalized);
					if (velAlignment < 0.0f)
					{
                        m_rigidBody.velocity += arrivalForce * dt;
                    }

					// clamp velocity
					if (m_rigidBody.velocity.magnitude > m_maxSpeed)
					{
						m_rigidBody.velocity = m_rigidBody.velocity.normalized * m_maxSpeed;
					}

                    // project velocity to track forward
                    Vector3 trackForward = Vector3.ProjectOnPlane(m_rigidBody.velocity.normalized, trackNormal.normalized);
                    // project down the forward track to remove bank direction
                    trackForward = Vector3.ProjectOnPlane(trackForward, m_target.RightVector);
					if (m_rigidBody.velocity.magnitude > 0.0f)
					{
						transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(m_rigidBody.velocity.normalized, trackNormal.normalized), dt * 5.0f);
					}
				}

			}
		}

		m_lastGameState = GameModeBase.GameModeStatus;
	}

	// This computes a steering behavior to arrive at our current target position
	protected Vector3 Arrival(float slowingDistance, Vector3 normal)
	{
		Vector3 disToTarget = m_target.m_currPosition - transform.position;
		float distance = disToTarget.magnitude;

		if (distance > 0.0f)
		{
			float ramped_speed = m_maxSpeed * (distance / slowingDistance);
			float clamped_speed = Mathf.Min(ramped_speed, m_maxSpeed);

			Vector3 desired_velocity = (clamped_speed / distance) * disToTarget;
			Vector3 delta_velocity = desired_velocity - m_rigidBody.velocity;
			return Vector3.ProjectOnPlane(delta_velocity, normal.normalized);
		}

		return Vector3.zero;
	}
}
