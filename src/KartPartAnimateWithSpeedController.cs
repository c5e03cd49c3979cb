/*
 * Each frame, sets the Animator's MotorSpeed to 1 + 5 × the kart's absolute sound speed, so 0.2
 * gives 2.0. Nothing is set until Init has stored the kart.
 */
using UnityEngine;

public class KartPartAnimateWithSpeedController : KartPartAnimationController
{
    private readonly int paramMotorSpeed = Animator.StringToHash("MotorSpeed");
    private KartBehaviour m_kart;

    public override void Init(Animator animator, KartBehaviour input)
    {
        base.Init(animator, input);

        m_kart = input;
    }

    public override void Update()
    {
        if (m_kart != null)
        {
            float speed = m_kart.GetKartSoundSpeedAbsolute() * 5f;
            
            m_animControl.SetFloat(paramMotorSpeed, 1.0f + speed);
        }
    }
}
