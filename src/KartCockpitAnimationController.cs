/*
 * Drives a cockpit part's Animator. After StartRace it fades out a before-race layer, and it
 * scrubs a steering-wheel turning state from the kart's turn input. It can fire the Select trigger
 * at once or after a delay. Race use needs Init, because Update reads the kart physics reference
 * that Init stores. In garage mode, Update instead holds the Garage layer at full weight.
 */
using UnityEngine;

public class KartCockpitAnimationController : KartPartAnimationController
{
    private readonly int m_stateTurning = Animator.StringToHash ("RacingWheelControl.Turning");

    private readonly int m_paramRaceResult = Animator.StringToHash ("RaceResult");
    private readonly int m_paramSelected = Animator.StringToHash ("Selected");
    private readonly int m_paramAnimSpeed = Animator.StringToHash("AnimSpeed");


    private KartPhysics m_myKartInput;
    private int m_layerWheelControl;
    private int m_layerBeforeRace;
    /// <summary>
    /// Weight of the BeforeRace layer. StartRace resets it to 1 and Update lowers it by elapsed
    /// time, so the layer fades out in about one second.
    /// </summary>
    private float m_beforeRaceLayerAmount = 1.0f;

    private float m_currentTurnAmount;
    private float m_tgtTurnAmount;
    private bool m_startRace;

    private float m_animDelay;
    private KartPartAnimation m_nextAnim;
    private float m_nextAnimSpeed = 1;

    public override void Init(Animator animator, KartBehaviour kart)
    {
        base.Init(animator, kart);

        m_layerWheelControl = animator.GetLayerIndex("RacingWheelControl");

        m_layerBeforeRace = animator.GetLayerIndex("BeforeRace");

        m_myKartInput = kart.kartPhysics;

        m_currentTurnAmount = 0.0f;
        m_tgtTurnAmount = 0.0f;
    }

    public override void InitForGarage(Animator animator, bool playCheerUp)
    {
        base.InitForGarage(animator, playCheerUp);

        if(playCheerUp)
        {
            PlayAnimation(KartPartAnimation.CheerUp);
        }
    }

    public override void Update()
    {
        base.Update();

        // Only one pending animation is kept. The countdown plays it once, when the delay drops to
        // zero or below.
        if (m_animDelay > 0) {
            m_animDelay -= Time.deltaTime;
            if (m_animDelay <= 0) {
                PlayAnimation (m_nextAnim, 0, m_nextAnimSpeed);
            }
        }

        if (m_startRace && m_beforeRaceLayerAmount > 0)
        {
            m_beforeRaceLayerAmount -= Time.deltaTime;
            m_animControl.SetLayerWeight(m_layerBeforeRace, Mathf.Max(0, m_beforeRaceLayerAmount));
        }

        if(m_animMode == KartPartAnimationMode.Garage)
        {
            if(m_animControl != null)
            {
                int layer = m_animControl.GetLayerIndex("Garage");
                m_animControl.SetLayerWeight(layer, 1.0f);
            }
        }
        else
        {
            // InverseLerp maps turn input from -1..1 to 0..1, so 0.5 gives 0.75. The Lerp then
            // closes deltaTime*15 of the gap, about a quarter per frame at 60 frames per second.
            m_tgtTurnAmount = Mathf.InverseLerp (-1, 1, m_myKartInput.TurnForAnimation());
            m_currentTurnAmount = Mathf.Lerp(m_currentTurnAmount, m_tgtTurnAmount, Time.deltaTime * 15);

            // The third argument is normalized time, so the turning state is posed at that point
            // rather than played forward.
            m_animControl.Play(m_stateTurning, m_layerWheelControl, m_currentTurnAmount);
        }
    }

    public override void PlayAnimation(KartPartAnimation anim, float delay = 0, float speed = 1)
    {
        if (!m_animControl) {
            return;
        }
        // A later delayed call overwrites any pending one.
        if (delay > 0) {
            m_animDelay = delay;
            m_nextAnim = anim;
            m_nextAnimSpeed = speed;
            return;
        }

        // Only Select does anything; other animations are ignored here.
        switch (anim)
        {
            case KartPartAnimation.Select:
                m_animControl.SetTrigger(m_paramSelected);
                if (m_animMode != KartPartAnimationMode.Garage)
                {
                    SetLayerOverride(m_animControl.GetLayerIndex("Garage"), 1.25f);
                }
                m_animControl.SetFloat(m_paramAnimSpeed, speed);            
                break;
            default:
                break;
        }
    }

    public override void StartRace()
    {
        m_startRace = true;
        m_beforeRaceLayerAmount = 1.0f;
    }

    public override void FinishRace(int result)
    {
        m_animControl.SetInteger(m_paramRaceResult, result);
    }
}
