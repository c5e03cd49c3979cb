/*
 * Watches one kart every physics step and returns it to the main circuit when it leaves the track
 * bounds, sits nearly still, faces against the track, stays inverted, falls behind its best
 * progress, or (AI only) makes no progress. Each condition keeps its own timer, and the first one
 * past its limit calls StartOut. StartOut sets isRespawning, so later calls do nothing until
 * ResetRespawn clears it. The main kart fades the screen out, moves through StartRespawn, then
 * fades in and resets. Other karts run the same two steps on timed Invokes. The last valid
 * position picks the respawn waypoint.
 */
using System;
using UnityEngine;

internal class KartReplacement : KartMonoBehaviour
{
    internal KartBehaviour kart;
    internal Trackable trackable;
    public bool isMainReplacement;

    /// <summary>
    /// True from StartOut until ResetRespawn; while set, StartOut ignores new triggers and
    /// UpdateValidPosition keeps the old anchor.
    /// </summary>
    internal bool isRespawning { get; private set; }

    /// <summary>
    /// Seconds before the kart is moved; the reset follows 0.75 s later, the same length as the
    /// main kart's fade-in.
    /// </summary>
    private const float RESPAWN_TIME = 0.5f;
    private const float MAX_TIME_STOPED = 1f;
    private const float MINIMUM_VELOCITY_STOPPED = 0.4f;
    private const float MAX_TIME_PROGRESS_STOPPED = 4f;
    private const float MAX_TIME_WRONGWAY = 3f;
    private const float MAX_TIME_INVERTED = 1f;
    private const float MAX_TIME_LOST_PROG = 0.3f;
    private const float LOST_PROG_MARGIN = 0.025f;

    private float timeStopped;
    private float timeInverted;
    private float timeInReverse;
    private float timeBehindMaxProgress;
    private Vector3 lastValidPosition;

    private float progressStoppedTimer;
    private float lastProgress;

    /// <summary>
    /// Shared by all karts; when false StartOut does nothing, so the timers keep counting but no
    /// respawn begins.
    /// </summary>
    internal static bool RespawnActived = true;

    private void FixedUpdate()
    {
        if (trackable != null && GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            KartWrongWayChecker();
            VerifyProgress();
        }

        // Counts only while speed is at or below 0.4 during play; with a 0.02 s fixed step, about
        // 51 slow steps in a row pass the 1 s limit.
        if (kart.rigidbody.velocity.magnitude <= MINIMUM_VELOCITY_STOPPED && GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            timeStopped += Time.fixedDeltaTime;
        }
        else
        {
            timeStopped = 0;
        }

        // Counts while the kart's up points away from the track's normal during play.
        if (trackable != null && Vector3.Dot(this.transform.up, trackable.Normal) < 0 && GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            timeInverted += Time.fixedDeltaTime;
        }
        else
        {
            timeInverted = 0;
        }

        // Only AI karts count stalled progress: a total within 0.001 of lastProgress adds to the
        // timer that feeds the 4 s check below.
        if (kart.behaviourType == KartBehaviourType.AI && GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            float progress = kart.GetTotalTrackProgress();
            if (Mathf.Abs(progress - lastProgress) < 0.001f)
            {
                progressStoppedTimer += Time.fixedDeltaTime;
            }
            else
            {
                progressStoppedTimer = 0;
            }
            lastProgress = progress;
        }

        // The checks run in priority order and only the first that matches triggers; the bounds
        // test uses the visual's position.
        if (!TrackOccupation.IdentifyTrackBounds(false).Contains(kart.visual.transform.position))
        {
            StartOut();
            if (isMainReplacement && RespawnActived)
            {
                Debug.Log("RESPAWN: kart out of bounds!");
            }
        }
        else if (timeStopped > MAX_TIME_STOPED && !kart.isAutoPlayEnabled)
        {
            StartOut();
            if (isMainReplacement && RespawnActived)
            {
                Debug.Log("RESPAWN: kart stopped!");
            }
        }
        else if (timeInReverse >= MAX_TIME_WRONGWAY)
        {
            StartOut();
            if (isMainReplacement && RespawnActived)
            {
                Debug.Log("RESPAWN: kart on wrong way!");
            }
        }
        else if (timeInverted > MAX_TIME_INVERTED)
        {
            StartOut();
            if (isMainReplacement && RespawnActived)
            {
                Debug.Log("RESPAWN: kart is in inverted track!");
            }
        }
        else if (timeBehindMaxProgress > (MAX_TIME_LOST_PROG))
        {
            StartOut();
            if (isMainReplacement && RespawnActived)
            {
                Debug.Log("RESPAWN: kart lost progress along track!");
            }
        }
        else if (progressStoppedTimer > MAX_TIME_PROGRESS_STOPPED)
        {
            StartOut();
        }

        // Runs after the checks, so a position is saved only if this step's timers are still
        // clear.
        UpdateValidPosition();
    }

    private void VerifyProgress()
    {
        // Karts not on autoplay have their trackable reset to the kart's front position each step,
        // before progress is compared.
        if (!kart.isAutoPlayEnabled)
        {
            trackable.ResetPosition(kart.frontPosition, 0f);
        }

        // Falling more than 0.025 behind the best progress starts the timer: a total of 0.5
        // against a max of 0.53 counts, but against 0.52 it does not.
        if (kart.entity.totalProgress + LOST_PROG_MARGIN < kart.entity.maxProgress)
        {
            timeBehindMaxProgress += Time.fixedDeltaTime;
        }
        else
        {
            timeBehindMaxProgress = 0;
        }
    }

    private void UpdateValidPosition()
    {
        // A position becomes a respawn anchor only if no respawn is under way, every penalty timer
        // is zero and the stabilizer reports on-track.
        if (!isRespawning && timeBehindMaxProgress == 0 && timeInReverse == 0 && timeInverted == 0 && kart.stabilizerController.m_onTrack)
        {
            lastValidPosition = kart.transform.position;
        }
    }

    internal void Reset()
    {
        StartOut();
    }

    internal void OnKartTouchGround(Vector3 position)
    {
        // After a fall, landing outside the track offset triggers a respawn at once, without any
        // timer.
        if (!TrackOccupation.IsInOffset(position))
        {
            StartOut();
            if (isMainReplacement)
            {
                Debug.Log("RESPAWN: kart out of offset after fall!");
            }
        }
    }

    internal void StartOut()
    {
        if (isRespawning == false && RespawnActived)
        {
            isRespawning = true;

            // The main kart goes through the screen fade; other karts are moved after the same
            // delay with no fade.
            if (isMainReplacement)
            {
                this.FadeToRespawn();
            }
            else
            {
                this.Invoke(StartRespawn, RESPAWN_TIME);
                this.Invoke(ResetRespawn, RESPAWN_TIME + 0.75f);
            }
        }
    }

    private void FadeToRespawn()
    {
        // The fade's completion callback does nothing; Invoke with the same duration times the
        // move instead.
        ScreenGameplayFade.instance.FadeOut(RESPAWN_TIME, delegate ()
        {
            // do nothing on Complete
        }, false);
        this.Invoke(FadeToGameplay, RESPAWN_TIME);
    }

    private void FadeToGameplay()
    {
        // Moves the kart while the screen is dark; ResetRespawn runs only when the 0.75 s fade-in
        // completes, so the checks stay paused until then.
        this.StartRespawn();
        ScreenGameplayFade.instance.FadeIn(0.75f, delegate ()
        {
            this.ResetRespawn();
        });
    }

    private void ResetRespawn()
    {
        timeStopped = 0;
        timeInverted = 0;
        isRespawning = false;
        progressStoppedTimer = 0;
    }

    private void StartRespawn()
    {
        var waypoint = TrackBehaviour.GetClosestPointInMainCircuit(lastValidPosition);
        // A waypoint with no next node is swapped for its first previous node.
        if (waypoint.next == null)
        {
            waypoint = waypoint.previous[0];
        }
        this.kart.Respawn();
        // Places the kart 2 units above the waypoint along its up vector, facing the waypoint's
        // rotation.
        this.transform.position = waypoint.Position + waypoint.Up * 2; //Position offset relative to world
        this.transform.rotation = waypoint.Rotation; //Setting to waypoint's rotation

        // Zeroing both velocities stops motion from before the respawn from carrying the kart off
        // the waypoint.
        var rb = this.GetComponent<Rigidbody>();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        this.kart.ResetCamera();
    }

    private void KartWrongWayChecker()
    {
        Vector3 trackDir = trackable.Direction;
        Vector3 kartDir = this.transform.forward;
        float dot = Vector3.Dot(kartDir, trackDir);

        // A negative dot product means the kart faces more than 90 degrees away from the track
        // direction; 3 s of that triggers a respawn.
        if (dot < 0)
        {
            timeInReverse += Time.fixedDeltaTime;
        }
        else
        {
            timeInReverse = 0;
        }
    }
}
