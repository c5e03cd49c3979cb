/*
 * Moves a wall's visual child up and down in a loop. It waits at the bottom or the top, then
 * travels to the other end along animation curves while spinning and resizing its shadow.
 * EnterMoveState resets the timers for Idle and Moving, UpdateMoveState advances them each physics
 * step, and m_currWallPos records which end the wall is leaving from. Each landing at the bottom
 * can spawn dust, play a sound and shake a grounded kart, with more force the closer it is. Karts
 * touching the visual's trigger are hit and send the wall rising again.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyVerticalWall : EnemyBaseBehavior
{
    [Header("Enemy Move Linear Direction")]
    public float m_upWaitTime = 0.4f;
    public float m_downWaitTime = 0.8f;
    public float m_upMoveTime = 2.0f;
    public float m_downMoveTime = 1.0f;
    public float m_maxHeight = 5.0f;
    public float m_impactDistance = 30f;
    public float m_rotateSpeedUp = 2.5f;
    public float m_rotateSpeedDown = 5.0f;
    public float m_hitGroundSoundRadius = 10;
 
    private float m_waitTimer;
    private float m_moveTimer;
    private Vector3 m_downPos;
    private Vector3 m_upPos;
    private Vector3 m_moveStartPos;

    public AnimationCurve m_upCurve;
    public AnimationCurve m_downCurve;
    public AnimationCurve m_upRotationCurve;
    public AnimationCurve m_downRotationCurve;

    private EnemyMoveState m_currMoveState;
	private WallPosition m_currWallPos;

    public Transform m_dustParticlePrefab;

    public string m_hitGroundSoundName;
    public Transform m_shadow;
    public float m_shadowScaleX, m_shadowScaleY;

    void InitPositions() {
        // Positions are local to the wall: the bottom is at the origin and the top is m_maxHeight
        // above it.
        m_downPos = Vector3.zero;
        m_upPos = m_downPos + Vector3.up * m_maxHeight;
        m_visual.transform.localPosition = m_downPos;
    }

    void DefaultInitWall() {
        InitPositions();
        m_currWallPos = WallPosition.DOWN;
        m_visual.transform.localPosition = m_downPos;
        m_currMoveState = EnemyMoveState.Idle;
    }

    void RandomInitWall() {
        InitPositions();

        // Starts at a random end with a random part of that end's wait already counted, since the
        // wait timer counts up.
        m_currWallPos = Random.value > 0.5f ? WallPosition.DOWN : WallPosition.UP;

        if (m_currWallPos == WallPosition.DOWN) {
            m_visual.transform.localPosition = m_downPos;
            m_waitTimer = Random.Range(0.0f, m_downWaitTime);
        } else
        {
            m_visual.transform.localPosition = m_upPos;
            m_waitTimer = Random.Range(0.0f, m_upWaitTime);
        }

        m_currMoveState = EnemyMoveState.Idle;
    }

    public override void EnableObject()
    {
        base.EnableObject();
        DefaultInitWall();
    }

    protected override void Start()
    {
        base.Start();

        DefaultInitWall();

        // Kart contacts come from events on the visual child rather than from this object's own
        // trigger callbacks.
        m_visual.GetComponent<CollisionEventsToEvents>().OnTriggerEnterEvent += WallOnTriggerEnter;
    }

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

        // In the Building state the wall is reset to the bottom every step and stays idle.
        if (GameModeBase.GameModeStatus == GameModeState.Building) {
            DefaultInitWall();
            return;
        }

        if (!m_isAlive) return;

		UpdateMoveState(Time.fixedDeltaTime);

        // Keeps the shadow 0.05 above the bottom position while the visual moves.
        m_shadow.localPosition = m_downPos + Vector3.up * 0.05f;
	}

    protected override void UpdateObjectGravity()
    {
        Vector3 gravityDirection = (transform.up * -1).normalized;
        // Constant pull of 5 * 3 = 15 along the wall's own down axis.
        Vector3 force = gravityDirection * 5 * 3;

        if (m_rigidBody) {
            m_rigidBody.AddForce(force);
        }
    }

    public void EnterMoveState(EnemyMoveState moveState)
    {
        LeaveMoveState(moveState);

        m_currMoveState = moveState;

        switch (m_currMoveState)
        {
            case EnemyMoveState.Idle:
                m_waitTimer = 0;
                break;
            case EnemyMoveState.Moving:
                m_moveTimer = 0;
                m_moveStartPos = m_visual.transform.localPosition;
                break;
            default:
                break;
        }
    }
	
	public void UpdateMoveState(float deltaTime)
	{
		switch (m_currMoveState)
		{
			case EnemyMoveState.Idle:

                // Idle waits m_downWaitTime at the bottom and m_upWaitTime at the top.
                float waitTime = m_currWallPos == WallPosition.DOWN ? m_downWaitTime : m_upWaitTime;
				m_waitTimer += deltaTime;
				if (m_waitTimer >= waitTime)
				{
					EnterMoveState(EnemyMoveState.Moving);
				}
				break;

			case EnemyMoveState.Moving:
                // Rising uses m_upMoveTime and falling uses m_downMoveTime; 1 s into a 2 s rise
                // gives a percentage of 0.5 for the curves.
                float moveTime = m_currWallPos == WallPosition.DOWN ? m_upMoveTime : m_downMoveTime;
				m_moveTimer += deltaTime;

				float movePercentage = m_moveTimer / moveTime;

                float rotationAngle;
                float scaleFactor;
                if (m_currWallPos == WallPosition.DOWN) {
                    m_visual.transform.localPosition = Vector3.Lerp(m_moveStartPos, m_upPos, m_upCurve.Evaluate(movePercentage));
                    rotationAngle = m_upRotationCurve.Evaluate(movePercentage) * m_rotateSpeedUp;

                    // The shadow shrinks to 75% during a rise and grows back to full size during a
                    // fall.
                    scaleFactor = Mathf.Lerp(1f, 0.75f, movePercentage);
                } else {
                    m_visual.transform.localPosition = Vector3.Lerp(m_moveStartPos, m_downPos, m_downCurve.Evaluate(movePercentage));
                    rotationAngle = m_downRotationCurve.Evaluate(movePercentage) * m_rotateSpeedDown;

                    scaleFactor = Mathf.Lerp(0.75f, 1f, movePercentage);
                }

                m_shadow.localScale = new Vector3(m_shadowScaleX * scaleFactor, m_shadowScaleY * scaleFactor, 1);
                // Rotate adds this many degrees on every step, so the curve value times the speed
                // is a per-step turn, not a total angle.
                m_visual.transform.Rotate(0, rotationAngle, 0);

                // At the end of the move the end flips; only a landing at the bottom triggers the
                // dust, the sound and the impact check.
                if (m_moveTimer >= moveTime)
				{
                    if (m_currWallPos == WallPosition.DOWN) {
                        m_currWallPos = WallPosition.UP;
                    } else {
                        m_currWallPos = WallPosition.DOWN;

                        if (m_dustParticlePrefab) {
                            Transform tmp = Instantiate(m_dustParticlePrefab);
                            tmp.position = transform.position;
                            tmp.rotation = Quaternion.LookRotation(transform.up, transform.right);

                            // The dust object is destroyed after START_RANGE seconds.
                            Destroy(tmp.gameObject, START_RANGE);
                        }

                        if (m_hitGroundSoundName.Length > 0)
                        {
                            ManagerSounds.Play3D(transform.position, m_hitGroundSoundRadius, m_hitGroundSoundName);
                        }
                        if (m_cullingState == ObjectCullingState.Active && KartBehaviour.instance && m_impactDistance > 0)
                        {
                            if (KartBehaviour.instance.kartPhysics.m_isTouchingGround)
                            {
                                // Squared distances avoid a square root. InverseLerp from the
                                // maximum down to 0 gives strength 1 at the wall and 0 at
                                // m_impactDistance; 15 units away with a distance of 30 gives (225
                                // - 900) / (0 - 900) = 0.75.
                                float sqrDist = (KartBehaviour.instance.transform.position - transform.position).sqrMagnitude;
                                float sqrImpactDist = m_impactDistance * m_impactDistance;
                                if (sqrDist <= sqrImpactDist)
                                {
                                    KartBehaviour.instance.kartPhysics.ImpactEffect(Mathf.InverseLerp(sqrImpactDist,0, sqrDist));
                                }
                            }
                        }
                    }

                    EnterMoveState(EnemyMoveState.Idle);
                }
				break;
		}
	}

	public void LeaveMoveState(EnemyMoveState nextState)
	{
		switch (m_currMoveState)
		{
			case EnemyMoveState.Idle:
				break;
			case EnemyMoveState.Moving:
				break;
			default:
				break;
		}
	}

    protected override void SetInitialVariables()
    {
        m_currWallPos = WallPosition.DOWN;
        base.SetInitialVariables();
    }

    protected override void Hit(bool isPlayer, bool hitDone) {
        base.Hit(isPlayer, hitDone);

        // A hit sends the wall rising from wherever it is, because entering Moving records the
        // current position as the start.
        m_currWallPos = WallPosition.DOWN;
        EnterMoveState(EnemyMoveState.Moving);
    }
    
    void OnCollisionEnter(Collision collision)
    {
        // On an obstacle or track contact the end flips and the wall idles, so the next move heads
        // the other way from where it stopped.
        if ((LayerManager.EnemyObstacleHitMask & 1 << collision.collider.gameObject.layer) != 0 ||
            (LayerManager.AllTrackMask & 1 << collision.collider.gameObject.layer) != 0 ) {

            // Change movement direction
            if (m_currWallPos == WallPosition.DOWN) {
                m_currWallPos = WallPosition.UP;
            } else {
                m_currWallPos = WallPosition.DOWN;
            }

            EnterMoveState(EnemyMoveState.Idle);
        }
    }

    void WallOnTriggerEnter(GameObject obj, Collider other) {
        if (other.tag == TagManager.Kart)
        {
			bool hitDone = false;
			var kb = other.transform.GetComponentInChildren<KartBehaviour>();
			if (!kb)
				kb = other.transform.GetComponentInParent<KartBehaviour>();
			if (kb) hitDone = kb.EnemyHit(m_hitForce);

            // Same hit handling as the moving enemy, but measured from the visual's position,
            // because the trigger moves with the visual.
            Vector3 kartToObjectVector = m_visual.transform.position - other.transform.position;

			m_hitEffect.transform.localPosition = Vector3.zero;
			m_hitEffect.transform.position = (m_visual.transform.position - kartToObjectVector) + other.transform.up * 0.5f;
			m_hitEffect.transform.rotation = Quaternion.LookRotation(kartToObjectVector);
            Hit(kb != null && kb.behaviourType == KartBehaviourType.Player, hitDone);
        }
    }
}
