/*
 * Represents one placed or previewed track piece and the connection points where neighbours
 * attach. SetEntity builds pivot and target helper transforms from the entity's connectors and
 * sizes the previous and nexts link arrays to match them. While editing, the preview is validated
 * and tinted through shared materials. ApplyTrackPart then commits it with its skin and an
 * optional guardrail. Culling and the invalid-for-object state swap materials and collider layers,
 * copying the result to the guardrail mesh when one exists.
 */
using UnityEngine;
using ValidData;

public class TrackPart : KartMonoBehaviour
{
    public TrackPartInfoEntity Entity { get; private set; }
    protected internal MeshRenderer mesh { get; protected set; }
    protected internal Transform colliders { get; protected set; }

    public Vector3 gridPosition;

    internal Transform[] targets;
    internal Transform[] pivots;
    
    protected Transform helpers;
    protected Transform components;
   
    /// <summary>
    /// First target and first pivot; CreateHelpers always leaves at least one of each once it has
    /// run.
    /// </summary>
    internal Transform target { get { return targets[0]; } }
    internal Transform pivot { get { return pivots?[0]; } }

    /// <summary>
    /// A new container is built on every access.
    /// </summary>
    internal TransformContainer PivotCont { get { return new TransformContainer(pivot); } }
    internal TransformContainer TargetCont { get { return new TransformContainer(target); } }

    [ReadOnly]
    public TrackPart[] previous;
    [ReadOnly]
    public TrackPart[] nexts ;

    internal bool canBeAdded { get; private set; }
    internal string collisionMessage { get; private set; }
    internal bool isPreview { get; private set; }
    internal bool isAvailable => mesh != null && !isPreview;                  // a placed part whose mesh can lead a batch

    private Collider guardrailCol;
    private MeshRenderer guardrailMesh;

    void Awake()
    {
        SetChildren();
    }

    /// <summary>
    /// Helpers are rebuilt on every call, so any existing neighbour links are dropped. The skin is
    /// applied only in play mode.
    /// </summary>
    internal void SetEntity(TrackPartInfoEntity entity)
    {
        Entity = entity;
        CreateHelpers();

        if (!Application.isPlaying)
            return;

        SkinManager.ApplyTrackSkin(mesh);
    }

    internal void UpdateGridPosition()
    {
        gridPosition = transform.position.InTrackGrid();
    }

    /// <summary>
    /// DestroyImmediate is used because this can run outside play mode, where deferred Destroy
    /// would leave the old helpers in place.
    /// </summary>
    protected void CreateHelpers()
    {
        if (helpers != null)
            DestroyImmediate(helpers.gameObject);

        helpers = new GameObject("Helpers").transform;
        helpers.SetParent(transform, false);

        pivots = new Transform[Entity.pivots.Length];
        targets = new Transform[Entity.targets.Length];

        TrackPartConnector connector;

        // An entity with no pivot connectors still gets one default pivot at the part origin, so
        // pivot and the previous array are never empty.
        if (Entity.pivots.Length == 0)
        {
            Transform pivot = new GameObject("Pivot").transform;
            pivot.SetParent(helpers, false);
            pivots = new Transform[] { pivot };
        }
        else
        {
            for (int i = 0; i < Entity.pivots.Length; i++)
            {
                Transform p = new GameObject("Pivot" + i).transform;
                p.SetParent(helpers);
                connector = Entity.pivots[i];
                // Connector positions are scaled by 5 into local space, e.g. (0,0,2) becomes
                // (0,0,10).
                p.localPosition = connector.position * 5;
                p.localEulerAngles = connector.rotation;
                pivots[i] = p;
            }
        }

        if (Entity.targets.Length == 0)
        {
            Transform t = new GameObject("Target").transform;
            t.SetParent(helpers, false);
            targets = new Transform[] { t };
        }
        else
        {
            for (int i = 0; i < Entity.targets.Length; i++)
            {
                Transform t = new GameObject("Target" + i).transform;
                t.SetParent(helpers);
                connector = Entity.targets[i];
                t.localPosition = connector.position * 5;
                t.localEulerAngles = connector.rotation;
                targets[i] = t;
            }
        }

        // Each link slot shares its index with the helper it attaches to: previous[i] with
        // pivots[i], nexts[i] with targets[i].
        previous = new TrackPart[pivots.Length];
        nexts = new TrackPart[targets.Length];

    }

    /// <summary>
    /// Relies on child order: child 0 holds the mesh renderer somewhere beneath it, and child 1 is
    /// the collider root.
    /// </summary>
    internal virtual void SetChildren()
    {
        int childIndex = 0;
       
        mesh = transform.GetChild(childIndex++).GetComponentInChildren<MeshRenderer>();
        colliders = transform.GetChild(childIndex++);
    }

    /// <summary>
    /// Any width not listed, like Medium, gives 7.4; Narrow gives 5.5.
    /// </summary>
    public float GetWidth()
    {
        switch (Entity.width)
        {
            case TrackPartWidth.Medium:
                return 7.4f;
            case TrackPartWidth.Narrow:
                return 5.5f;
            case TrackPartWidth.Narrowest:
                return 3.7f;
            default:
                return 7.4f;
        }
    }

    /// <summary>
    /// True when any connection slot, forward or backward, has no neighbour.
    /// </summary>
    internal bool isEdge
    {
        get
        {
            for (int i = 0; i < nexts.Length; i++)
            {
                if (nexts[i] == null)
                    return true;
            }
            for (int i = 0; i < previous.Length; i++)
            {
                if (previous[i] == null)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The base ignores the hit object and returns the first pivot when building in reverse,
    /// otherwise the first target.
    /// </summary>
    internal virtual Transform BuildPoint(GameObject goColHit, bool isInverse)
    {
        return isInverse ? pivot : target;
    }

    internal int GetPartIndexInNext(TrackPart part)
    {
        for (int i = 0; i < nexts.Length; i++)
        {
            if (nexts[i] == part)
            {
                
                return i;
            }
        }
        return -1;
    }

    internal int GetPartIndexInPrevious(TrackPart part)
    {
        for (int i = 0; i < previous.Length; i++)
        {
            if (previous[i] == part)
            {
                return i;
            }
        }
        return -1;
    }

    internal int GetPivotIndex(Transform transf)
    {
        for (int i = 0; i < pivots.Length; i++)
        {
            if (pivots[i] == transf)
                return i;
        }
        return -1;
    }

    internal int GetTargetIndex(Transform transf)
    {
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i] == transf)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Starts optimistic and only marks the part as blocked when validation of its world pose
    /// fails. The reason is read from the validator's static message afterwards.
    /// </summary>
    internal void SetForTrackEditMode()
    {
        isPreview = true;
        canBeAdded = true;
        if (!TrackPartInfoValidation.ValidInWorldTransform(Entity, transform.position, transform.rotation))
        {
            collisionMessage = TrackPartInfoValidation.message;
            canBeAdded = false;
            mesh.material = PrefabManager.PrefabEntity.trackBlocked;
        }

    }

    /// <summary>
    /// The preview material is restored first, so an earlier blocked tint does not linger. The
    /// walkability failure is reported ahead of the limit check.
    /// </summary>
    internal void ValidatePreview()
    {
        mesh.material = PrefabManager.PrefabEntity.trackPreview;

        string message;
        if (!TrackOccupation.IsTrackPartWalkable(this, out message))
        {
            SetAsInvalidPreview(message);
            return;
        }

        if (IsFacingTheLimit())
        {
            message = "Out of Limits";
            SetAsInvalidPreview(message);
        }
    }

    /// <summary>
    /// Tests the grid cell 5 units ahead of every target along its forward, and 5 units behind
    /// every pivot, against the grid bounds.
    /// </summary>
    bool IsFacingTheLimit()
    {
        foreach (Transform t in targets)
        {
            Vector3 fowardGridPosition = (t.transform.position + t.transform.forward * 5).InTrackGrid();

            if (TrackOccupation.IsOutTrackGridLimits((int)fowardGridPosition.x, (int)fowardGridPosition.y, (int)fowardGridPosition.z))
            {
                return true;
            }
        }

        foreach (Transform p in pivots)
        {
            Vector3 fowardGridPosition = (p.transform.position + p.transform.forward * 5 * -1).InTrackGrid();

            if (TrackOccupation.IsOutTrackGridLimits((int)fowardGridPosition.x, (int)fowardGridPosition.y, (int)fowardGridPosition.z))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Mirrors the part across its own connection. With no custom offset, a target at local
    /// (0,0,10) moves the part to its local point (0,0,-10). The part is then rotated by the
    /// inverse of the target's local rotation.
    /// </summary>
    [ContextMenu("Invert")]
    internal virtual void Invert()
    {
        if (target == null)
            CreateHelpers();

        if (Entity.customInvertOffset.Equals(Vector3.zero))
        {
            transform.position = transform.TransformPoint(Vector3.Scale(target.localPosition, new Vector3(1f, 1f, -1f)));
        }
        else
        {
            transform.position = transform.TransformPoint(Entity.customInvertOffset * 5);
        }

        transform.rotation = transform.rotation * Quaternion.Inverse(target.localRotation);
    }

    /// <summary>
    /// Only sets the part to blocked; nothing here sets canBeAdded back to true.
    /// </summary>
    internal void SetAsInvalidPreview(string message)
    {
        this.collisionMessage = message;
        mesh.material = PrefabManager.PrefabEntity.trackBlocked;
        canBeAdded = false;
    }

    internal void Selected(bool selected = true)
    {
        if (selected)
        {
            mesh.material = PrefabManager.PrefabEntity.trackSelected;
        }
        else
        {
            SkinManager.ApplyTrackSkin(mesh);
        }
    }

    /// <summary>
    /// Spreads two steps forward through nexts and two steps back through previous. A part in the
    /// avoid list is left unchanged, and its further neighbours are not visited either.
    /// </summary>
    internal void Culling(bool actived, TrackPart[] avoid = null)
    {
        if (!ApplyCulling(actived, avoid))
            return;

        foreach (TrackPart t in nexts)
        {
            if (t == null || !t.ApplyCulling(actived, avoid))
                continue;

            foreach (TrackPart tNexts in t.nexts)
                if (tNexts != null)
                    tNexts.ApplyCulling(actived, avoid);
        }

        foreach (TrackPart t in previous)
        {
            if (t == null || !t.ApplyCulling(actived, avoid))
                continue;

            foreach (TrackPart tPrevious in t.previous)
                if (tPrevious != null)
                    tPrevious.ApplyCulling(actived, avoid);
        }


    }

    /// <summary>
    /// Clearing isPreview is what lets isAvailable become true. Raised parts and Height parts get a
    /// visible guardrail. Ground parts get the hidden AI guardrail only in debug AI mode or story
    /// races.
    /// </summary>
    internal void ApplyTrackPart()
    {
        SkinManager.ApplyTrackSkin(mesh);
        this.isPreview = false;

        bool debugAiMode = AIDifficultyManager.instance && AIDifficultyManager.instance.m_debugAIMode;
        if (this.transform.position.y != 0 || this.Entity.type == TrackPartType.Height)
        {
            BuildGuardrail();
        }
        else if (debugAiMode || GameModeBase.GameModeSelected == GameModesEnum.StoryRace)
        {
            BuildAiGuardrail();
        }
    }

    /// <summary>
    /// Returns false only when culling is on and this part is in the avoid list; that stops Culling
    /// from going further along the branch.
    /// </summary>
    bool ApplyCulling(bool actived, TrackPart[] avoid)
    {
        if (actived)
        {
            if (avoid != null)
            {
                foreach (TrackPart t in avoid)
                {
                    if (this.Equals(t))
                    {
                        return false;
                    }
                }
            }

            mesh.material = PrefabManager.PrefabEntity.trackCulling;

            foreach (Transform t in colliders)
                t.gameObject.layer = LayerManager.TrackPartCulled;
        }
        else
        {
            SkinManager.ApplyTrackSkin(mesh);

            foreach (Transform t in colliders)
                t.gameObject.layer = LayerManager.Track;
        }

        // The guardrail mirrors whatever material the track mesh ended up with.
        if (guardrailMesh != null)
            guardrailMesh.material = mesh.material;
        return true;
    }

    internal void SetAsInvalidForObject(bool enabled)
    {
        if (enabled)
        {
            mesh.material = PrefabManager.PrefabEntity.trackBlocked;
        }
        else
        {
            SkinManager.ApplyTrackSkin(mesh);
        }

        if (guardrailMesh != null)
            guardrailMesh.material = mesh.material;
    }

    /// <summary>
    /// Swaps the track mesh for a fresh clone under the same parent, then does the same for the
    /// guardrail mesh when present.
    /// </summary>
    internal void RecreateMesh()
    {
        GameObject newMesh = GameObject.Instantiate(mesh.gameObject, mesh.transform.parent);
        newMesh.name = "Mesh";

        Destroy(mesh.gameObject);

        mesh = newMesh.GetComponent<MeshRenderer>();

        if (guardrailMesh == null)
            return;

        newMesh = GameObject.Instantiate(guardrailMesh.gameObject, guardrailMesh.transform.parent);
        newMesh.name = guardrailMesh.name;

        Destroy(guardrailMesh.gameObject);

        guardrailMesh = newMesh.GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// One element when there is no guardrail mesh, otherwise two with the track mesh first.
    /// </summary>
    internal GameObject[] GetMeshGos()
    {
        if (guardrailMesh == null)
            return new GameObject[] { mesh.gameObject };
        else
            return new GameObject[] { mesh.gameObject, guardrailMesh.gameObject };
    }

    /// <summary>
    /// ClearComponents discards any earlier guardrail first. The new one takes the track's current
    /// material.
    /// </summary>
    internal void BuildGuardrail()
    {
        ClearComponents();

        if (Entity.guardrail == null)
            return;

        GameObject newGuardrail = Instantiate(Entity.guardrail, components, false);

        guardrailCol = newGuardrail.GetComponentInChildren<Collider>();

        guardrailMesh = newGuardrail.GetComponentInChildren<MeshRenderer>();
        guardrailMesh.material = mesh.material;
    }

    /// <summary>
    /// Its renderer is disabled and its mesh colliders are moved to the AI offroad layer, so it
    /// shapes AI driving without being seen. The guardrail fields are not assigned here.
    /// </summary>
    internal void BuildAiGuardrail()
    {
        ClearComponents();

        if (Entity.guardrail == null)
            return;

        GameObject newGuardrail = Instantiate(Entity.guardrail, components, false);
        newGuardrail.GetComponentInChildren<MeshRenderer>().enabled = false;
        MeshCollider[] cols = newGuardrail.GetComponentsInChildren<MeshCollider>();
        foreach (MeshCollider col in cols)
        {
            col.gameObject.layer = LayerManager.AiOffroad;
        }
    }

    /// <summary>
    /// Passing enabled=false makes physics ignore contacts between the guardrail and each given
    /// kart collider.
    /// </summary>
    internal void EnableGuardrailCollision(Collider[] kartColliders, bool enabled)
    {
        if (guardrailCol == null)
            return;

        foreach (Collider col in kartColliders)
        {
            Physics.IgnoreCollision(guardrailCol, col, !enabled);
        }
    }

    /// <summary>
    /// The container is posed like the collider root before parenting, keeping that world pose. The
    /// old one is destroyed only at the end of the frame.
    /// </summary>
    protected void ClearComponents()
    {
        if (components != null)
            Destroy(components.gameObject);

        components = new GameObject("Components").transform;
        components.position = colliders.position;
        components.rotation = colliders.rotation;
        components.SetParent(transform);
    }

    /// <summary>
    /// Drawn only in play mode with the debugger flag set: pivots in magenta and red, targets in
    /// cyan and green.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!Application.isPlaying || pivot == null || target == null ||
            !TrackBuildBehaviourDebugger.DebugPivotAndTargers)
            return;

        // Pivot Debug
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(pivot.position, pivot.position + (pivot.forward * 2));

        Gizmos.color = Color.red;
        Gizmos.DrawCube(pivot.position, Vector3.one);

        // Target Debug
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(target.position, target.position + (target.forward * 2.5f));

        Gizmos.color = Color.green;
        Gizmos.DrawCube(target.position, Vector3.one + (Vector3.up * 0.5f));
    }
}
