/*
 * Casts downward from an object against raceable layers to find the surface under it. Both methods
 * fill a shared four-entry hit buffer and sort it nearest first, so only the first four hits are
 * considered. The static buffer and helper fields are overwritten by every call.
 */
using UnityEngine;

internal static class TrackPartUtils
{
    private static RaycastHit[] m_hits = new RaycastHit[4];

    //raycast auxiliary fakeVars and bools
    private static RaycastHit m_raceableObjHit = new RaycastHit();
    private static RaycastHit m_trackGroundHit = new RaycastHit();

    private static bool m_isRaceableObjHit;
    private static bool m_isTrackGroundHit;
    private static bool m_containsRaceableObj;

    /// <summary>
    /// Returns false with a zero normal when nothing is hit; otherwise it returns the normal of the
    /// nearest hit.
    /// </summary>
    internal static bool FindTrackNormal(Transform objTransform, float range, out Vector3 normal)
    {
        normal = Vector3.zero;

        int count = OnWheelsPhysics.RaycastNonAlloc(objTransform.position, -objTransform.up, m_hits, range, LayerManager.RaceableMask);
        if (count == 0)
        {
            return false;
        }
        SortHits(m_hits, count);

        normal = m_hits[0].normal;
        return true;
    }

    /// <summary>
    /// Without verifyRaceableObj, the first raceable object within raceableObjRange or the first
    /// Track hit, nearest first, is returned at once. With it, the first raceable object within
    /// range is remembered. Each Track hit, or any other hit at or after the first raceable object,
    /// becomes the ground hit, and the last such hit wins. The raceable object is then chosen over
    /// the ground when their normals are within 60 degrees, meaning a dot above 0.5.
    /// </summary>
    internal static void TrackNormalWithDistance(ref RacePhysicCastResult result, Transform objTransform, float range, float raceableObjRange, bool verifyRaceableObj)
    {
        int count = OnWheelsPhysics.RaycastNonAlloc(objTransform.position, -objTransform.up, m_hits, range, LayerManager.RaceableMask);

        // These static flags outlive each call, so they are reset every time.
        m_containsRaceableObj = m_isTrackGroundHit = m_isRaceableObjHit = false;
        if (count == 0)
        {
            result.NoResult();
            return;
        }

        SortHits(m_hits, count);

        for (int i = 0; i < count; i++)
        {
            RaycastHit hit = m_hits[i];

            //RaceableObjectVerification   
            if (!m_isRaceableObjHit && hit.collider.gameObject.layer == LayerManager.RaceableObject)
            {
                m_containsRaceableObj = true;
                if (hit.distance <= raceableObjRange)
                {
                    if (!verifyRaceableObj)
                    {
                        result.SetResult(hit, m_containsRaceableObj);
                        return;
                    }
                    else
                    {
                        m_raceableObjHit = hit;
                        m_isRaceableObjHit = true;
                    }
                }
            }

            //Track verification
            if (hit.collider.gameObject.layer == LayerManager.Track)
            {
                if (!verifyRaceableObj)
                {
                    result.SetResult(hit, m_containsRaceableObj);
                    return;
                }
                m_trackGroundHit = hit;
                m_isTrackGroundHit = true;
            }
            else if (verifyRaceableObj && m_containsRaceableObj)
            {
                m_trackGroundHit = hit;
                m_isTrackGroundHit = true;
            }
        }

        //ground of racaeble obj verification
        if (!m_isTrackGroundHit)
        {
            // No ground was recorded, so this falls back to the nearest hit if it is Track or
            // Ground, and otherwise to the remembered raceable object. This path leaves
            // m_isTrackGroundHit false, so the final choice uses the ground hit.
            int closestLayer = m_hits[0].collider.gameObject.layer;
            if (closestLayer == LayerManager.Track || closestLayer == LayerManager.Ground)
            {
                m_trackGroundHit = m_hits[0];
            }
            else if (m_isRaceableObjHit)
            {
                m_trackGroundHit = m_raceableObjHit;
            }
            else
            {
                result.NoResult();
                return;
            }
        }

        if (verifyRaceableObj && m_isTrackGroundHit && m_isRaceableObjHit && Vector3.Dot(m_raceableObjHit.normal, m_trackGroundHit.normal) > 0.5)
        {
            result.SetResult(m_raceableObjHit, m_containsRaceableObj);
        }
        else
        {
            result.SetResult(m_trackGroundHit, m_containsRaceableObj);
        }
    }

    private static RaycastHit m_sortAuxHit;

    /// <summary>
    /// Exchange sort of the first count entries by ascending distance; entries past count are left
    /// untouched.
    /// </summary>
    private static void SortHits(RaycastHit[] hits, int count)
    {
        if (count <= 1) return;

        for (int i = 0; i < count - 1; i++)
        {
            for (int j = i + 1; j < count; j++)
            {
                if (hits[j].distance < hits[i].distance)
                {
                    m_sortAuxHit = hits[i];
                    hits[i] = hits[j];
                    hits[j] = m_sortAuxHit;
                }
            }
        }
    }
}
