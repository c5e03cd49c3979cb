/*
 * Animates a logo's scale, roll and particle systems from the speed of a linked
 * MultiTweenMasterControl. Start plays the engine sound and runs the controller once without
 * looping. Each Update then advances a private phase over the controller's m_time and maps
 * m_control.m_speed from m_inputValues onto each output range, so higher speed gives a larger,
 * noisier wobble and shorter particle bursts. Stop halts the sound and hands speed 1 back to the
 * controller's tweens before deactivating it.
 */
using UnityEngine;

public class LogoStart : MonoBehaviour
{
    public MultiTweenMasterControl m_control;
    public float m_noise, m_status;
    public Vector2
        m_inputValues = new Vector2(0, 14),
        m_scale = new Vector2(1, 1.1f),
        m_scaleNoise = new Vector2(0, 0.05f),
        m_angleAmplitude = new Vector2(0f, 2.8125f),
        m_frequency = new Vector2(32, 256),
        m_particlesDuration = new Vector2(1f, 1f / 14f),
        m_particlesDampen = new Vector2(0.5f, 0.1f);
    public ParticleSystem[] m_particles;
    public UIDragDropItem m_dragDropItem;

    public static float 
        Sample(Vector2 input, Vector2 output, float value) {
            return Mathf.LerpUnclamped(output.x, output.y, Mathf.InverseLerp(input.x, input.y, value));
        }

    public static float 
        SampleSq(Vector2 input, Vector2 output, float value) {
            float sq = Mathf.InverseLerp(input.x, input.y, value);
            return Mathf.LerpUnclamped(output.x, output.y, sq * sq);
        }

    /// <summary>
    /// Eases out, where SampleSq eases in: at speed 7 the fraction is 0.5, which becomes 1 - 0.25 =
    /// 0.75, so m_scale (1, 1.1) gives 1.075. The fraction itself is clamped by InverseLerp.
    /// </summary>
    public static float
        SampleInvSq(Vector2 input, Vector2 output, float value) {
            float sq = 1 - Mathf.InverseLerp(input.x, input.y, value);
            return Mathf.LerpUnclamped(output.x, output.y, 1 - (sq * sq));
        }

    public void Interpolate() {
        // The wrapped phase becomes the x coordinate of Perlin noise, multiplied by a frequency
        // that rises with speed (144 at speed 7), so faster speed walks through the noise faster.
        m_status = MultiTween.Wrap01(m_status + Time.deltaTime / m_control.m_time);
        m_noise = Mathf.PerlinNoise(m_status * LogoStart.Sample(m_inputValues, m_frequency, m_control.m_speed), 0.5f);
        //scale
        float scale = LogoStart.SampleInvSq(m_inputValues, m_scale, m_control.m_speed);
        scale += LogoStart.SampleSq(m_inputValues, m_scaleNoise, m_control.m_speed) * m_noise;
        transform.localScale = new Vector3(scale, scale, scale);
        //rotation
        float angle = (m_noise - 0.5f) * LogoStart.Sample(m_inputValues, m_angleAmplitude, m_control.m_speed);
        transform.localEulerAngles = new Vector3(0,0,angle);
        //particles
        if (m_particles != null && m_particles.Length > 0) {
            foreach (ParticleSystem part in m_particles) {
                // Each system is paused before its modules change and is played again afterwards,
                // since Unity does not allow changing main.duration while a system is playing.
                part.Pause();
                ParticleSystem.LimitVelocityOverLifetimeModule lim = part.limitVelocityOverLifetime;
                lim.dampen = LogoStart.SampleSq(m_inputValues, m_particlesDampen, m_control.m_speed);
                ParticleSystem.MainModule main = part.main;
                main.duration = LogoStart.SampleInvSq(m_inputValues, m_particlesDuration, m_control.m_speed);
                part.Play();
            }
        }
    }

    [ContextMenu("Play")]
    public void Play() {
        m_status = 0f;
        ManagerSounds.Play("Logo engine", 0f, 1f, 0f, 1f, -1, "Logo_engine");
        m_control.Play(false);
    }

    public void Start() {
        this.Play();
    }

    public void Stop() {
        ManagerSounds.Stop("Logo_engine");
        m_status = 0f;
        // Assigned through the property before m_active is cleared, because SetSpeed pushes the
        // value to the child tweens only while the controller is active.
        m_control.speed = 1f;
        m_control.m_status = 0;
        m_control.m_active = false;
    }

    public void Update() {
        Interpolate();
    }
}
