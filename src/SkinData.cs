/*
 * Per-skin presentation settings kept as serialized fields: identity and icon, ground, track and
 * sky textures, background, music, tire particle scales, ambient colours, fog and wheel bump noise
 * values.
 */
using UnityEngine;

class SkinData : KartMonoBehaviour
{
    public int                  id;
    public bool                 editorOnly;
    public string               title;
    public Texture2D            icon;
    public Material             ground;
    public Texture              track;
    public Texture              skybox;
    public GameObject           background;
    public AudioClip            song;
    public FXScale              kartOffRoadParticles;   // tire offroad effects
    public FXScale              kartSmokeParticles;     // tire smoke effects
    public AmbientLight         ambientLight;
    public FogSettings          fogSettings;

    public float                wheelBumpNoiseIn = 10.0f;
    public float                wheelBumpNoiseOut = 0.0075f;
    public float                wheelBumpNoiseOutOffroad = 0.05f;
}

/// <summary>
/// Serializable so its sky, equator and ground colours are stored inline with the SkinData that
/// holds them.
/// </summary>
[System.Serializable]
public class AmbientLight
{
    public Color skyColor;
    public Color equatorColor;
    public Color groundColor;
}
