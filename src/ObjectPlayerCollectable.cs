/*
 * Fuel or boost pickup. The collider relay's trigger event calls TriggerEnter, which gives a
 * touching kart fuel or boost according to the object's type, then plays the child particles and,
 * for the player, the collect sound.
 */
using UnityEngine;
using GameDataEditor;

class ObjectPlayerCollectable : ObjectBase
{
	[Header("StarBehaviour")]
	public CollisionEventsToEvents collider;

	public string collectSound = string.Empty;

	protected override void Awake ()
	{
		base.Awake ();

		collider.OnTriggerEnterEvent += TriggerEnter;
	}

	void TriggerEnter(GameObject thisGo, Collider other)
	{
		if (other.tag == TagManager.Kart)
		{
			KartBehaviour kart = other.transform.GetComponentInParent<KartBehaviour>();

			// Per-kart lock: after a collect, the same kart cannot collect again for 0.25 seconds,
			// so several quick triggers count only once.
			if (Time.fixedTime < kart.collectLockedUntil)
			{
				return;
			}

			//lock kart collect for 0.25 secs
			kart.collectLockedUntil = Time.fixedTime + .25f;

			//add fuel or boost
			switch (type) {
			case ObjectType.Fuel1:
				kart.AddFuel();
				break;
			case ObjectType.Boost1:
				kart.AddBoost();
				break;
			}

			// Particles play for any kart; the sound plays only for the player and only while the
			// game is playing.
			Collect (kart.behaviourType == KartBehaviourType.Player);
		}
	}

    void Collect(bool isPlayer)
    {
		ParticleSystem[] particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particleSystems.Length; i++)
			particleSystems[i].Play ();

		if (isPlayer && collectSound.Length > 0 && GameModeBase.GameModeStatus == GameModeState.Playing)
		{
			ManagerSounds.Play(collectSound, 0, 1.0f, 0, 1, -1, string.Empty);
		}
    }

	/// <summary>
	/// Replays the child particle systems, the same way Collect does.
	/// </summary>
	void Respawn()
	{
		ParticleSystem[] particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particleSystems.Length; i++)
			particleSystems[i].Play ();
	}
}
