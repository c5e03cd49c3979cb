/*
 * The item a kart holds after driving through an item box, as a component under the kart. Use()
 * fires it: a boost speeds the holder up, a missile hits the nearest kart in front, a ray hits the
 * first kart straight ahead hard, an explosion shakes every kart close by. Each use spends one
 * charge; with no charge left the launcher removes itself, so the kart can take a new item.
 */
using System.Collections.Generic;
using UnityEngine;

public class LauncherBase : MonoBehaviour
{
	private const float MISSILE_RANGE = 60f;
	private const float RAY_RANGE = 40f;
	private const float RAY_MIN_DOT = 0.95f;
	private const float EXPLOSION_RADIUS = 8f;

	public int charges = 1;

	protected KartBehaviour m_owner;
	protected ItemsEnum m_item;

	internal static LauncherBase CreateLauncher(KartBehaviour owner, ItemsEnum item)
	{
		GameObject go = new GameObject("Launcher_" + item);
		LauncherBase launcher = go.AddComponent<LauncherBase>();
		launcher.m_owner = owner;
		launcher.m_item = item;
		launcher.charges = 1;
		return launcher;
	}

	internal bool CanUse()
	{
		return charges > 0 && m_owner != null && m_owner.isRacing && m_item != ItemsEnum.none;
	}

	internal void Use()
	{
		if (!CanUse())
		{
			return;
		}

		switch (m_item)
		{
			case ItemsEnum.boost:
				m_owner.AddBoost();
				break;
			case ItemsEnum.missile:
				HitKart(FindTarget(MISSILE_RANGE, 0f), EnemyHitForce.Medium);
				break;
			case ItemsEnum.ray:
				HitKart(FindTarget(RAY_RANGE, RAY_MIN_DOT), EnemyHitForce.Hard);
				break;
			case ItemsEnum.explosion:
				foreach (KartBehaviour kart in OtherKarts())
				{
					if ((kart.transform.position - m_owner.transform.position).sqrMagnitude <= EXPLOSION_RADIUS * EXPLOSION_RADIUS)
					{
						HitKart(kart, EnemyHitForce.Light);
					}
				}
				break;
		}

		charges--;
		if (charges <= 0)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The nearest other kart within range whose direction from the holder makes more than minDot
	/// with the holder's forward (0: anywhere in front).
	/// </summary>
	private KartBehaviour FindTarget(float range, float minDot)
	{
		KartBehaviour best = null;
		float bestDist = range * range;
		Vector3 origin = m_owner.transform.position;
		Vector3 forward = m_owner.transform.forward;

		foreach (KartBehaviour kart in OtherKarts())
		{
			Vector3 toKart = kart.transform.position - origin;
			float sqrDist = toKart.sqrMagnitude;
			if (sqrDist > bestDist || sqrDist < 0.0001f)
			{
				continue;
			}
			if (Vector3.Dot(forward, toKart.normalized) <= minDot)
			{
				continue;
			}
			best = kart;
			bestDist = sqrDist;
		}
		return best;
	}

	private void HitKart(KartBehaviour kart, EnemyHitForce force)
	{
		if (kart != null && kart.kartPhysics != null)
		{
			kart.EnemyHit(force);
		}
	}

	/// <summary>
	/// The racing karts other than the holder; ghosts cannot be hit.
	/// </summary>
	private List<KartBehaviour> OtherKarts()
	{
		KartBehaviour[] karts = GameModeBase.Instance != null && GameModeBase.Instance.KartsPlaying != null
			? GameModeBase.Instance.KartsPlaying
			: FindObjectsOfType<KartBehaviour>();

		List<KartBehaviour> result = new List<KartBehaviour>();
		foreach (KartBehaviour kart in karts)
		{
			if (kart != null && kart != m_owner && kart.behaviourType != KartBehaviourType.Ghost)
			{
				result.Add(kart);
			}
		}
		return result;
	}
}
