/*
 * Poses a part's Turning state on layer 0 from steering. In races it follows smoothed kart turn
 * input, and in the garage it swings back and forth on its own.
 */
using UnityEngine;

public class KartPartAnimateWithTurnController : KartPartAnimationController
{
    private readonly int m_stateTurning = Animator.StringToHash ("Base.Turning");
    
    private KartPhysics m_kartInput;
    
    private float m_currentTurnAmount;
    private float m_tgtTurnAmount;

    public override void Init(Animator animator, KartBehaviour kart)
    {
        base.Init (animator, kart);
        m_kartInput = kart.kartPhysics;
    }

    public override void Update()
    {
        float dt = Time.deltaTime;
        if(m_animMode == KartPartAnimationMode.Garage)
        {
            if (this.m_animControl != null)
            {	
				// In garage mode, m_currentTurnAmount works as a running clock. Its cosine mapped
				// to 0..1 gives 1 at zero seconds, 0 after about 3.14 and 1 again after about
				// 6.28.
				m_currentTurnAmount += dt;
				m_tgtTurnAmount = Mathf.InverseLerp (-1, 1, Mathf.Cos(m_currentTurnAmount));

                this.m_animControl.Play(this.m_stateTurning, 0, m_tgtTurnAmount);
            }
        }
        else
        {
            m_tgtTurnAmount = Mathf.InverseLerp (-1, 1, m_kartInput.TurnForAnimation());
            
            // Same smoothing as the cockpit: input 0.5 maps to 0.75, approached by deltaTime*15 of
            // the gap each frame.
            m_currentTurnAmount = Mathf.Lerp(m_currentTurnAmount, m_tgtTurnAmount, dt * 15);
            
            this.m_animControl.Play(this.m_stateTurning, 0, m_currentTurnAmount);
        }
    }
}
