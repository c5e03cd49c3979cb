/*
 * Registry and builder for track parts. A static constructor loads every part description under
 * Resources "Data/Tracks" once, pairs each with a prefab by id, and sorts the non-startline parts
 * into width and connector option arrays. Negative ids and entries with customIdMesh reuse another
 * id's prefab. CreateTrackPart instantiates one part against a target pose and snaps it to a
 * half-unit grid and whole degrees. CreateTrackPartsBySegment chains these parts through their
 * targets. During play, placement parents parts under TrackBehaviour.instance, so a track must
 * already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// TrackParts database and instantiating
/// </summary>
internal static class TrackPartsFactory
{
    /// <summary>
    /// Keyed by part id, including negative mirrored ids; filled only by LoadParts.
    /// </summary>
    internal static Dictionary<int, TrackPartDataXSkin> trackPartsData;

    static TrackPartsFactory()
    {
        LoadParts();
    }

    /// <summary>
    /// Load all TrackParts from resources and register them in memory
    /// </summary>
    internal static void LoadParts(bool force = false)
    {
        // Without force, a second call is a no-op; with force, the registry and option arrays are
        // rebuilt from scratch.
        if (!force && trackPartsData != null) return;

        trackPartsData = new Dictionary<int, TrackPartDataXSkin>();

        var parts                    = Resources.LoadAll<TrackPartInfoEntity>("Data/Tracks");
        var connectorsTmp            = new List<TrackPartInfoEntity>(); 
        var narrowestTmp             = new List<TrackPartInfoEntity>(); 
        var mediumTmp                = new List<TrackPartInfoEntity>(); 
        var narrowTmp                = new List<TrackPartInfoEntity>();
        var inverseIdTmp             = new List<TrackPartInfoEntity>();
        var inverseByWidthIdTmp      = new List<TrackPartInfoEntity>();

        foreach (var item in parts)
        {
            // Negative ids are deferred because their prefab is borrowed from the entry with the
            // absolute id, which must be registered first.
            if (item.id < 0)
            {
                inverseIdTmp.Add(item);
            }
            else if (item.customIdMesh != 0)
            {
                inverseByWidthIdTmp.Add(item);
            }
            else
            {
                GameObject prefabData = Resources.Load<GameObject>(Paths.GetSkinPathTracksBase() + item.name);
                // A missing prefab is only logged, and the entry is still registered with a null
                // prefab, which CreateTrackPart later rejects.
                if (prefabData == null)
                {
                    Debug.LogError((string.Format("Prefab not found for {0}", item.name)));
                }
                TrackPartDataXSkin trackData = new TrackPartDataXSkin(item, prefabData);

                // With duplicate ids the first entry is kept, and continue also keeps the
                // duplicate out of the option lists.
                if (trackPartsData.ContainsKey(item.id))
                {
                    Debug.Log((string.Format("{0} has the same key({1}) as {2}", item.name, item.id,trackPartsData[item.id].data.name)));
                    continue;
                }
                trackPartsData.Add(item.id, trackData);
            }

            // Start lines are registered but never offered as options; parts of widths other than
            // the three listed go into no list.
            if (item.isStartline) continue;

            if (item.type == TrackPartType.Connector)
            {
                connectorsTmp.Add(item);
            }
            else if (item.width == TrackPartWidth.Narrowest)
            {
                narrowestTmp.Add(item);
            }
            else if (item.width == TrackPartWidth.Medium)
            {
                mediumTmp.Add(item);
            }
            else if (item.width == TrackPartWidth.Narrow)
            {
                narrowTmp.Add(item);
            }
        }

        foreach (var i in inverseIdTmp)
        {
            // An id of -12 reuses the prefab of 12. If 12 is missing, the indexer throws, and
            // Dictionary.Add throws if the id is already registered.
            TrackPartDataXSkin data = new TrackPartDataXSkin(i, trackPartsData[Mathf.Abs(i.id)].prefab);
            trackPartsData.Add(i.id, data);
        }

        foreach (var i in inverseByWidthIdTmp)
        {
            // Takes the prefab of the id named by customIdMesh, which must already be registered.
            TrackPartDataXSkin data = new TrackPartDataXSkin(i, trackPartsData[i.customIdMesh].prefab);
            trackPartsData.Add(i.id, data);
        }

        //parts registry by type/width and sort by id
        connectorsOptions = connectorsTmp.OrderBy(part => Mathf.Abs(part.id)).ToArray();
        // Sorting by absolute id places a mirrored part such as -12 right beside 12.
        narrowestOptions  = narrowestTmp.OrderBy(part => Mathf.Abs(part.id)).ToArray();
        mediumOptions     = mediumTmp.OrderBy(part => Mathf.Abs(part.id)).ToArray();
        narrowOptions     = narrowTmp.OrderBy(part => Mathf.Abs(part.id)).ToArray();
    }

    internal static TrackPartInfoEntity[] connectorsOptions { get; private set; }
    internal static TrackPartInfoEntity[] narrowestOptions { get; private set; }
    internal static TrackPartInfoEntity[] mediumOptions    { get; private set; }
    internal static TrackPartInfoEntity[] narrowOptions    { get; private set; }

    /// <summary>
    /// Returns null for any width other than Narrowest, Medium or Narrow.
    /// </summary>
    internal static TrackPartInfoEntity[] TrackPartsOfWidth(TrackPartWidth width)
    {
        switch (width)
        {
            case TrackPartWidth.Narrowest:
                return narrowestOptions;
            case TrackPartWidth.Medium:
                return mediumOptions;
            case TrackPartWidth.Narrow:
                return narrowOptions;
        }
        return null;
    }

    internal static TrackPartInfoEntity[] HeightPartsOfWidht(TrackPartWidth width)
    {
        return TrackPartsOfWidhtByType(TrackPartType.Height, width);
    }

    internal static TrackPartInfoEntity[] SpecialPartsOfWidht(TrackPartWidth width)
    {
        return TrackPartsOfWidhtByType(TrackPartType.Special, width);
    }

    internal static TrackPartInfoEntity[] CommonPartsOfWidht(TrackPartWidth width)
    {
        return TrackPartsOfWidhtByType(TrackPartType.Common, width);
    }

    /// <summary>
    /// A null width becomes the enum's zero value. Unity's Vector3 equality is approximate, so
    /// near-equal offsets also match. Entries with id 0 are skipped, and if nothing matches, the
    /// fallback id 1 is returned after a log.
    /// </summary>
    internal static int GetCommonPartIdByOffset(Vector3 offset, TrackPartWidth? width = null, Vector3? direction = null)
    {
        TrackPartInfoEntity[] commonParts = CommonPartsOfWidht(width.GetValueOrDefault());
        for (int i = 0; i < commonParts.Length; i++)
        {
            TrackPartConnector target = commonParts[i].mainTarget;
            if (target.position == offset)
            {
                if (!direction.HasValue || target.rotation.Equals(direction.Value))
                {
                    if (commonParts[i].id != 0)
                    {
                        return commonParts[i].id;
                    }
                }
            }
        }

        Debug.Log("Common part not found! offset = " + offset);
        return 1;
    }

    /// <summary>
    /// Uses a flag test, so a part whose type combines several flags matches each of them.
    /// Unsupported widths give an empty array rather than null.
    /// </summary>
    private static TrackPartInfoEntity[] TrackPartsOfWidhtByType(TrackPartType type, TrackPartWidth width)
    {
        TrackPartInfoEntity[] partsOfWidth = TrackPartsOfWidth(width);
        List<TrackPartInfoEntity> result = new List<TrackPartInfoEntity>();

        if (partsOfWidth == null)
        {
            return result.ToArray();
        }

        for (int i = 0; i < partsOfWidth.Length; i++)
        {
            if ((partsOfWidth[i].type & type) == type)
            {
                result.Add(partsOfWidth[i]);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Options are sorted by absolute id, so the lowest matching connector wins; the fallback id is
    /// 1.
    /// </summary>
    internal static int GetWidthConnectorId(TrackPartWidth start, TrackPartWidth end)
    {
        for (int i = 0; i < connectorsOptions.Length; i++)
        {
            if (connectorsOptions[i].width == start && connectorsOptions[i].endWidth == end)
            {
                return connectorsOptions[i].id;
            }
        }

        Debug.Log("Connector not found!");
        return 1;
    }

    /// <summary>
    /// Returns null for unknown ids, and so does GetTrackPartPrefab below.
    /// </summary>
    internal static TrackPartInfoEntity GetTrackPartInfo(int id)
    {
        if (trackPartsData.ContainsKey(id))
        {
            return trackPartsData[id].data;
        }
        return null;
    }

    private static GameObject GetTrackPartPrefab(int id)
    {
        if (trackPartsData.ContainsKey(id))
        {
            return trackPartsData[id].prefab;
        }
        return null;
    }

    /// <summary>
    /// Returns null and destroys everything already built if any part fails, so the result is all
    /// of the segment or none of it.
    /// </summary>
    internal static List<TrackPart> CreateTrackPartsBySegment(TrackSegment segment)
    {
        List<TrackPart> createdParts = new List<TrackPart>();
        TransformContainer target = segment.GetInitTarget();
        bool isPivot = true;
        TrackPart last = null;

        // Main segments skip parts[0], so segment.start is set only for non-main segments, while
        // segment.end always ends as the last created part.
        for (int i = segment.isMain ? 1 : 0; i < segment.parts.Count; i++)
        {
            // Only the first part sits exactly on the init target; each later one is placed 5
            // units past the previous part's TargetCont.
            TrackPart part = CreateTrackPart(segment.parts[i], target, false, isPivot);
            if (part == null)
            {
                foreach (TrackPart created in createdParts)
                {
                    // Outside play mode Destroy is not allowed, so DestroyImmediate is used there.
                    if (Application.isPlaying) UnityEngine.Object.Destroy(created.gameObject);
                    else UnityEngine.Object.DestroyImmediate(created.gameObject);
                }
                return null;
            }

            if (i == 0)
            {
                segment.start = part;
            }

            createdParts.Add(part);
            target = part.TargetCont;
            part.ApplyTrackPart();
            isPivot = false;

            // Links the parts through slot 0 only; other branches are left as they are.
            if (last != null)
            {
                last.nexts[0] = part;
                part.previous[0] = last;
            }

            segment.end = last = part;
        }

        return createdParts;
    }

    internal static TrackPart CreateTrackPart(int id, TransformContainer target, bool inverse, bool isPivot = false)
    {
        if (!trackPartsData.ContainsKey(id))
        {
            Debug.LogError("TrackPart data not found! for " + id);
            return null;
        }

        TrackPartDataXSkin partData = trackPartsData[id];
        if (partData.prefab == null)
        {
            Debug.LogError("Prefab not found! for " + id);
            return null;
        }

        // For bifurcations, inverse placement goes through a dedicated path. Width connectors keep
        // their own prefab, and other parts switch to the entry named by customInverseId.
        if (inverse && partData.data.customInverseId != 0)
        {
            if (partData.data.isBifurcation)
            {
                return CreateBifurcationInverse(partData, target);
            }

            if (!partData.data.isWidthConnector)
            {
                partData = trackPartsData[partData.data.customInverseId];
            }
        }

        GameObject partObject = UnityEngine.Object.Instantiate(partData.prefab);
        // A target at the origin facing +z puts the part at (0,0,5), or at (0,0,-5) when inverse;
        // pivot parts sit on the target itself.
        Vector3 offset = isPivot ? Vector3.zero : target.forward * (inverse ? -5f : 5f);
        partObject.transform.position = target.position + offset;
        partObject.transform.rotation = target.rotation;

        TrackPart trackPart = partObject.GetComponent<TrackPart>();
        trackPart.SetEntity(partData.data);

        if (Application.isPlaying)
        {
            // In play mode the part is shifted by its first pivot's negated local position, so
            // that pivot lands on the placed point, and then parented under the track.
            if (trackPart.Entity.pivots.Length != 0)
            {
                partObject.transform.position = partObject.transform.TransformPoint(trackPart.pivots[0].localPosition * -1f);
            }
            partObject.transform.SetParent(TrackBehaviour.instance.segmentsContainer);
        }

        // Negative-id curves are the mirrored variants and are switched to their left-hand form.
        if (trackPart is TrackPartCurve && id < 0)
        {
            (trackPart as TrackPartCurve).SetAsLeft();
        }

        if (inverse)
        {
            trackPart.Invert();
        }

        // Snapping runs before UpdateGridPosition, so the grid uses the rounded position.
        NormalizeTrackPartTransform(partObject.transform);
        trackPart.UpdateGridPosition();
        return trackPart;
    }

    private static TrackPart CreateBifurcationInverse(TrackPartDataXSkin data, TransformContainer target)
    {
        Debug.Log("CreateBifurcationInverse");
        int inverseId = data.data.customInverseId;
        if (!trackPartsData.ContainsKey(inverseId))
        {
            Debug.LogError("TrackPart data not found! for " + inverseId);
            return null;
        }

        TrackPartDataXSkin inverseData = trackPartsData[inverseId];
        if (inverseData.prefab == null)
        {
            Debug.LogError("Prefab not found! for " + inverseId);
            return null;
        }

        GameObject partObject = UnityEngine.Object.Instantiate(inverseData.prefab);
        // Steps 5 units back, then adds customInvertOffset rotated into the target's frame and
        // scaled by 5. At the origin facing +z, an offset of (1,0,0) gives (5,0,-5).
        Vector3 offset = target.forward * -5f + target.rotation * data.data.customInvertOffset * 5f;
        partObject.transform.position = target.position + offset;
        partObject.transform.rotation = target.rotation;

        TrackPart trackPart = partObject.GetComponent<TrackPart>();
        trackPart.SetEntity(inverseData.data);
        // Unlike CreateTrackPart, this path applies the skin, parents the part whatever the play
        // state, and neither inverts nor shifts by a pivot.
        SkinManager.ApplyTrackSkin(trackPart);
        partObject.transform.SetParent(TrackBehaviour.instance.segmentsContainer);

        NormalizeTrackPartTransform(partObject.transform);
        trackPart.UpdateGridPosition();
        return trackPart;
    }

    private static void NormalizeTrackPartTransform(Transform trans)
    {
        Vector3 position = trans.position;
        // Rounds each axis to the nearest 0.5: 3.26 doubles to 6.52, rounds to 7 and halves to
        // 3.5.
        position.x = Mathf.RoundToInt(position.x * 2f) / 2f;
        position.y = Mathf.RoundToInt(position.y * 2f) / 2f;
        position.z = Mathf.RoundToInt(position.z * 2f) / 2f;
        trans.position = position;

        Vector3 euler = trans.rotation.eulerAngles;
        // Euler angles are rounded to whole degrees, so 89.6 becomes 90.
        euler.x = Mathf.RoundToInt(euler.x);
        euler.y = Mathf.RoundToInt(euler.y);
        euler.z = Mathf.RoundToInt(euler.z);
        trans.rotation = Quaternion.Euler(euler);
    }
}

/// <summary>
/// Pairs a part description with its prefab; prefab is null when the resource failed to load.
/// </summary>
internal class TrackPartDataXSkin
{
    internal TrackPartInfoEntity data;
    internal GameObject prefab;

    public TrackPartDataXSkin(TrackPartInfoEntity data, GameObject prefab)
    {
        this.data = data;
        this.prefab = prefab;
    }
}
