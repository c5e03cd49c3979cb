/*
 * Records an object that an AI kart has noticed, with its rigidbody, searched in children and then
 * in parents, and a four-second seen timer. ResetTimer restarts the timer when the object is seen
 * again. CheckTimer subtracts elapsed time and reports expiry. Equality compares transforms only.
 */
using UnityEngine;

public class AIVisableObject
{
    public const float m_maxSeenTime = 4f;

    public float m_seenTimer;
    public Transform m_transform;
    public Rigidbody m_rigidBody;
    public AIObjectType m_type { get; private set; }

    public AIVisableObject(Transform obstacleTransform, AIObjectType type)
    {
        m_transform = obstacleTransform;
        m_rigidBody = obstacleTransform.GetComponentInChildren<Rigidbody>();
        if (!m_rigidBody)
        {
            m_rigidBody = obstacleTransform.GetComponentInParent<Rigidbody>();
        }
        m_seenTimer = m_maxSeenTime;
        this.m_type = type;
    }

    public void ResetTimer()
    {
        m_seenTimer = m_maxSeenTime;
    }

    public bool CheckTimer(float time)
    {
        m_seenTimer -= time;
        return m_seenTimer <= 0f;
    }

    public bool IsEqual(Transform obstacleTransform)
    {
        return m_transform == obstacleTransform;
    }

    public bool IsEqual(AIVisableObject other)
    {
        return this.IsEqual(other.m_transform);
    }
}
