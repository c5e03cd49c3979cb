using UnityEngine;

class DrumBehaviour : RaceableObject 
{
	#region Variables

	[Header("Drum")]
    public float m_jumpForce = 10.0f;           // applied force to affect the char position
    public float m_forwardForce = 5.0f;         // applied force tp affect char speed
    public AnimationCurve m_jumpCurve;          // affects the character position, specially important
    public Animator m_animator;

    private int m_animationActivateTrigger = Animator.StringToHash("Activate");
	#endregion

	#region Public methods

    // play the kart launch animation
    public void ActivateAnimation()
    {
        m_animator.SetTrigger(m_animationActivateTrigger);
    }

    // In this object we doesnt change the speed
    internal override float SpeedEffect()
	{
		return 0.0f;
	}

    // In this object we doesnt change the acceleration
    internal override float AccelerationEffect()
	{
		return 0.0f;
	}
	
    // In this object we doesnt change the speed
    internal override Vector3 SpeedVector(Vector3 kartForward)
	{
        return Vector3.zero;
	}
	
    // In this object we doesnt use the enemy boost
    internal override float GetBoost()
	{
		return 0.0f;
	}
	
    // Gets the jump force and animation curve
    public Vector3 GetJumpForce(Vector3 kartForward, out AnimationCurve drumCurve)
    {
        drumCurve = m_jumpCurve;
        return transform.up * m_jumpForce + kartForward * m_forwardForce;
    }

    // the kart always collides with the drum
    internal override bool IsColliding(Vector3 position)
    {
        return true;
    }

    #endregion
}
