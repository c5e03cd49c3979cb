// Base of a kart's stats (catalogue entries, the player's builds, ghosts): which parts and colour it has, and the totals of their stats.
using System;
using UnityEngine;

[Serializable]
public class KartStatsBase
{
	// Totals of the parts, counted again when GetFullStats is asked to refresh.
	[NonSerialized]
	private KartPartStats m_fullStats;

	public virtual KartPartStats GetCockpit()
	{
		return null;
	}

	public virtual KartPartStats GetFront()
	{
		return null;
	}

	public virtual KartPartStats GetRear()
	{
		return null;
	}

	public virtual KartPartStats GetFrontWheel()
	{
		return null;
	}

	public virtual KartPartStats GetRearWheel()
	{
		return null;
	}

	public virtual KartPartStats GetSpoiler()
	{
		return null;
	}

	public virtual KartColor GetColor()
	{
		return null;
	}

	private KartPartStats[] GetParts()
	{
		return new KartPartStats[]
		{
			GetCockpit(),
			GetFront(),
			GetRear(),
			GetFrontWheel(),
			GetRearWheel(),
			GetSpoiler()
		};
	}

	/// <summary>
	/// The kart's stats: each stat summed over its parts (missing parts add nothing). With refresh
	/// false the last sum is answered, if there is one.
	/// </summary>
	public KartPartStats GetFullStats(bool refresh)
	{
		if (!refresh && m_fullStats != null)
		{
			return m_fullStats;
		}

		KartPartStats full = new KartPartStats();

		foreach (KartPartStats part in GetParts())
		{
			if (part == null)
			{
				continue;
			}
			full.speed += part.speed;
			full.acceleration += part.acceleration;
			full.handling += part.handling;
			full.drifting += part.drifting;
			full.boost += part.boost;
			full.offroad += part.offroad;
			full.weight += part.weight;
		}

		m_fullStats = full;
		return full;
	}

	/// <summary>
	/// Points of one special ability: the special points of every part that carries it.
	/// </summary>
	public int GetSpecialPoints(KartSpecialType type)
	{
		int points = 0;
		foreach (KartPartStats part in GetParts())
		{
			if (part != null && part.GetSpecialType() == type)
			{
				points += part.specialPoints;
			}
		}
		return points;
	}
}
