/*
 * The confetti shown when the player finishes a race among the winners. The most recently awoken
 * instance is kept in a static property; ToggleConfeti plays or stops its ParticleSystem.
 */
using UnityEngine;

public class ConfetiParticles : MonoBehaviour
{
	private ParticleSystem particles;

	internal static ConfetiParticles instance
	{
		get; private set;
	}

	void Awake()
	{
		instance = this;
		particles = GetComponentInChildren<ParticleSystem>();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void ToggleConfeti(bool option)
	{
		if (particles == null)
		{
			Debug.Log("Could not find confeti particles!");
			return;
		}

		if (option)
		{
			particles.Play();
		}
		else if (particles.isPlaying)
		{
			particles.Stop();
		}
	}
}
