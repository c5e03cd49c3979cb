/*
 * Input-blocking screen opened and closed through ScreenManager, either on demand or for a timed
 * span that ends with an optional callback. LateUpdate counts the timed span down in real time.
 */
using UnityEngine;

public class ScreenBlockInput : ScreenBase
{
    public static ScreenBlockInput instance
    {
        get;
        private set;
    }

    private BlockInputExit m_onBlockInputExit = null;

    private float m_timeToExit = -1f;
    private float m_lastRealtime = 1f;

    public override void InitScreen()
    {
        instance = this;
    }

    public void SetupBlockInput(bool vis)
    {
        // The show counter prevents a second open when the screen is already shown and an extra
        // close when it is already hidden.
        if (vis && m_uiWindow.m_currShowCounter == 0)
        {
            ScreenManager.OpenScreen(typeof(ScreenBlockInput), true);
        }
        else if (!vis && m_uiWindow.m_currShowCounter > 0)
        {
            ScreenManager.CloseScreen(typeof(ScreenBlockInput), true);
        }
    }

    public void SetupBlockInput(float exitTime, BlockInputExit onBlockInputExit)
    {
        m_onBlockInputExit = onBlockInputExit;

        ScreenManager.OpenScreen(typeof(ScreenBlockInput), true);
        m_timeToExit = exitTime;
    }

    private void LateUpdate()
    {
        float dt = 0;
        if (m_lastRealtime > 0)
        {
            dt = Time.realtimeSinceStartup - m_lastRealtime;
        }
        m_lastRealtime = Time.realtimeSinceStartup;

        // A negative m_timeToExit means no countdown; each frame removes at most 0.05 s, so a 1 s
        // hitch only takes 0.05 s off.
        if (m_timeToExit >= 0)
        {
            m_timeToExit -= Mathf.Min(dt, 0.05f); // not taking into account the deltatime peaks (due to other threads)

            // m_timeToExit stays negative afterwards, so the close and the callback run once per
            // timed SetupBlockInput call.
            if (m_timeToExit < 0)
            {
                ScreenManager.CloseScreen(typeof(ScreenBlockInput), true);

                if (m_onBlockInputExit != null)
                {
                    m_onBlockInputExit();
                }
            }
        }
    }
}
