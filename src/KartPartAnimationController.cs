/*
 * Base class for kart-part animation. It keeps an Animator and a mode, and blends one override
 * layer in, holds it, and blends it out. SetLayerOverride starts the cycle. Update then moves the
 * weight toward 1 at a rate of five times deltaTime and snaps it to 1 within 0.05. It counts down
 * the duration, then eases the weight toward 0 and snaps it off below 0.05. Init or InitForGarage
 * must set the Animator before any override starts.
 */
using UnityEngine;

public class KartPartAnimationController : MonoBehaviour
{
	protected Animator			m_animControl;
	protected KartPartAnimationMode m_animMode;
	
	private LayerOverrideState	m_overrideState;
	private int					m_overrideLayerIndex;
	private float				m_overrideDelay;
	private float				m_overrideDuration;
	
	public virtual void		Init(Animator animator, KartBehaviour kart)
	{
		m_animControl = animator;
		m_animMode = KartPartAnimationMode.InGame;

	}
	
	public virtual void		InitForGarage(Animator animator, bool playCheerUp)
	{
		m_animControl = animator;
		m_animMode = KartPartAnimationMode.Garage;
	}

	public virtual void		Update()
	{
		switch(m_overrideState)
		{
		case LayerOverrideState.OverrideIn:
			// For example, a weight of 0.5 with a dt of 0.02 becomes 0.5 + 0.5 × 0.1 = 0.55.
			float value = Mathf.Lerp(m_animControl.GetLayerWeight(m_overrideLayerIndex), 1f, Time.deltaTime * 5f);
			if ((1f - value) <= 0.05f)
			{
				m_animControl.SetLayerWeight(m_overrideLayerIndex, 1f);
				m_overrideState = LayerOverrideState.OverrideIdle;
			}
			else
			{
				m_animControl.SetLayerWeight(m_overrideLayerIndex, value);
			}
			break;
		
		case LayerOverrideState.OverrideIdle:
			m_overrideDuration -= Time.deltaTime;
			if (m_overrideDuration <= 0f)
			{
				m_overrideState = LayerOverrideState.OverrideOut;
			}
			break;
		
		case LayerOverrideState.OverrideOut:
			float value2 = Mathf.Lerp(m_animControl.GetLayerWeight(m_overrideLayerIndex), 0f, Time.deltaTime * 5f);
			if (value2 <= 0.05f)
			{
				m_animControl.SetLayerWeight(m_overrideLayerIndex, 0f);
				m_overrideState = LayerOverrideState.NoOverride;
			}
			else
			{
				m_animControl.SetLayerWeight(m_overrideLayerIndex, value2);
			}
			break;
		}
	}
	
	/// <summary>
	/// Calling this during a cycle restarts the blend-in on the new layer from its current weight.
	/// A previously used layer keeps whatever weight it had.
	/// </summary>
	protected void	SetLayerOverride(int layer, float duration)
	{
		m_overrideLayerIndex = layer;
		m_overrideDuration = duration;
		m_overrideState = LayerOverrideState.OverrideIn;
	}
	
	public virtual void	PlayAnimation(KartPartAnimation animation, float delay = 0f, float speed = 1f)
	{
	}
	
	public virtual void StartRace()
	{
	}
	
	public virtual void FinishRace(int result)
	{
	}
	
	private enum LayerOverrideState
	{
		NoOverride,
		OverrideIn,
		OverrideIdle,
		OverrideOut
	}
}
