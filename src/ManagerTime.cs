/*
 * Each frame, stores the real time since the previous frame, capped at 0.05 s for GetRealTime, so
 * frames 0.2 s apart report 0.05. It also advances the profile's timers by the scaled frame time.
 */
using UnityEngine;

public class ManagerTime : MonoBehaviour
{
	private static float m_realtime = 1f;

	private float m_lastRealtime = 1f;

	private void Update()
	{
		float realDelta = 0f;
		if (m_lastRealtime > 0f)
		{
			realDelta = Time.realtimeSinceStartup - m_lastRealtime;
		}
		m_lastRealtime = Time.realtimeSinceStartup;
		m_realtime = Mathf.Min(realDelta, 0.05f);
		PlayerProfile.gameData.RefreshTimers(Time.deltaTime);
	}

	public static float GetRealTime()
	{
		return m_realtime;
	}
}
