/*
 * Plain data only; nothing here applies or checks these fog values.
 */
using UnityEngine;

/// <summary>
/// Lets Unity serialize instances stored as component fields.
/// </summary>
[System.Serializable]
public class FogSettings
{
    public Color color;
    public float start;
    public float end;
}
