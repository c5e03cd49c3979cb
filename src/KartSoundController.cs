/*
 * Drives a kart's looping and one-shot sounds from its state each frame. SoundBlender wraps one
 * AudioSource and turns two 0–1 amounts into pitch and volume through biased lerps. On its first
 * LateUpdate, KartSoundController takes blenders from the kart's parts and creates their sources
 * with Begin. Every frame after that, it syncs mute state and reads speed, gear, drift and surface
 * amounts from the kart behaviour, or from the test sliders when there is none. It then pushes
 * those amounts to each blender, and a gear increase fires the blow-off sound once.
 */
using System;
using UnityEngine;

/// <summary>
/// Serializable so its clip and curve settings can be edited on this component and carried by kart
/// parts.
/// </summary>
[Serializable]
public class SoundBlender
{
    public AudioClip audioClip;

    public float pitchLow   = 0.75f;
    public float pitchHigh  = 1.5f;
    /// <summary>
    /// Exponent applied to the amount before lerping: 1 is linear, and values above 1 keep the
    /// pitch near pitchLow for longer.
    /// </summary>
    public float pitchBias  = 1f;

    public float volumeLow  = 0f;
    public float volumeHigh = 1f;
    public float volumeBias = 1f;

    private AudioSource audioSource;
    private bool muted = false;

    /// <summary>
    /// Adds a new AudioSource to go on each call, starting silent and 2D (spatialBlend 0); only
    /// looped, unmuted sources start at once, and one-shots wait for PlayNow.
    /// </summary>
    public void Begin(GameObject go, bool looped = true, bool muted = false)
    {
        audioSource = go.AddComponent<AudioSource>();
        if (audioSource != null)
        {
            audioSource.clip = audioClip;
            audioSource.loop = looped;
            audioSource.volume = 0;
            audioSource.spatialBlend = 0;
            
            if (looped && !muted)
            {
                audioSource.Play();
            }
        }
    }

    private void SetupPitch(float amountPitch)
    {
        // Mathf.Lerp clamps its factor, so amounts past 0–1 hold the end pitches; with the
        // defaults, amount 0.5 and bias 2 give factor 0.25 and pitch 0.9375.
        audioSource.pitch = Mathf.Lerp(pitchLow, pitchHigh, Mathf.Pow(amountPitch, pitchBias));
    }

    private void SetupVolume(float amountVolume, float generalVolume)
    {
        // The lerped level is scaled by the caller's general volume; amount 1 with the default
        // range and general 0.375 gives 0.375.
        audioSource.volume = Mathf.Lerp(volumeLow, volumeHigh, Mathf.Pow(amountVolume, volumeBias)) * generalVolume;
    }

    /// <summary>
    /// Does nothing until Begin has created the source; while muted, volume is forced to 0 instead
    /// of being recomputed.
    /// </summary>
    public void UpdateLooped(float amountPitch, float amountVolume, float generalVolume)
    {
        if (audioSource != null)
        {
            if (!muted)
            {
                SetupPitch(amountPitch);
                SetupVolume(amountVolume, generalVolume);
            }
            else
            {
                audioSource.volume = 0;
            }
        }
    }

    /// <summary>
    /// Restarts the clip from its beginning as a one-shot with fresh pitch and volume; Begin must
    /// have run first.
    /// </summary>
    public void PlayNow(float amountPitch, float amountVolume, float generalVolume)
    {        
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }
        
        SetupPitch(amountPitch);
        SetupVolume(amountVolume, generalVolume);
        audioSource.loop = false;
        if (!muted)
        {
            audioSource.Play();
        }
    }

    /// <summary>
    /// Acts only when the state changes, so LateUpdate can call it every frame; stopping on mute
    /// and playing on unmute keep the source in step with the flag.
    /// </summary>
    public void Mute(bool mute)
    {
        if (mute != muted)
        {
            muted = mute;

            if (audioSource != null)
            {
                if (muted)
                {
                    if (audioSource.isPlaying)
                    {
                        audioSource.Stop();
                    }
                }
                else
                {
                    if (!audioSource.isPlaying)
                    {
                        audioSource.Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the component that Begin added and clears the reference, so later UpdateLooped calls
    /// do nothing.
    /// </summary>
    public void End(GameObject go)
    {
        if (audioSource != null)
        {
            UnityEngine.Object.Destroy(audioSource);
            audioSource = null;
        }
    }
}

public class KartSoundController : KartMonoBehaviour
{
    internal KartBehaviour kartBehavior;

    public SoundBlender engineRunning;
    public SoundBlender engineIdle;
    public SoundBlender engineBlowoff;
    public SoundBlender offroad;
    public SoundBlender dirftFront;
    public SoundBlender dirftHear;
    public SoundBlender onWater;
    public SoundBlender onIce;
    public SoundBlender onLava;
    public SoundBlender onMud;

    /// <summary>
    /// Starts true, so sounds stay silent until something clears it; LateUpdate sets it back to
    /// true once the game mode is over.
    /// </summary>
    public bool muted = true;

    [Range(0, 1)]
    public float carEngineVolume = 0.5f;
    [Range(0, 1)]
    public float carDriftingVolume = 0.5f;
    [Range(0, 1)]
    public float carOffroadVolume = 0.75f;
    
    /// <summary>
    /// Used in place of the kart's readings when kartBehavior is null; only speed, offroad and
    /// drifting have such inputs.
    /// </summary>
    [Range(0, 1)]
    public float testCarSpeed;
    [Range(0, 1)]
    public float testCarOffroad;
    [Range(0, 1)]
    public float testCarDrifting;

    /// <summary>
    /// The rear KartEnd supplies the engine sounds, the body KartEnd the offroad sound, and the
    /// front and rear wheels the drift sounds. A later part of the same kind overrides an earlier
    /// one, while surface blenders keep their own settings. Every blender present then gets its
    /// AudioSource, and blow-off is the only one begun as a one-shot.
    /// </summary>
    private void FindSoundBlenders()
    {
        var kartParts = transform.GetComponentsInChildren<KartPart>();

        foreach (KartPart kartPart in kartParts)
        {
            if (kartPart is KartEnd && kartPart.type == KartPartType.Rear)
            {
                var kartEnd = (KartEnd)kartPart;

                if (kartEnd.soundEngineRunning != null)
                {
                    engineRunning = kartEnd.soundEngineRunning;
                }

                if (kartEnd.soundEngineIdle != null)
                {
                    engineIdle = kartEnd.soundEngineIdle;
                }

                if (kartEnd.soundEngineBlowoff != null)
                {
                    engineBlowoff = kartEnd.soundEngineBlowoff;
                }
            }
            else if (kartPart is KartEnd && kartPart.type == KartPartType.Body)
            {
                var kartEnd = (KartEnd)kartPart;

                // The body part is tested by clip, so a blender with no clip leaves the current
                // offroad blender in place.
                if (kartEnd.soundOffroad.audioClip != null)
                {
                    offroad = kartEnd.soundOffroad;
                }
            }
            else if (kartPart is KartWheel && kartPart.type == KartPartType.FrontWheel)
            {
                var kartWheel = (KartWheel)kartPart;

                if (kartWheel.soundDrifting != null)
                {
                    dirftFront = kartWheel.soundDrifting;
                }
            }
            else if (kartPart is KartWheel && kartPart.type == KartPartType.RearWheel)
            {
                var kartWheel = (KartWheel)kartPart;

                if (kartWheel.soundDrifting != null)
                {
                    dirftHear = kartWheel.soundDrifting;
                }
            }
        }

        if (engineRunning != null)
        {
            engineRunning.Begin(this.gameObject, true, false);
        }

        if (engineIdle != null)
        {
            engineIdle.Begin(this.gameObject, true, false);
        }

        if (engineBlowoff != null)
        {
            engineBlowoff.Begin(this.gameObject, false, false);
        }

        if (offroad != null)
        {
            offroad.Begin(this.gameObject, true, false);
        }

        if (dirftFront != null)
        {
            dirftFront.Begin(this.gameObject, true, false);
        }

        if (dirftHear != null)
        {
            dirftHear.Begin(this.gameObject, true, false);
        }

        if (onWater != null)
        {
            onWater.Begin(this.gameObject, true, false);
        }

        if (onLava != null)
        {
            onLava.Begin(this.gameObject, true, false);
        }

        if (onIce != null)
        {
            onIce.Begin(this.gameObject, true, false);
        }

        if (onMud != null)
        {
            onMud.Begin(this.gameObject, true, false);
        }
    }

    /// <summary>
    /// Lets the first LateUpdate perform the part lookup exactly once.
    /// </summary>
    private bool findSoundBlenders = true;
    /// <summary>
    /// Gear from the previous frame, compared with the new gear to detect a shift up.
    /// </summary>
    private int prevGear = 1;

    private void LateUpdate()
    {
        if (!muted && GameModeBase.GameModeStatus == GameModeState.Over)
        {
            muted = true;
        }

        var deltaTime = Time.deltaTime;

        if (findSoundBlenders)
        {
            findSoundBlenders = false;
            this.FindSoundBlenders();
        }

        // Mute state is applied before the new values, so a muted blender zeroes its volume in the
        // same frame.
        if (engineRunning != null)
        {
            engineRunning.Mute(muted);
        }

        if (engineIdle != null)
        {
            engineIdle.Mute(muted);
        }

        if (engineBlowoff != null)
        {
            engineBlowoff.Mute(muted);
        }

        if (offroad != null)
        {
            offroad.Mute(muted);
        }

        if (dirftFront != null)
        {
            dirftFront.Mute(muted);
        }

        if (dirftHear != null)
        {
            dirftHear.Mute(muted);
        }

        if (onWater != null)
        {
            onWater.Mute(muted);
        }

        if (onLava != null)
        {
            onLava.Mute(muted);
        }

        if (onIce != null)
        {
            onIce.Mute(muted);
        }

        if (onMud != null)
        {
            onMud.Mute(muted);
        }

        float kartSpeed = 0;
        float kartSpeedGears = 0;
        float kartSoundDrifting = 0;
        float kartSoundOffroad = 0;
        float kartSoundOnWater = 0;
        float kartSoundOnLava = 0, kartSoundOnIce = 0, kartSoundOnMud = 0;

        int endCurrGear = 1;

        if (kartBehavior != null)
        {
            kartSpeed = kartBehavior.GetKartSoundSpeedAbsolute();
            // Also reports the current gear through endCurrGear; with no kart behaviour it stays
            // 1, so no blow-off fires.
            kartSpeedGears = kartBehavior.GetKartSoundSpeedGears(deltaTime, out endCurrGear);
            kartSoundDrifting = kartBehavior.GetKartSoundDrifting();
            kartSoundOffroad = kartBehavior.GetKartSoundOffroad();
            kartSoundOnWater = kartBehavior.GetKartSoundOnWater();
            kartSoundOnLava = kartBehavior.GetKartSoundOnLava();
            kartSoundOnIce = kartBehavior.GetKartSoundOnIce();
            kartSoundOnMud = kartBehavior.GetKartSoundOnMud();
        }
        else
        {
            kartSpeed = testCarSpeed;
            kartSpeedGears = testCarSpeed;
            kartSoundDrifting = testCarDrifting;
            kartSoundOffroad = testCarOffroad;
        }

        // Only a shift up fires the blow-off, for example from gear 2 to 3; shifts down and equal
        // gears just update prevGear.
        if (endCurrGear > prevGear && engineBlowoff != null)
        {
            engineBlowoff.PlayNow(1, 1, carEngineVolume * 0.75f);
        }
        prevGear = endCurrGear;

        if (engineRunning != null)
        {
            // The gear-based speed drives both pitch and volume of the running engine.
            engineRunning.UpdateLooped(kartSpeedGears, kartSpeedGears, carEngineVolume * 0.75f);
        }

        if (engineIdle != null)
        {
            // Idle fades out as speed rises from 0 to 0.05: at 0.02 the amount is 1 − 0.4 = 0.6,
            // and at 0.05 or more it is 0; pitch stays at pitchHigh.
            engineIdle.UpdateLooped(1, kartSpeed < 0.05f ? (1 - kartSpeed / 0.05f) : 0, carEngineVolume * 0.75f);
        }

        if (offroad != null)
        {
            // Offroad and drift amounts are multiplied by speed, so they go silent when the kart
            // stops; offroad 1 at speed 0.5 gives 0.5 for both pitch and volume.
            offroad.UpdateLooped(kartSoundOffroad * kartSpeed, kartSoundOffroad * kartSpeed, carOffroadVolume * 0.75f);
        }

        if (dirftFront != null)
        {
            dirftFront.UpdateLooped(kartSoundDrifting * kartSpeed, kartSoundDrifting * kartSpeed, carDriftingVolume * 0.75f);
        }

        if (dirftHear != null)
        {
            dirftHear.UpdateLooped(kartSoundDrifting * kartSpeed, kartSoundDrifting * kartSpeed, carDriftingVolume * 0.75f);
        }

        if (onWater != null)
        {
            // Surface sounds use speed only for pitch; their volume follows the surface amount
            // alone, so they still sound when the kart stands still.
            onWater.UpdateLooped(kartSoundOnWater * kartSpeed, kartSoundOnWater, carOffroadVolume * 0.75f);
        }

        if (onLava != null)
        {
            onLava.UpdateLooped(kartSoundOnLava * kartSpeed, kartSoundOnLava, carOffroadVolume * 0.75f);
        }

        if (onIce != null)
        {
            onIce.UpdateLooped(kartSoundOnIce * kartSpeed, kartSoundOnIce, carOffroadVolume * 0.75f);
        }

        if (onMud != null)
        {
            onMud.UpdateLooped(kartSoundOnMud * kartSpeed, kartSoundOnMud, carOffroadVolume * 0.75f);
        }
    }
}
