/*
 * Plays the player kart's voice lines through ManagerSounds as 3D sounds, keyed by kart name and
 * line. SetKartName must run first, because it picks the voice set and allocates the per-line
 * cooldown and count arrays that Speak reads. Speak refuses non-player karts, immediate lines
 * while another line plays, and lines still cooling down. Each successful line lengthens its own
 * cooldown. The jump line plays once per airtime until ClearJump re-arms it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KartVoices : MonoBehaviour
{
    public enum Line
    {
        BadStart,
        BecomeFirst,
        Crash,
        Defeat,
        Jump,
        LoseFirstPos,
        Overtake,
        Ready,
        Set,
        Go,
        Respawn,
        Start,
        Turbo,
        Victory
    }

    /// <summary>
    /// Karts listed here use the CarAdventure voice set instead of their own; only the keys are
    /// read.
    /// </summary>
    private static Dictionary<string, int> m_unreplaceableKarts = new Dictionary<string, int>
    {
        {
            "CarArcher",
            1
        },
        {
            "CarBomber",
            1
        },
        {
            "CarDiving",
            1
        },
        {
            "CarDragon",
            1
        },
        {
            "CarElectric",
            1
        },
        {
            "CarDino",
            1
        },
        {
            "CarFire",
            1
        },
        {
            "CarFlying",
            1
        },
        {
            "CarSnow",
            1
        },
        {
            "CarUnicorn",
            1
        },
        {
            "CarNinja",
            1
        }
    };

    private string m_kartName;

    private bool m_isPlayer;

    private bool playedJumpSound;

    /// <summary>
    /// Number of lines playing now: raised on a successful play and lowered by each sound's
    /// completion callback.
    /// </summary>
    private int m_isSpeaking;

    /// <summary>
    /// Chosen once and then reused, so Ready, Set and Go share one variation index.
    /// </summary>
    private int m_readySetGoVariation = -1;

    private float[] m_lineTimeStamps;

    private int[] m_lineCount;

    public void SetKartName(string name, bool isPlayer)
    {
        if (m_unreplaceableKarts.ContainsKey(name))
        {
            m_kartName = "CarAdventure";
        }
        else
        {
            m_kartName = name;
        }
        m_isPlayer = isPlayer;
        // One slot per Line value, indexed by the enum's integer value.
        m_lineTimeStamps = new float[Enum.GetNames(typeof(KartVoices.Line)).Length];
        m_lineCount = new int[Enum.GetNames(typeof(KartVoices.Line)).Length];
    }

    internal void PlayJump(float distanteToTrack)
    {
        if (distanteToTrack >= 0.5f && !playedJumpSound)
        {
            playedJumpSound = true;
            Speak(KartVoices.Line.Jump, 0f);
        }
    }

    internal void ClearJump()
    {
        playedJumpSound = false;
    }

    public bool Speak(KartVoices.Line line, float delay = 0f)
    {
        if (!m_isPlayer)
        {
            return false;
        }
        // A delayed line may overlap one in progress; only immediate lines are dropped.
        if (m_isSpeaking > 0 && delay == 0f)
        {
            return false;
        }
        if (Time.fixedUnscaledTime < this.m_lineTimeStamps[(int)line])
        {
            return false;
        }
        int audioVariation = -1;
        // The sound key is the voice set name, a space and the line name.
        string text = this.m_kartName + " " + line.ToString();
        if (line == KartVoices.Line.Ready || line == KartVoices.Line.Set || line == KartVoices.Line.Go)
        {
            if (this.m_readySetGoVariation == -1)
            {
                int audioVariationCount = ManagerSounds.GetAudioVariationCount(text);
                this.m_readySetGoVariation = ManagerSounds.m_random.Next(0, audioVariationCount);
            }
            audioVariation = this.m_readySetGoVariation;
        }
        if (ManagerSounds.Play3D(base.transform, 10f, text, delay, 0.5f, 1f, audioVariation, string.Empty, delegate 
        {
            this.m_isSpeaking--;
        }))
        {
            this.m_isSpeaking++;
            // Each play adds 2 s to this line's cooldown, up to 5 plays: after the third Jump it
            // is blocked for 6 s, and from the fifth play on for 10 s of unscaled time.
            this.m_lineCount[(int)line] = Mathf.Min(this.m_lineCount[(int)line] + 1, 5);
            this.m_lineTimeStamps[(int)line] = Time.fixedUnscaledTime + 2f * (float)this.m_lineCount[(int)line];
            return true;
        }
        return false;
    }
}
