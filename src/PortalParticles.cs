/*
 * Keeps the most recently awoken instance in a static property and plays or stops its
 * ParticleSystem on request. Stopping with immidiate also clears the particles already emitted.
 */
using UnityEngine;

public class PortalParticles : MonoBehaviour {
	private ParticleSystem particles;

	internal static PortalParticles instance {
		get;private set;
	}

	protected virtual void Awake()
	{
		instance = this;
		particles = GetComponent<ParticleSystem>();
	}

	public void TogglePortalParticles(bool option, bool immidiate = false)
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
			if (immidiate)
			{
				particles.Clear();
			}
		}
	}
}
