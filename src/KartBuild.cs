/*
 * Assembles a kart from separate parts and turns them into a scene hierarchy for the garage or for
 * racing. A constructor gathers the parts, either from stats through the part factory or as passed
 * in, and builds each left wheel as a copy of the right one. It then records once whether the
 * build is complete. InitKart must run before the layout, bounds, collider, color and animation
 * helpers: it wires and snaps the parts and creates the Visual, BuildContainer, FrontWheels and
 * RearWheels transforms. Outside the garage it also adds a body controller, builds LODs and merges
 * meshes by material.
 */
using System.Collections.Generic;
using UnityEngine;

public class KartBuild
{
    /// <summary>
    /// Computed once in the constructors; InitKart and ApplyColor gate on it, and it is not
    /// recomputed if the public part fields are reassigned later.
    /// </summary>
    private bool isKartComplete;

    private KartCockpitAnimationController pilotController;

    private KartPartAnimateWithSpeedController motorController;

    private KartPartAnimateWithTurnController objController;

    public KartCockpit cockpit;

    public KartEnd rear;

    public KartEnd front;

    public KartWheel wheelRearR;

    public KartWheel wheelRearL;

    public KartWheel wheelFrontR;

    public KartWheel wheelFrontL;

    public KartSpoiler spoiler;

    private Bounds kartBounds;

    public Vector3 cockpitCenter;

    public Vector3 kartCenter;

    private Transform kartTransform;

    public Transform kartVisual;

    public Transform kartBodyContainer;

    private Transform kartFrontWheelsContainer;

    private Transform kartRearWheelsContainer;

    private ShadowController kartShadow;

    private KartColor color;

    public float distanceToTrackContact;

    public KartStatsBase buildStats;

    /// <summary>
    /// Holder named "Meshes" under the body container, created by MergeKartMeshes to hold the
    /// per-material and combined geometry.
    /// </summary>
    private Transform combineMeshes;

    /// <summary>
    /// Each part comes from the factory by the id that stats returns, then is cast to its concrete
    /// type. The spoiler is optional; any other missing part makes the build incomplete.
    /// </summary>
    public KartBuild(KartStatsBase stats)
    {
        buildStats = stats;

        cockpit = (KartCockpit)KartPartFactory.CreateKartPart(stats.GetCockpit());
        front = (KartEnd)KartPartFactory.CreateKartPart(stats.GetFront());
        rear = (KartEnd)KartPartFactory.CreateKartPart(stats.GetRear());
        wheelFrontR = (KartWheel)KartPartFactory.CreateKartPart(stats.GetFrontWheel());
        // A null right wheel leaves its left twin null too, which makes IsKartComplete false.
        if (wheelFrontR != null)
        {
            // Object.Instantiate clones the whole right wheel GameObject, so both wheels of an
            // axle share one design and differ only in wheelPosition.
            wheelFrontL = Object.Instantiate(wheelFrontR);
            wheelFrontL.wheelPosition = WheelPosition.Left;
            wheelFrontR.wheelPosition = WheelPosition.Right;
        }
        wheelRearR = (KartWheel)KartPartFactory.CreateKartPart(stats.GetRearWheel());
        if (wheelRearR != null)
        {
            wheelRearL = Object.Instantiate(wheelRearR);
            wheelRearL.wheelPosition = WheelPosition.Left;
            wheelRearR.wheelPosition = WheelPosition.Right;
        }

        spoiler = (KartSpoiler)KartPartFactory.CreateKartPart(stats.GetSpoiler());

        // Collected only so that the cleanup below can reach every created part; null entries are
        // skipped there.
        KartPart[] temp = new KartPart[]
        {
                cockpit,
                front,
                rear,
                wheelFrontR,
                wheelFrontL,
                wheelRearR,
                wheelRearL,
                spoiler
        };

        color = stats.GetColor();

        isKartComplete = IsKartComplete();
        // An incomplete build destroys every part it did create, but the fields keep their
        // references, so InitKart refuses to run on it through the cached flag.
        if (!isKartComplete)
        {
            for (int i = 0; i < temp.Length; i++)
            {
                if (temp[i] != null)
                {
                    Object.Destroy(temp[i].gameObject);
                }
            }

        }
    }

    /// <summary>
    /// Both wheel arguments are cloned unconditionally, so they must be non-null here. Unlike the
    /// stats constructor, buildStats stays null and nothing is destroyed when the result is
    /// incomplete.
    /// </summary>
    public KartBuild(KartCockpit cockpit, KartEnd rear, KartEnd front, KartWheel wheelRear, KartWheel wheelFront, KartSpoiler spoiler, KartColor color = null)
    {
        this.cockpit = cockpit;
        this.front = front;
        this.rear = rear;
        this.wheelFrontR = wheelFront;
        this.wheelFrontL = Object.Instantiate(wheelFront);
        this.wheelRearR = wheelRear;
        this.wheelRearL = Object.Instantiate(wheelRear);
        this.spoiler = spoiler;

        this.color = color;

        this.wheelFrontR.wheelPosition = WheelPosition.Right;
        this.wheelFrontL.wheelPosition = WheelPosition.Left;
        this.wheelRearR.wheelPosition = WheelPosition.Right;
        this.wheelRearL.wheelPosition = WheelPosition.Left;

        isKartComplete = IsKartComplete();

    }

    public bool IsKartComplete()
    {
        // Relies on Unity's object-to-bool conversion, so destroyed parts also count as missing;
        // the spoiler is not required.
        if (cockpit && rear && front && wheelRearR && wheelRearL && wheelFrontR && wheelFrontL)
            return true;

        return false;
    }

    /// <summary>
    /// Order is cockpit (unless excluded), rear, front, rear right, rear left, front right, front
    /// left, then the spoiler only when present.
    /// </summary>
    public List<KartPart> GetAllParts(bool excludeCoockpit = false)
    {
        List<KartPart> result = new List<KartPart>();

        if (!excludeCoockpit)
        {
            result.Add(cockpit);
        }

        result.Add(rear);
        result.Add(front);
        result.Add(wheelRearR);
        result.Add(wheelRearL);
        result.Add(wheelFrontR);
        result.Add(wheelFrontL);
        if (spoiler)
            result.Add(spoiler);

        return result;
    }

    public void InitKart(Transform kartTransform, bool isForGarage = false)
    {
        if (!isKartComplete)
        {
            Console.LogError("Could not Init Kart! Kart not complete (missing parts)!");
            return;
        }

        // Every asset is initialised before the ends and cockpit are wired and snapped below.
        cockpit.InitAsset();
        rear.InitAsset();
        front.InitAsset();
        wheelRearR.InitAsset();
        wheelRearL.InitAsset();
        wheelFrontR.InitAsset();
        wheelFrontL.InitAsset();
        if (spoiler)
            spoiler.InitAsset();

        // Fixed names make the cloned wheels distinguishable in the hierarchy.
        wheelFrontR.name = "wheelFrontR";
        wheelFrontL.name = "wheelFrontL";
        wheelRearR.name = "wheelRearR";
        wheelRearL.name = "wheelRearL";

        this.kartTransform = kartTransform;

        // Each end receives its own wheel pair and only the rear takes the spoiler; the cockpit is
        // wired to both ends, and SnapKartParts then depends on this wiring.
        rear.Init(wheelRearR, wheelRearL, spoiler);
        front.Init(wheelFrontR, wheelFrontL, null);
        cockpit.Init(rear, front);

        SnapKartParts();

        // Read after snapping; the same angle is applied to a container below and, for race karts,
        // undone at the end.
        float rotX = cockpit.GetKartRotation();

        kartVisual = new GameObject("Visual").transform;
        kartBodyContainer = new GameObject("BuildContainer").transform;
        kartFrontWheelsContainer = new GameObject("FrontWheels").transform;
        kartRearWheelsContainer = new GameObject("RearWheels").transform;

        if (!isForGarage)
        {
            kartBodyContainer.gameObject.AddComponent<KartBodyController>();
        }

        // Each wheel container is placed midway between its two wheels before they are parented,
        // so the axle pivots at its centre; wheels at x = 0.5 and x = -0.5 give a container at x =
        // 0.
        kartFrontWheelsContainer.transform.position = (wheelFrontR.transform.position + wheelFrontL.transform.position) / 2;

        // Assigning transform.parent keeps world positions, so the snapped layout is preserved
        // while being regrouped.
        front.transform.parent = kartBodyContainer;
        wheelFrontR.transform.parent = kartFrontWheelsContainer;
        wheelFrontL.transform.parent = kartFrontWheelsContainer;

        cockpit.transform.parent = kartBodyContainer;

        kartRearWheelsContainer.transform.position = (wheelRearR.transform.position + wheelRearL.transform.position) / 2;

        rear.transform.parent = kartBodyContainer;

        wheelRearR.transform.parent = kartRearWheelsContainer;
        wheelRearL.transform.parent = kartRearWheelsContainer;

        // Parenting to the rear's spoilerHelper makes the spoiler follow the rear part.
        if (spoiler != null)
        {
            spoiler.transform.parent = rear.spoilerHelper;
        }
        // In the garage the wheel containers go inside the body, and the body itself is tilted by
        // rotX under the kart transform. For racing, body and wheel containers are siblings under
        // Visual, and Visual is tilted instead.
        if (isForGarage)
        {
            kartFrontWheelsContainer.parent = kartBodyContainer;
            kartRearWheelsContainer.parent = kartBodyContainer;

            kartBodyContainer.Rotate(Vector3.right, rotX);
            kartBodyContainer.parent = this.kartTransform;
        }
        else
        {
            kartBodyContainer.parent = kartVisual;
            kartFrontWheelsContainer.parent = kartVisual;
            kartRearWheelsContainer.parent = kartVisual;

            kartVisual.Rotate(Vector3.right, rotX);
            kartVisual.parent = this.kartTransform;
        }
        kartVisual.parent = this.kartTransform;

        // World rotations are reset after the tilt, with the right wheels turned half a turn about
        // the vertical axis relative to the left ones.
        wheelFrontL.transform.rotation = wheelRearL.transform.rotation = Quaternion.identity;
        wheelFrontR.transform.rotation = wheelRearR.transform.rotation = Quaternion.Euler(0, 180, 0);

        this.kartTransform.SetLayer(LayerManager.KartVisual);

        ApplyColor();

        // LOD creation and mesh merging run while Visual still carries the rotX tilt, before the
        // rotation is undone below.
        if (!isForGarage)
        {
            CreateLod();
            MergeKartMeshes();
        }

        // Every Wobble component under the kart, including those on merged or LOD objects, is
        // pointed at the kart root transform.
        Wobble[] wobbles = kartTransform.GetComponentsInChildren<Wobble>();
        foreach (Wobble wobble in wobbles)
        {
            wobble.wobbleReference = kartTransform;
        }

        if (!isForGarage)
        {
            kartVisual.Rotate(Vector3.right, -rotX);
        }
    }

    /// <summary>
    /// Rotate is relative, so each call adds the cockpit angle again; two calls with rotX = 5 leave
    /// Visual tilted by 10 degrees. It reapplies the tilt that InitKart removes for race karts.
    /// </summary>
    public float RotateVisual()
    {
        float rotX = cockpit.GetKartRotation();
        kartVisual.Rotate(Vector3.right, rotX);
        return rotX;
    }

    /// <summary>
    /// Zeroes the y and z components of the local rotation quaternion and keeps x and w; a rotation
    /// about the X axis alone, such as the garage tilt, passes through unchanged.
    /// </summary>
    public void ResetContainerRotation()
    {
        kartBodyContainer.localRotation = new Quaternion(kartBodyContainer.localRotation.x, 0, 0, kartBodyContainer.localRotation.w);
    }

    /// <summary>
    /// An existing controller is removed with DestroyImmediate so the new one added below does not
    /// coexist with it during this frame. The shadow is sized by the diagonal of the kart bounds; a
    /// size of (1, 1, 2) gives about 2.45.
    /// </summary>
    public void ActivateGarageShadow(GameObject shadowTarget)
    {
        ShadowController sc = shadowTarget.GetComponent<ShadowController>();
        if (sc)
        {
            Object.DestroyImmediate(sc);
        }

        Bounds kartMeshBoundingBox = GetKartBoundingBox();
        sc = shadowTarget.AddComponent<ShadowController>();
        sc.SetShadowForGarage(kartMeshBoundingBox.size.magnitude, kartBodyContainer);
    }

    /// <summary>
    /// Does nothing when the kart root has no cockpit animation controller.
    /// </summary>
    public void ActivateCheerUpAnimation()
    {
        KartCockpitAnimationController animController = kartTransform.gameObject.GetComponent<KartCockpitAnimationController>();
        if (animController)
        {
            animController.PlayAnimation(KartPartAnimation.CheerUp, 0, 1f);
        }
    }

    /// <summary>
    /// Adds one garage animation controller per part, cockpit included, on the body container. When
    /// cheering, any voice on the "Garage_Voice" channel is stopped before the cockpit's selection
    /// line is played.
    /// </summary>
    public void ActivateGarageAnimation(bool playCheerUp)
    {
        List<KartPart> allparts = GetAllParts();
        for (int i = 0; i < allparts.Count; i++)
        {
            KartAnimatorFactory.CreateAnimationControllerForGarage(kartBodyContainer.gameObject, allparts[i], playCheerUp);
        }

        if (playCheerUp)
        {
            ManagerSounds.Stop("Garage_Voice");
            ManagerSounds.Play(cockpit.kartName + " Selected", 0, 0.5f, 0, 1, -1, "Garage_Voice");
        }
    }

    /// <summary>
    /// Moves the body vertically so the front left wheel's baseHelper ends at height 0; a
    /// baseHelper at y = 0.3 moves the body down by 0.3. The x and z positions are unchanged.
    /// </summary>
    public void CentralizeKartPosition()
    {
        Vector3 displacement = (Vector3.zero - Vector3.up * wheelFrontL.baseHelper.position.y);
        kartBodyContainer.position += displacement;
    }

    /// <summary>
    /// Scales only the body container; race-mode wheel containers sit beside it under Visual and
    /// keep their scale.
    /// </summary>
    public void SetKartScale(float scale)
    {
        kartBodyContainer.localScale = Vector3.one * scale;
    }

    public void SetColor(KartColor color)
    {
        this.color = color;
        ApplyColor();
    }

    /// <summary>
    /// A null color or any empty color string returns silently, leaving the current materials in
    /// place; the spoiler is colored only when present.
    /// </summary>
    private void ApplyColor()
    {
        if (isKartComplete)
        {
            if (color == null || string.IsNullOrEmpty(color.color1_Color) || string.IsNullOrEmpty(color.color2_Color) || string.IsNullOrEmpty(color.color3_Color))
            {
                return;
            }

            color.ApplyMaterialsToKartPart(cockpit);
            color.ApplyMaterialsToKartPart(front);
            color.ApplyMaterialsToKartPart(rear);
            color.ApplyMaterialsToKartPart(wheelFrontR);
            color.ApplyMaterialsToKartPart(wheelFrontL);
            color.ApplyMaterialsToKartPart(wheelRearR);
            color.ApplyMaterialsToKartPart(wheelRearL);
            if (spoiler)
            {
                color.ApplyMaterialsToKartPart(spoiler);
            }
        }
        else
        {
            Debug.LogError("Could not Apply Kart Color! Kart not complete (missing parts)!");
        }
    }

    /// <summary>
    /// Only the cockpit and the two ends snap; the wheels and the spoiler are placed through the
    /// ends they were given in InitKart.
    /// </summary>
    private void SnapKartParts()
    {
        cockpit.ResolveSnap();
        rear.ResolveSnap();
        front.ResolveSnap();
    }

    /// <summary>
    /// The radius is the vertical gap between the body centre and the higher of the two wheel
    /// bases: a centre at y = 0.8 with bases at 0.3 and 0.35 gives 0.45. The height adds the
    /// distances from the body centre to the rear wheels' back face and to the front wheels' front
    /// face.
    /// </summary>
    private KartBuildColliderInfo GetBodyColliderInfo(Transform container, Transform frontWheelContainer, Transform rearWheelContainer)
    {
        KartBuildColliderInfo result = new KartBuildColliderInfo();

        Bounds bounds = GetContainerBoundingBox(container);
        Bounds frontBounds = GetContainerBoundingBox(frontWheelContainer);
        Bounds rearBounds = GetContainerBoundingBox(rearWheelContainer);

        Vector3 sideCenter = new Vector3(bounds.center.x, Mathf.Max(rear.GetWheelBase().y, front.GetWheelBase().y), bounds.center.z);
        result.radius = (bounds.center - sideCenter).magnitude;

        Vector3 aftV = bounds.center - new Vector3(rearBounds.center.x, rearBounds.center.y, rearBounds.max.z);
        Vector3 fwdV = new Vector3(frontBounds.center.x, frontBounds.center.y, frontBounds.min.z) - bounds.center;
        result.height = aftV.magnitude + fwdV.magnitude;

        result.direction = 2;

        // The centre z is the midpoint of those two faces: a front min z of 0.6 and a rear max z
        // of -0.4 give 0.1.
        float centerZ = (frontBounds.min.z + rearBounds.max.z) / 2;
        result.center = new Vector3(bounds.center.x, bounds.center.y, centerZ);

        return result;
    }

    /// <summary>
    /// The centre is that of the axle container's bounds, the radius is its vertical gap to that
    /// end's wheel base, and the height is the axle's width along x.
    /// </summary>
    private KartBuildColliderInfo GetWheelColliderInfo(KartPartType type)
    {
        KartBuildColliderInfo result = new KartBuildColliderInfo();

        Bounds bounds = type == KartPartType.Rear ? GetContainerBoundingBox(kartRearWheelsContainer) : GetContainerBoundingBox(kartFrontWheelsContainer);
        result.center = bounds.center;
        Vector3 sideCenter = new Vector3(bounds.center.x, type == KartPartType.Rear ? rear.GetWheelBase().y : front.GetWheelBase().y, bounds.center.z);
        result.radius = (bounds.center - sideCenter).magnitude;
        result.height = bounds.size.x;
        result.direction = 0;

        return result;
    }

    /// <summary>
    /// Entries are ordered front wheels, body, then rear wheels.
    /// </summary>
    public List<KartBuildColliderInfo> GetKartColliderInfo()
    {
        return new List<KartBuildColliderInfo>()
        {
            GetWheelColliderInfo(KartPartType.Front),
            GetBodyColliderInfo(kartBodyContainer, kartFrontWheelsContainer, kartRearWheelsContainer),
            GetWheelColliderInfo(KartPartType.Rear)
        };
    }

    public Bounds GetKartOnKartColliderInfo()
    {
        Bounds container = GetContainerBoundingBox(kartBodyContainer);
        return container;
    }

    /// <summary>
    /// Falls back to 0 when the rear left wheel is missing or destroyed.
    /// </summary>
    public float GetWorldScale()
    {
        if (wheelRearL != null)
        {
            return wheelRearL.GetWorldScale();
        }
        return 0.0f;
    }

    /// <summary>
    /// The box starts with zero size at the container position, so the container origin always lies
    /// inside the result. A part with bounds from z 1.5 to 2.5 under a container at the origin
    /// yields z 0 to 2.5. Inactive children are skipped by GetComponentsInChildren.
    /// </summary>
    public Bounds GetContainerBoundingBox(Transform container)
    {
        Bounds containerBounds = new Bounds(container.position, Vector3.zero);
        KartPart[] kp = container.GetComponentsInChildren<KartPart>();
        for (int i = 0; i < kp.Length; i++)
        {
            containerBounds.Encapsulate(kp[i].GetBounds());
        }

        return containerBounds;
    }

    /// <summary>
    /// Uses the same seeding, with the kart root position as the starting point, so it needs the
    /// kartTransform that InitKart sets.
    /// </summary>
    public Bounds GetKartBoundingBox()
    {
        Bounds kartBounds = new Bounds(kartTransform.transform.position, Vector3.zero);
        kartBounds.Encapsulate(cockpit.GetBounds());
        kartBounds.Encapsulate(rear.GetBounds());
        kartBounds.Encapsulate(front.GetBounds());
        kartBounds.Encapsulate(wheelFrontL.GetBounds());
        kartBounds.Encapsulate(wheelFrontR.GetBounds());
        kartBounds.Encapsulate(wheelRearL.GetBounds());
        kartBounds.Encapsulate(wheelRearR.GetBounds());
        if (spoiler)
            kartBounds.Encapsulate(spoiler.GetBounds());

        return kartBounds;
    }

    /// <summary>
    /// Equivalent to the bounds centre, taken from a freshly computed box each call.
    /// </summary>
    public Vector3 GetKartCenterPoint()
    {
        Bounds kartBounds = GetKartBoundingBox();

        Vector3 center = (kartBounds.min + kartBounds.max) * 0.5f;

        return center;
    }

    /// <summary>
    /// Object.Destroy is deferred to the end of the frame and removes only the body container and
    /// what is parented under it.
    /// </summary>
    public void DestroyBuild()
    {
        if (kartBodyContainer)
            Object.Destroy(kartBodyContainer.gameObject);
    }

    /// <summary>
    /// Each gathered mesh is split into one world-space object per material slot, and the pieces
    /// are grouped by material. Each non-transparent group is then fused into a single mesh. The
    /// original filters and renderers are removed, so the geometry is not drawn twice.
    /// </summary>
    private void MergeKartMeshes()
    {
        MeshFilter[] meshes = GetKartMeshFilters();
        Dictionary<Material, List<GameObject>> materialSeparatedMeshesDictionary = new Dictionary<Material, List<GameObject>>();

        combineMeshes = new GameObject("Meshes").transform;
        combineMeshes.SetParent(kartBodyContainer);

        foreach (MeshFilter mf in meshes)
        {
            MeshRenderer mr = mf.GetComponent<MeshRenderer>();

            for (int i = 0; i < mr.sharedMaterials.Length; i++)
            {
                // Empty slots and Unity's "Default-Material" are left out of the merge.
                if (mr.sharedMaterials[i] == null || mr.sharedMaterials[i].name == "Default-Material") continue;

                if (!materialSeparatedMeshesDictionary.ContainsKey(mr.sharedMaterials[i]))
                {
                    materialSeparatedMeshesDictionary.Add(mr.sharedMaterials[i], new List<GameObject>());
                }

                GameObject temp = SeparatedMesh2(mf, mr, i);
                temp.transform.SetParent(combineMeshes);

                materialSeparatedMeshesDictionary[mr.sharedMaterials[i]].Add(temp);
            }
            Object.Destroy(mf);
            Object.Destroy(mr);
        }

        Transform fromMat = new GameObject("Combined").transform;

        foreach (KeyValuePair<Material, List<GameObject>> meshPart in materialSeparatedMeshesDictionary)
        {
            // Groups whose shader RenderType tag is "Transparent" stay as separate objects instead
            // of being combined.
            if (meshPart.Key.GetTag("RenderType", true) == "Transparent")
            {
                foreach (GameObject go in meshPart.Value)
                {
                    go.transform.SetParent(combineMeshes);
                }
                continue;
            }

            GameObject goTemp = new GameObject(meshPart.Key.name);
            MeshFilter mfTemp = goTemp.AddComponent<MeshFilter>();
            MeshRenderer mrTemp = goTemp.AddComponent<MeshRenderer>();

            // The identity matrix is enough here because the per-slot pieces already hold
            // world-space vertices.
            CombineInstance[] combine = new CombineInstance[meshPart.Value.Count];

            for (int i = 0; i < meshPart.Value.Count; i++)
            {
                MeshFilter mf = meshPart.Value[i].gameObject.GetComponent<MeshFilter>();

                combine[i] = new CombineInstance
                {
                    mesh = mf.mesh,
                    subMeshIndex = 0,
                    transform = Matrix4x4.identity
                };

                // The intermediate piece is removed at once, as its mesh data has just been
                // captured for combining.
                Object.DestroyImmediate(mf.gameObject);
            }

            Mesh m = new Mesh();
            // mergeSubMeshes = true yields a single submesh, so the one material of this group
            // covers the whole result.
            m.CombineMeshes(combine, true, true);
            mfTemp.mesh = m;
            mrTemp.material = meshPart.Key;
            goTemp.transform.SetParent(fromMat);
        }

        // worldPositionStays = false keeps the local transform values of "Combined" under the
        // holder.
        fromMat.SetParent(combineMeshes, false);
    }

    /// <summary>
    /// Only the cockpit's first mesh filter and its direct children are taken. Front and spoiler
    /// contribute all their filters when not animated, and only their first one when they are. The
    /// rear always adds its first filter, plus its direct children only when it is not animated.
    /// Wheel meshes are never included.
    /// </summary>
    private MeshFilter[] GetKartMeshFilters()
    {
        List<MeshFilter> mf = new List<MeshFilter>();

        MeshFilter tempMF = cockpit.gameObject.GetComponentInChildren<MeshFilter>();

        mf.Add(tempMF);

        foreach (Transform child in tempMF.transform)
        {
            MeshFilter tempMeshFilter = child.GetComponent<MeshFilter>();
            if (tempMeshFilter != null)
            {
                mf.Add(tempMeshFilter);
            }
        }

        if (front.animControl == null)
        {
            mf.AddRange(front.gameObject.GetComponentsInChildren<MeshFilter>());
        }
        else
        {
            mf.Add(front.gameObject.GetComponentInChildren<MeshFilter>());
        }

        MeshFilter rearMeshFilter = rear.gameObject.GetComponentInChildren<MeshFilter>();
        mf.Add(rearMeshFilter);
        
        if (rear.animControl == null)
        {
            foreach (Transform child in rearMeshFilter.transform)
            {
                // The spoilerHelper child is skipped because the spoiler's filters are gathered by
                // the branch below.
                if (child == rear.spoilerHelper)
                    continue;

                MeshFilter tempMeshFilter = child.GetComponent<MeshFilter>();
                if (tempMeshFilter != null)
                {
                    mf.Add(tempMeshFilter);
                }
            }
        }

        if (spoiler && spoiler.animControl == null)
        {
            mf.AddRange(spoiler.gameObject.GetComponentsInChildren<MeshFilter>());
        }
        else if (spoiler)
        {
            mf.Add(spoiler.gameObject.GetComponentInChildren<MeshFilter>());
        }

        

        return mf.ToArray();

    }

    private static GameObject SeparatedMesh(MeshFilter filterFrom, MeshRenderer renderFrom, int submesh)
    {
        GameObject go = new GameObject(filterFrom.name);
        MeshFilter mf = go.AddComponent<MeshFilter>();
        MeshRenderer r = go.AddComponent<MeshRenderer>();

        Transform temp = filterFrom.transform.parent;

        Vector3 startingScale = filterFrom.transform.localScale;

        filterFrom.transform.SetParent(null);

        Vector3 outOfFormScale = filterFrom.transform.localScale;
        Quaternion startingRotation = filterFrom.transform.rotation;
        Vector3 startingPos = filterFrom.transform.position;

        filterFrom.transform.position = Vector3.zero;
        filterFrom.transform.rotation = Quaternion.identity;
        filterFrom.transform.localScale = Vector3.one;

        CombineInstance combine = new CombineInstance
        {
            mesh = filterFrom.sharedMesh,
            subMeshIndex = submesh,
            transform = Matrix4x4.identity
        };

        Mesh m = new Mesh();
        m.CombineMeshes(new CombineInstance[] { combine }, true, false);

        mf.mesh = m;
        r.material = renderFrom.sharedMaterials[submesh];

        filterFrom.transform.SetParent(temp);
        filterFrom.transform.position = startingPos;
        filterFrom.transform.rotation = startingRotation;
        filterFrom.transform.localScale = startingScale;
        go.transform.position = startingPos;
        go.transform.rotation = startingRotation;
        go.transform.localScale = outOfFormScale;


        return go;
    }

    /// <summary>
    /// Copies one submesh with the source transform's localToWorldMatrix baked into the vertices.
    /// The new object keeps its default transform, so the copy sits at the source's world
    /// placement, and its material comes from the same slot.
    /// </summary>
    private static GameObject SeparatedMesh2(MeshFilter filterFrom, MeshRenderer renderFrom, int submesh)
    {
        GameObject go = new GameObject(filterFrom.name);
        MeshFilter mf = go.AddComponent<MeshFilter>();
        MeshRenderer r = go.AddComponent<MeshRenderer>();

        CombineInstance combine = new CombineInstance
        {
            mesh = filterFrom.sharedMesh,
            subMeshIndex = submesh,
            transform = filterFrom.transform.localToWorldMatrix
        };

        Mesh m = new Mesh();
        m.CombineMeshes(new CombineInstance[] { combine }, true, true);

        mf.mesh = m;
        r.material = renderFrom.sharedMaterials[submesh];

        return go;
    }

    /// <summary>
    /// The spoiler entry may be null and is passed on as is. Every transform KartLod returns is
    /// deactivated, so the LOD objects start hidden.
    /// </summary>
    private void CreateLod()
    {
        KartPart[] parts = new KartPart[]
        {
            cockpit,
            front,
            rear,
            spoiler,
            wheelFrontL,
            wheelFrontR,
            wheelRearL,
            wheelRearR
        };

        Transform[] lodTranforms = KartLod.CreateLod(kartBodyContainer, kartTransform, color, parts);
        foreach (Transform t in lodTranforms)
        {
            t.gameObject.SetActive(false);
        }

    }
}
