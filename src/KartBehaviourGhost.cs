/*
 * Replays a stored KartStateRecorder as a ghost kart. The ghost stays hidden after Awake;
 * SetRecord loads a non-looping copy of a recording, and PlayGhost rewinds it and waits for the
 * game mode to reach Playing. FixedUpdate then starts racing, shows the visuals, and each step
 * sets the recorded pose and input, adding up position gaps above a threshold for GetErrorData.
 * When the recording ends, the ghost switches to autoplay on circuits and turns itself off on
 * portal tracks.
 */
using UnityEngine;
using ObjectType = ObjectBase.ObjectType;

public class KartBehaviourGhost : KartBehaviour
{
    internal   bool                     isGhostActive { get; private set; }
    
    internal   KartStateRecorder        record;       // This record contains the info of the persisted ghost (from a saved profile), not the record for the last race.
    
    internal   bool                     waitGameStart { get; private set; }
    
    /// <summary>
    /// Sum and count of position gaps above the threshold, read through GetErrorData.
    /// </summary>
    private double m_errorSum;
    private int m_errorCount;

    // Ghost visual collision error logic.
    private int m_frameCount;

    public void GetErrorData(out string ghostId, out double errorSum, out int errorCount)
    {
        ghostId = record.GetGhostId();
        errorSum = m_errorSum;
        errorCount = m_errorCount;
    }
    
    /// <summary>
    /// Base Awake is not called, so a ghost never becomes the static instance.
    /// </summary>
    protected override void Awake()
    {
        SetKart(KartBehaviourType.Ghost);
        isGhostActive = false;
        container.gameObject.SetActive(false);
    }
    
    public void SetRecord(KartStateRecorder record)
    {
        // Looping is off so Step eventually returns false and ends the replay.
        this.record = new KartStateRecorder(record);
        this.record.loop = false;

        isGhostActive = false;
    }
    
    public void PlayGhost()
    {
        transform.SetLayer(LayerManager.GhostKart);
        // This doesn't require collsions with the barriers and portal zones. 
        trackLogicCollider.gameObject.layer = LayerManager.GhostKartCheckpoint;
        
        // Needs a record from SetRecord.
        record.Rewind();
        
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        
        // StartRacing is deferred until FixedUpdate sees the Playing state.
        waitGameStart = true;
        
        if (sounds != null)
        {
            sounds.muted = true;
        }
        
        // Enable Race for fuel pickups in track
        if (TrackBehaviour.instance.HasObject(ObjectType.Fuel1))
        {
            kartPhysics.m_isStatsFuelEnabled = true;
        }
        
        m_errorSum = 0;
        m_errorCount = 0;
        m_frameCount = 0;
    }

    public void StopGhost()
    {
        isGhostActive = false;
    }
    
    public override int GetRecordingVersion()
    {
        // Falls back to the current version 3 when no record is loaded.
        return record != null ? record.version : 3;
    }

    protected override void FixedUpdate()
    {
        UpdateCurrentTrackPart();
        
        // Starts once and shows the hidden container.
        if (waitGameStart && GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            isGhostActive = true;
            
            StartRacing();
            
            waitGameStart = false;
            
            container.gameObject.SetActive(true);
        }
        
        // While inactive, the base step runs, which drives autoplay if it is on.
        if (!isGhostActive)
        {
            base.FixedUpdate();
            return;
        }
        
        KartInputState input;
        KartParamsState state;
        
        if (record.Step(out input, out state))
        {

            if (state != null)
            {
                // Gap between the physics position and the recorded one. E.g. threshold 0.5 and
                // gap 0.8 add 0.8 to the sum and 1 to the count.
                double residualError = (transform.position - state.currPosition).magnitude;
                if (m_frameCount > 0 && residualError > PlayerProfile.gameData.gameVars.ghostErrorMin)
                {
                    Debug.Log("GHOST HIGH DIFF! = " + residualError);
                    m_errorSum += residualError;
                    m_errorCount++;
                }
                
                // Steps that carry a state set the pose; steps without one only supply input.
                transform.position = state.currPosition;
                transform.rotation = state.currRotation;
                m_frameCount++;
            }
            
            // -1 marks a step with no recorded stabilizer distance.
            if (input.m_currDistanceToTrack == -1.0f)
            {
                kartPhysics.m_useCustomStabilizerVars = false;
            }
            else
            {
                kartPhysics.m_useCustomStabilizerVars = true;
                kartPhysics.m_customDistanceToTrack = input.m_currDistanceToTrack;
            }
            kartPhysics.SetInputState(input);
            base.FixedUpdate();
        }
        else
        {
            // The recording has ended: on circuits autoplay continues, on portal tracks the ghost
            // is switched off.
            isGhostActive = false;
            
            if (GameModeBase.Instance.Track.IsCircuit)
            {
                AutoPlay();
            }
            else
            {
                kartPhysics.enabled = false;
                gameObject.SetActive(false);
            }
        }
    }
}
