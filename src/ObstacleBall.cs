/*
 * Enemy obstacle that rolls along the track through a child ObjectFollowTrack and strikes karts it
 * touches. Enabling the object resets that follower and starts it moving. A kart trigger applies
 * m_hitForce, places m_hitEffect at the contact, and reports whether a player was hit.
 */
using UnityEngine;

public class ObstacleBall : EnemyBaseBehavior {
    private ObjectFollowTrack m_trackFollower;
    
	protected override void Start() {
        m_trackFollower = GetComponentInChildren<ObjectFollowTrack>();

		base.Start();
    }

    protected override void FixedUpdate()
    {
		base.FixedUpdate();
    }

    public override void EnableObject()
    {
        base.EnableObject();

        // Null when no child ObjectFollowTrack exists; the obstacle then stays still.
        if (m_trackFollower)
        {
			m_trackFollower.ResetFollower();
			m_trackFollower.ToggleMove(true);
        }
    }
    
	/// <summary>
	/// Returns false so the base behaviour applies no track gravity; the follower pulls the body
	/// along the track normal itself.
	/// </summary>
	protected override bool UseTrackGravity() {
		return false;
	}

    public void OnTriggerEnter(Collider other) 
	{   
        if (other.gameObject.tag == TagManager.Kart) 
		{
            bool killedEnemy = false;

            // The kart component may sit below or above the collider in the hierarchy, so both
            // directions are searched.
            var character = other.transform.GetComponentInChildren<KartBehaviour>();
            if (!character)
            {
                character = other.transform.GetComponentInParent<KartBehaviour>();
            }
            if (character)
            {
                killedEnemy = character.EnemyHit(m_hitForce);
            }

			// vDiff points from the kart to the ball, so subtracting it from the ball position
			// puts the effect at the kart, raised half a unit along the kart's up axis and facing
			// the ball.
			var vDiff =  m_visual.transform.position - other.transform.position;
            m_hitEffect.transform.localPosition = Vector3.zero;
			m_hitEffect.transform.position = m_visual.transform.position  - (vDiff)  + other.transform.up * 0.5f;
            m_hitEffect.transform.rotation = Quaternion.LookRotation(vDiff);

            // callback
            Hit(character != null && character.behaviourType == KartBehaviourType.Player, killedEnemy);
        }
    }
    
}
