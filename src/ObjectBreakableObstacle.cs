/*
 * Breakable track obstacle. When a kart's collider enters its trigger, a player kart takes a light
 * enemy hit, a hit effect is spawned and an optional sound plays. The obstacle then breaks: it
 * spawns its die effect, disables its collider and deactivates its GameObject. A dead flag stops
 * EnableObject from bringing it back and makes IsEnabled report true; DisableObject clears that
 * flag.
 */
using UnityEngine;

public class ObjectBreakableObstacle : ObjectBase
{
    public Transform m_hitEffectPrefab;

    public Transform m_dieEffectPrefab;

    public string m_hitSoundName;

    public float m_hitSoundRadius = 10.0f;

    private Collider m_collider;

    private bool m_dead;
	
	protected override void Start () {
        base.Start();

        // The first collider found among the children; Die and EnableObject rely on it being
        // present.
        m_collider = GetComponentInChildren(typeof(Collider)) as Collider;
	}

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == TagManager.Kart)
        {
            bool hitDone = false;
            // The KartBehaviour may sit below or above the touched collider, so children are
            // searched first and then parents.
            KartBehaviour kart = other.transform.GetComponentInChildren(typeof(KartBehaviour)) as KartBehaviour;
            if (!kart)
                kart = other.transform.GetComponentInParent(typeof(KartBehaviour)) as KartBehaviour;
            if (kart && kart.behaviourType == KartBehaviourType.Player)
            {
                // Only player karts take the hit, and its result decides whether the hit sound
                // plays.
                hitDone = kart.EnemyHit(EnemyHitForce.Light);
                CreateHitEffect(other.transform.position, other.transform.up);

                if (hitDone && m_hitSoundName.Length > 0)
                {
                    ManagerSounds.Play3D(transform.position, m_hitSoundRadius, m_hitSoundName, 0, 1.0f, 1.0f, -1, string.Empty, null);
                }
            }

            // Any kart contact breaks the obstacle, whether or not it is a player and whether or
            // not the hit landed.
            Die();
        }
    }

    public void CreateHitEffect(Vector3 position, Vector3 normal)
    {
        if (m_hitEffectPrefab)
        {
            Transform effectTransform = ((Transform)Instantiate(m_hitEffectPrefab)).transform;
            // The obstacle position minus this offset is the contact position, so the effect sits
            // at the contact lifted half a unit along the contact up vector. It faces from the
            // contact toward the obstacle centre and is destroyed after one second.
            Vector3 vectorHandler = this.transform.position - position;
            effectTransform.transform.localPosition = Vector3.zero;
            effectTransform.transform.position = this.transform.position - vectorHandler + normal * 0.5f;
            effectTransform.transform.rotation = Quaternion.LookRotation(vectorHandler);
            Destroy(effectTransform.gameObject, 1.0f);
        }
    }

    /// <summary>
    /// Spawns a copy of the effect at the obstacle's own position and scale, and destroys it after
    /// one second.
    /// </summary>
    public void CreateEffect(Vector3 position, Transform effect)
    {
        if (effect)
        {
            Transform effectTransform = ((Transform)Instantiate(effect)).transform;
            effectTransform.transform.localPosition = Vector3.zero;
            effectTransform.transform.position = this.transform.position;
            effectTransform.transform.localScale = this.transform.localScale;
            Destroy(effectTransform.gameObject, 1.0f);
        }
    }

    public override void EnableObject()
    {
        //only enable object if in not dead state
        if (!m_dead)
        {
            m_collider.enabled = true; //always enable colliders


            base.EnableObject();
            
        }
    }

    public override void DisableObject()
    {
        base.DisableObject();
        m_dead = false;
    }

    public override bool IsEnabled()
    {
        if (m_dead)
        {
            return true;
        }

        return base.IsEnabled();
    }

    private void Die()
    {
        if (m_dieEffectPrefab)
        {
            CreateEffect(transform.position, m_dieEffectPrefab); 
        }

        //Disable the object completely
        m_collider.enabled = false;
        // Deactivating the GameObject stops further triggers, and m_dead then keeps EnableObject
        // from re-enabling the collider.
        transform.gameObject.SetActive(false);

        m_dead = true;

      
    }
}
