/*
 * Keeps the story-race AI karts close to the player. Init hands over the AI karts of the race (and
 * the debug difficulty, when one is set); while the race is Playing, each fixed step gives every
 * AI kart a speed factor from how far it is from the player: karts ahead of the player are slowed
 * and karts behind are sped up, by more the nearer they are to m_maxDistanceFromPlayer. In debug
 * AI mode (m_debugAIMode) an AI kart drives in the player's place and is followed by the camera.
 */
using UnityEngine;

public class AIDifficultyManager : MonoBehaviour
{
	private const float AHEAD_OF_PLAYER_SLOWDOWN = 0.2f;
	private const float BEHIND_PLAYER_SPEEDUP = 0.15f;

	private static AIDifficultyManager s_instance;

	public bool m_debugAIMode = false;

	/// <summary>
	/// A difficulty (0..100) given to every AI kart at Init; a negative value keeps the karts' own.
	/// </summary>
	public int m_overrideDifficultyValue = -1;

	/// <summary>
	/// Distance (world units) from the player at which the speed correction is full.
	/// </summary>
	public float m_maxDistanceFromPlayer = 50f;

	private KartBehaviourAI[] m_karts = new KartBehaviourAI[0];

	/// <summary>
	/// The manager of the scene; one is made (and kept across scenes) when the scene has none.
	/// </summary>
	internal static AIDifficultyManager instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<AIDifficultyManager>();
			}
			if (s_instance == null)
			{
				GameObject go = new GameObject("AIDifficultyManager");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<AIDifficultyManager>();
			}
			return s_instance;
		}
	}

	internal static bool IsDebugAIMode()
	{
		return s_instance != null && s_instance.m_debugAIMode;
	}

	void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}
	}

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	internal void Init(KartBehaviourAI[] karts)
	{
		m_karts = karts ?? new KartBehaviourAI[0];

		for (int i = 0; i < m_karts.Length; i++)
		{
			if (m_karts[i] == null)
			{
				continue;
			}

			if (m_overrideDifficultyValue >= 0)
			{
				m_karts[i].SetDifficulty(m_overrideDifficultyValue);
			}
			m_karts[i].SetSpeedDifficultyFactor(0f);
		}
	}

	void FixedUpdate()
	{
		if (m_karts.Length == 0 || GameModeBase.GameModeStatus != GameModeState.Playing)
		{
			return;
		}

		KartBehaviour player = KartBehaviour.instance;
		if (player == null || player.entity == null)
		{
			return;
		}

		for (int i = 0; i < m_karts.Length; i++)
		{
			KartBehaviourAI ai = m_karts[i];
			if (ai == null || ai == player || ai.entity == null || ai.kartPhysics == null)
			{
				continue;
			}

			if (ai.entity.hasFinished)
			{
				ai.SetSpeedDifficultyFactor(0f);
				continue;
			}

			ai.SetSpeedDifficultyFactor(SpeedFactor(ai, player));
		}
	}

	/// <summary>
	/// Full slowdown at m_maxDistanceFromPlayer ahead (none when the kart keeps in front on purpose),
	/// full speed-up at that distance behind, in proportion in between.
	/// </summary>
	private float SpeedFactor(KartBehaviourAI ai, KartBehaviour player)
	{
		float distance = Vector3.Distance(ai.transform.position, player.transform.position);
		float amount = m_maxDistanceFromPlayer > 0f ? Mathf.Clamp01(distance / m_maxDistanceFromPlayer) : 1f;

		bool isAhead = ai.entity.totalProgress > player.entity.totalProgress;
		if (isAhead)
		{
			return ai.m_alwaysInFront ? 0f : -AHEAD_OF_PLAYER_SLOWDOWN * amount;
		}

		return BEHIND_PLAYER_SPEEDUP * amount;
	}
}
