/*
 * Ranks karts in a race and tracks lap and checkpoint progress through static shared state.
 * UpdateKartsPlaces refreshes the progress of karts that are not respawning, sorts the cached
 * array with PlaceComparer and hands out places 1 to n in that order. OnKartReachCheckpoint
 * separately moves a kart through a three-step checkpoint cycle and adds a lap on a new highest
 * hit of checkpoint 0. Clear drops the cached arrays so the next update rebuilds them.
 */
using UnityEngine;

static class PlacementsController
{
    internal static KartBehaviour[] karts;
    internal static string[] placements;
    private const int CHECKPOINT_TOTAL = 3;

    internal static void Clear()
    {
        karts = null;
        placements = null;
    }

    internal static void UpdateKartsPlaces(KartBehaviour[] p_karts)
    {
        // The cache is rebuilt only when it is missing or the kart count changes; otherwise the
        // previous array, still in last call's sorted order, is reused and p_karts is ignored.
        if (karts == null || karts.Length != p_karts.Length)
        {
            karts = new KartBehaviour[p_karts.Length];
            for (int i = 0; i < p_karts.Length; i++)
            {
                karts[i] = p_karts[i];
            }
        }

        foreach (var kart in karts)
        {
            UpdateKartProgress(kart);
        }

        SortKarts();

        for (int i = 0; i < karts.Length; i++)
        {
            karts[i].SetPlace(i + 1);
        }
    }

    private static void UpdateKartProgress(KartBehaviour kart)
    {
        // Respawning karts keep their last progress values, so they are ranked where they were.
        if (kart.replacement.isRespawning)
        {
            return;
        }
        WaypointSegment waypoint = kart.trackable.m_currWaypointSegment;

        float progress = ProgressInTrack(kart.trackable.m_currWaypointSegment, kart.frontPosition);

        kart.entity.progress = progress;

        if (GameModeBase.Instance.LapsTotal == 0)
        {
            kart.entity.SetTotalProgress(progress);
        }
        else
        {
            int validCheckpoint = kart.entity.validCheckpoint;
            int lap = kart.entity.lap;
            // When validCheckpoint is a multiple of three and the next waypoint's distance is 999,
            // lap is lowered by one for this calculation only; the stored lap is unchanged.
            if (validCheckpoint % CHECKPOINT_TOTAL == 0 && waypoint.next.distance == 999f)
            {
                lap--;
            }
            // Max keeps the divisor at least 1. Example: lap 2, progress 0.5 and three laps give
            // (2 + 0.5 - 1) / 3 = 0.5.
            int lap_total = Mathf.Max(1, GameModeBase.Instance.LapsTotal);
            kart.entity.SetTotalProgress((lap + progress - 1) / lap_total);
        }
    }

    private static float ProgressInTrack(WaypointSegment segment, Vector3 position)
    {
        Vector3 nearestPoint = Vector3Utils.NearestPointOnFiniteLine(segment.previous, segment.next, position);
        float segmentsize = Vector3.Distance(segment.previous, segment.next);
        float currentDistance = Vector3.Distance(nearestPoint, segment.next);
        Debug.DrawLine(position, nearestPoint, Color.green);
        var waypointDistance = segment.next.distance;

        // At a fork one or two points behind, the target distance drops to the smallest among all
        // branches leaving that fork, so each branch is scored from the same value.
        if (segment.previous.next.Count > 1)
        {
            foreach (WaypointEntity waypoint in segment.previous.next)
            {
                if (waypointDistance > waypoint.distance)
                {
                    waypointDistance = waypoint.distance;
                }
            }
        }
        else if (segment.prevPrevious.next.Count > 1)
        {
            foreach (WaypointEntity waypoint in segment.prevPrevious.next)
            {
                if (waypointDistance > waypoint.distance)
                {
                    waypointDistance = waypoint.distance;
                }
            }
        }

        // Division binds first, so only the remaining fraction of the segment is subtracted: next
        // distance 10, segment length 4 and 1 unit to go give 9.75. InverseLerp then maps
        // StartDistance() to 999 onto 0 to 1, clamped.
        return Mathf.InverseLerp(TrackBehaviour.StartDistance(), 999f, waypointDistance - currentDistance / segmentsize);
    }

    internal static void OnKartReachCheckpoint(KartBehaviour kart, int checkpointValue)
    {
        if (!kart.isRacing || !GameModeBase.Instance.Track.IsCircuit || !ValidKartCheckpointHit(kart))
        {
            return;
        }

        

        // A repeat hit on the checkpoint the kart already holds is ignored. Only the checkpoint
        // one step ahead in the cycle increments realCheckpoint; any other checkpoint steps it
        // back by one.
        int realLap = MathUtils.ModInt(kart.entity.realCheckpoint, 3);
        

        if (realLap == checkpointValue % CHECKPOINT_TOTAL)
        {
            return;
        }
        if (realLap == MathUtils.ModInt(checkpointValue - 1, CHECKPOINT_TOTAL))
        {
            kart.entity.realCheckpoint++;
        }
        else
        {
            kart.entity.realCheckpoint--;
            Debug.LogError("Invalid checkpoint! " + kart.name);
        }

        // validCheckpoint keeps the highest count reached, so after backing up and driving forward
        // again a lap is counted only once, on a new highest hit of checkpoint 0.
        if (kart.entity.realCheckpoint > kart.entity.validCheckpoint)
        {
            kart.entity.validCheckpoint = kart.entity.realCheckpoint;

            if (checkpointValue == 0)
            {
                SetLapForKart(kart);
            }
        }
    }

    private static bool ValidKartCheckpointHit(KartBehaviour kart)
    {
        // A dot product below 0.9 means the kart's up axis is tilted more than about 26 degrees
        // from world up. Ground must also lie within 10 units along the kart's own down axis,
        // measured from half a unit above it.
        if (Vector3.Dot(kart.transform.up, Vector3.up) < 0.9f)
        {
            Debug.LogError("Kart in wrong rotation hit checkpoint" + Vector3.Dot(kart.transform.up, Vector3.up));
            return false;
        }

        RaycastHit hit;
        if (!OnWheelsPhysics.Raycast(kart.transform.position + kart.transform.up * 0.5f, kart.transform.up * -1f, out hit, 10f, LayerManager.NoObjectReceableMask))
        {
            Debug.LogError("No hit?!");
            return false;
        }

        return true;
    }

    internal static void SetLapForKart(KartBehaviour kart)
    {
        kart.SetLap(kart.entity.lap + 1, GameModeBase.Instance.LapsTotal + 1);

        GameModeBase.Instance.OnKartLap(kart);
    }

    private static bool ValidProgressByCheckpoint(KartBehaviour kart, WaypointSegment segment)
    {
        // Non-player karts and karts at checkpoint 0 pass. A negative realCheckpoint gives a
        // negative remainder in C#, matches no case and also passes.
        if (kart.entity.realCheckpoint == 0 || kart.behaviourType != KartBehaviourType.Player)
            return true;

        switch (kart.entity.realCheckpoint % CHECKPOINT_TOTAL)
        {
            // Each case respawns the kart and rejects it when the waypoint checked for that phase
            // (next, previous or the one after next) is flagged isLap.
            case 0:
                if (segment.next != null && segment.next.isLap)
                {
                    kart.replacement.StartOut();
                    Debug.Log("RESPAWN: kart got checkpoint in got back!");
                    return false;
                }
                break;
            case 1:
                if (segment.previous != null && segment.previous.isLap)
                {
                    kart.replacement.StartOut();
                    Debug.Log("RESPAWN: kart got checkpoint in got back!");
                    return false;
                }
                break;
            case 2:
                if (segment.nextNext != null && segment.nextNext.isLap)
                {
                    kart.replacement.StartOut();
                    Debug.Log("RESPAWN: kart got checkpoint in got back!");
                    return false;
                }
                break;
        }
        return true;
    }

    static private KartBehaviour sortkartAux;
    private static void SortKarts()
    {
        // Each position i ends up holding the best remaining kart by PlaceComparer; karts that
        // compare equal may change order.
        if (karts.Length <= 1) return;
        for (int i = 0; i < karts.Length - 1; i++)
        {
            for (int j = i + 1; j < karts.Length; j++)
            {
                if (PlaceComparer(karts[j], karts[i]) < 0)
                {
                    sortkartAux = karts[i];
                    karts[i] = karts[j];
                    karts[j] = sortkartAux;
                }
            }
        }
    }

    internal static int PlaceComparer(KartBehaviour a, KartBehaviour b)
    {
        // Finished karts come first, ordered by stored place; then higher lap, higher
        // totalProgress and larger world z. Negating CompareTo puts the higher value first: lap 3
        // against lap 2 returns -1, so a ranks ahead.
        if( a.entity.hasFinished && b.entity.hasFinished)
            return a.entity.place.CompareTo(b.entity.place);
        if( a.entity.hasFinished )
            return -1;
        if (b.entity.hasFinished)
            return 1;

        int compareResult;
        // Compara lap
        compareResult = -a.entity.lap.CompareTo(b.entity.lap);
        // Se içual parte para o proximo
        if (compareResult != 0)
            return compareResult;

        // Compara Progress
        compareResult = -a.entity.totalProgress.CompareTo(b.entity.totalProgress);
        if (compareResult != 0)
            return compareResult;

        Vector3 aPos = a.transform.position;
        // se for zero caso ele seja o primeiro checar o desempate por posição no track
        return -aPos.z.CompareTo(b.transform.position.z);
    }
}
