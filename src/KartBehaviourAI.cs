/// <summary>
/// Sets up an AI kart by adding AIPhysics as its physics component and holds its difficulty
/// settings, where SetDifficulty scales an integer by 0.01, so 75 gives 0.75. On each physics step
/// it updates the current track part and adds elapsed time while racing and not finished. Once the
/// game mode is over, it records total progress and lap.
/// </summary>
public class KartBehaviourAI : KartBehaviour
{
    internal float TrackTime { get; private set; }

    public float m_difficulty {get; private set;}
    public bool m_alwaysInFront { get; private set; }

    public void ToggleAlwaysFirstMode(bool option)
    {
        this.m_alwaysInFront = option;
    }

    private float m_endProgress;
    private int m_endLap;

    public void SetSpeedDifficultyFactor(float diffSpeed)
    {
        this.kartPhysics.SetSpeedUp(diffSpeed);
    }

    public void SetDifficulty( int diff)
    {
        m_difficulty = diff * 0.01f; 
    }

    public float GetEndProgress()
    {
        return m_endProgress;
    }

    protected override void Awake()
    {
        if(AIDifficultyManager.IsDebugAIMode())
        {
            KartBehaviour.instance = this;
        }
        this.SetKart(KartBehaviourType.AI);
    }

    protected override void CreateInput()
    {
        kartPhysics = gameObject.AddComponent<AIPhysics>();
    }

    protected override void FixedUpdate()
    {
        UpdateCurrentTrackPart();
        var dt = UnityEngine.Time.fixedDeltaTime;

        if (GameModeBase.GameModeStatus == GameModeState.Over)
        {
            // Zero means nothing has been captured yet, so a kart that ends with zero progress is
            // captured again on each step.
            if (m_endProgress == 0)
            {
                m_endProgress = this.entity.totalProgress;
                m_endLap = this.entity.lap;
            }
        }
        else if (isRacing
        && !entity.hasFinished)
        {
            TrackTime += dt;
        }
    }
}
