/*
 * Fixed volume multipliers for the sound code; ManagerMusic applies the two song values to its
 * sources.
 */
using UnityEngine;

public class SoundsEqualization
{
    //-----------------------------------------------------------------------------
    // Public Constant Fields
    //-----------------------------------------------------------------------------

    public const float m_voicesVolume = 0.5f;
    public const float m_engineVolume = 0.75f;
    public const float m_songMainMenuVolume = 0.5f;
    public const float m_songGameplayVolume = 0.5f;
}
