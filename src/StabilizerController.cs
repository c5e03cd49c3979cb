/*
 * Places stabilizer points on a kart's base plane and, on each StabilizedNormal call, combines
 * per-stabilizer cast results into a track normal, a minimum ground distance, a touch count and a
 * ground contact center. Stabilizers come from existing children in Awake, or from one of the
 * Create methods, which replace the array. The cast slots are allocated once in Awake, so
 * StabilizedNormal can handle at most eight stabilizers. When any cast lands on a ramp, only the
 * ramp casts are used. An optional front stabilizer adds extra normal weight when no hit involved
 * a raceable object. CastForWheel depends on the slot order set up by CreateWheelsStabilizers.
 */
using UnityEngine;
using System;

public class StabilizerController : KartMonoBehaviour
{
    /// <summary>
    /// The front cast reaches twice as far as the regular casts.
    /// </summary>
    private const float FRONT_STABLIZER_RANGE_MULT = 2f;
    /// <summary>
    /// Largest weight the front cast can add to the normal, reached at zero hit distance.
    /// </summary>
    private const float FRONT_STABLIZER_MULT = 0.65f;

    /// <summary>
    /// Read only while stabilizers are created. Awake resets it to false after it has decided
    /// whether child stabilizers stay visible.
    /// </summary>
    public bool debugMode = false;

    private Transform[] m_stabilizers;

    //front stabilizer which adds orientation
    private Transform m_frontStablizer;

    private Transform m_hookStablizer;
    
    /// <summary>
    /// One result slot per stabilizer index. Each slot is passed by ref to
    /// TrackPartUtils.TrackNormalWithDistance on every StabilizedNormal call.
    /// </summary>
    private RacePhysicCastResult[] m_casts;
    /// <summary>
    /// Set to nulls at the start of each StabilizedNormal, then filled with references to the
    /// m_casts entries that landed on a ramp.
    /// </summary>
    private RacePhysicCastResult[] m_castsInRamps;
    private RacePhysicCastResult m_frontCast;
    [SerializeField]
    private int m_touchCount = 0;
    internal Vector3 m_trackNormal { get; private set; }
    internal float m_trackDistanceMin { get; private set; }
    internal float m_trackStabilizedDist { get; private set; }
    internal bool m_onTrack { get; private set; }
    /// <summary>
    /// Average hit point of all casts that hit something, or zero when none did.
    /// </summary>
    public Vector3 m_groundTouchPosCenter;

    /// <summary>
    /// Fraction of stabilizers touching the ground, for example 3 of 4 gives 0.75.
    /// </summary>
    internal float TouchPercent { get{  return ((float)m_touchCount / (float)m_stabilizers.Length); } }
    private void Awake()
    {
        // Children are used as stabilizers only when no array existed before Awake. They are
        // deactivated unless debugMode was already set.
        if (m_stabilizers == null && (this.transform.childCount > 0))
        {
            m_stabilizers = new Transform[this.transform.childCount];

            for (int i = 0; i < transform.childCount; ++i)
            {
                m_stabilizers[i] = transform.GetChild(i);

                if (!debugMode)
                    transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        debugMode = false;

        // Eight slots cap how many stabilizers StabilizedNormal can process. The ramp list below
        // is the same size, so it can never overflow.
        m_casts = new RacePhysicCastResult[8]; //minimum casts * x for the ramp casts + 1 for bottom cast
        for (int i = 0; i < m_casts.Length; ++i)
        {
            m_casts[i] = new RacePhysicCastResult();
        }

        m_castsInRamps = new RacePhysicCastResult[m_casts.Length]; //minimum casts * x for the ramp casts + 1 for bottom cast

        m_frontCast = new RacePhysicCastResult();
    }

    public int GetStabilizersCount()
    {
        return m_stabilizers.Length;
    }

    /// <summary>
    /// Builds a densityX by densityZ grid across the XZ footprint of the bounds, at local height
    /// zero. Both densities must be above one because the spacing divides by density minus one. For
    /// example, bounds x from -1 to 1 with densityX 3 place points at -1, 0 and 1.
    /// </summary>
    public void CreateBoundsStabilizers(Bounds bounds, int densityX, int densityZ)
    {
        if (densityX <= 1 || densityZ <= 1)
        {
            Console.LogError("Stabilizers could not be created! Densities must be greater than 1!");
            return;
        }

        m_stabilizers = new Transform[densityX * densityZ];
        
        var xMin = bounds.min.x;
        var zMin = bounds.min.z;
        var xPart = bounds.size.x / (densityX - 1);
        var zPart = bounds.size.z / (densityZ - 1);

        for (int i = 0; i < (densityX); ++i)
        {
            for (int j = 0; j < (densityZ); ++j)
            {
                Transform s = new GameObject("stabilizer " + i + "-" + j).transform;

                // In debug mode a small visible sphere becomes the stabilizer instead of the empty
                // object.
                if (debugMode)
                {
                    s = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
                    s.localScale = Vector3.one * 0.1f; //matching the helpers scale
                }

                s.position = new Vector3(xMin + xPart * i, 0.0f, zMin + zPart * j);
                s.SetParent(this.transform);
                // The world position is set first and then the point is parented, which keeps its
                // XZ under the kart. Zeroing local Y then puts every point on the kart's base
                // plane.
                s.localPosition = new Vector3(s.localPosition.x, 0.0f, s.localPosition.z);

                // Index i + densityX * j gives each grid point a unique slot. For example, with
                // densityX 3, point i 2, j 1 goes to slot 5.
                m_stabilizers[i + densityX * j] = s;
            }
        }
    }

    /// <summary>
    /// Places the front stabilizer at the front-center edge of the bounds (max Z) on the base
    /// plane, rotated 270 degrees about X. Places the hook point half a unit above and ahead of it
    /// in local space.
    /// </summary>
    public void CreateExtraStabilizers(Bounds bounds)
    {
        //front stabilizer only for orientation first
        m_frontStablizer = new GameObject("frontStablizer").transform;
        m_frontStablizer.position = new Vector3((bounds.min.x + bounds.max.x) * 0.5f, 0.0f, bounds.max.z);
        m_frontStablizer.SetParent(this.transform);
        m_frontStablizer.localPosition = new Vector3(m_frontStablizer.localPosition.x, 0.0f, m_frontStablizer.localPosition.z);
        m_frontStablizer.rotation *= Quaternion.Euler(270, 0, 0);

        //hook stabilizer for simulation of skateboard connection to ground
        m_hookStablizer = new GameObject("hookStablizer").transform;
        m_hookStablizer.SetParent(this.transform);
        m_hookStablizer.localPosition = m_frontStablizer.localPosition + new Vector3(0.0f, 0.5f, 0.5f);
    }

    /// <summary>
    /// The order rear right, rear left, front right, front left must match the slots that
    /// CastForWheel returns.
    /// </summary>
    public void CreateWheelsStabilizers(KartBuild build)
    {
        m_stabilizers = new Transform[4];

        CreateWheelStabilizer(build.wheelRearR, 0);
        CreateWheelStabilizer(build.wheelRearL, 1);
        CreateWheelStabilizer(build.wheelFrontR, 2);
        CreateWheelStabilizer(build.wheelFrontL, 3);
    }

    void CreateWheelStabilizer(KartWheel wheel, int index)
    {
        Transform s = new GameObject("stabilizer " + index).transform;

        if (debugMode)
        {
            s = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
            s.localScale = Vector3.one * 0.1f; //matching the helpers scale
        }

        s.position = wheel.helper.position;
        s.SetParent(this.transform);
        s.localPosition = new Vector3(s.localPosition.x, 0.0f, s.localPosition.z);

        // Stores the vertical offset from the wheel helper to its stabilizer, measured after the
        // stabilizer has been dropped to local height zero.
        wheel.stabilizerPivotDistance = s.position.y - wheel.helper.position.y;

        m_stabilizers[index] = s;
    }

    /// <summary>
    /// Resets all outputs, runs a cast from every stabilizer, then adds up hit normals, touches,
    /// the nearest distance and the contact center. A maxRaceableObjectDistance of zero or less
    /// falls back to maxDistance. m_trackDistanceMin stays at maxDistance unless a hit is closer,
    /// and the normal is zero when nothing was added.
    /// </summary>
    public void StabilizedNormal(float touchDistance, float maxDistance, float maxRaceableObjectDistance = -1)
    {
        Vector3 globalNormal = Vector3.zero;
        m_trackDistanceMin = maxDistance;
        m_onTrack = false;
        m_touchCount = 0;
        m_groundTouchPosCenter = Vector3.zero;
        m_trackStabilizedDist = 0.0f;

        if (maxRaceableObjectDistance <= 0)
        {
            maxRaceableObjectDistance = maxDistance;
        }

        for(int i = 0; i < m_castsInRamps.Length; ++i)
        {
            m_castsInRamps[i] = null;
        }

        int rampCasts = 0;
        for (int i = 0; i < m_stabilizers.Length; i++)
        {
            TrackPartUtils.TrackNormalWithDistance(ref m_casts[i], m_stabilizers[i].transform, maxDistance, maxRaceableObjectDistance, true);

            if (m_casts[i].onRamp)
            {
                m_castsInRamps[rampCasts++] = m_casts[i];
            }
        }

        // When any cast is on a ramp, only ramp casts count. The unused tail of m_castsInRamps is
        // null and is skipped in the loop below.
        RacePhysicCastResult[] listOfCasts = rampCasts > 0 ? m_castsInRamps : m_casts;

        int hitsFound = 0;
        bool containsRacableObjHit = false;
        for (int i = 0; i < m_stabilizers.Length; i++)
        {
            RacePhysicCastResult cast = listOfCasts[i];

            if (cast == null || !cast.hitFound)
                continue;

            if (cast.containsRaceableObjHit)
                containsRacableObjHit = true;

            hitsFound++;

            // A hit at 0.3 with a touchDistance of 0.5 counts as touching and raises the touch
            // count.
            if (cast.hit.distance < touchDistance)
            {
                cast.isTouching = true;
                m_touchCount++;
            }

            if (cast.hit.distance < m_trackDistanceMin)
                m_trackDistanceMin = cast.hit.distance;

            // With a ramp range of 2, a hit at 1.5 adds its normal at weight 0.5, and a hit at 0.5
            // adds it at weight 1 after clamping.
            if (cast.onRamp)
            {
                //the closer we are to the minDistance Range the higher the normal will be to close that gap
                globalNormal += cast.hit.normal * Mathf.Clamp01(maxRaceableObjectDistance-cast.hit.distance);
            }
            else
            {
                globalNormal += cast.hit.normal;
            }
            // One hit that is not on the Ground layer is enough to mark the kart as on track.
            m_onTrack |= !cast.onOffroad;

            m_groundTouchPosCenter += cast.hit.point;
        }

        // The guard avoids dividing by zero, so with no hits the center stays at zero.
        if (hitsFound > 0)
            m_groundTouchPosCenter /= (float)hitsFound;

        //check if frontstabilizer exists
        if (!containsRacableObjHit && m_frontStablizer != null)
        {
            var minFrontRange = maxDistance * FRONT_STABLIZER_RANGE_MULT;
            var minFrontRaceableDist = maxRaceableObjectDistance * FRONT_STABLIZER_RANGE_MULT;
            TrackPartUtils.TrackNormalWithDistance(ref m_frontCast, m_frontStablizer, minFrontRange, minFrontRaceableDist, false);

            // The boost falls linearly from 0.65 at distance zero to zero at the full front range.
            // For example, maxDistance 1 gives a range of 2, and a hit at 1 gives 0.325.
            if (m_frontStablizer != null && m_frontCast.hitFound)
            {
                //the closer we are to the minDistance Range the higher the normal will be to close that gap
                var normalBoost = FRONT_STABLIZER_MULT * ((minFrontRange - m_frontCast.hit.distance) / minFrontRange);
                Vector3 frontAdditionalNormal = m_frontCast.hit.normal * normalBoost;

                // The stabilized distance is that same boost times 0.15, so 0.325 gives about
                // 0.049. It stays zero when the front cast is skipped or misses.
                m_trackStabilizedDist = FRONT_STABLIZER_MULT * ((minFrontRange - m_frontCast.hit.distance) / minFrontRange) * .15f;

                globalNormal += frontAdditionalNormal;
            }
        }

        // Normalizing makes the sum a unit direction. A zero sum stays zero.
        m_trackNormal = globalNormal.normalized;
    }

    /// <summary>
    /// Maps a wheel to the cast slot filled for it by the four-wheel layout. Any type other than
    /// RearWheel is treated as a front wheel.
    /// </summary>
    internal RacePhysicCastResult CastForWheel(KartWheel wheel)
    {
        if (wheel.type == KartPartType.RearWheel)
        {
            if (wheel.wheelPosition == WheelPosition.Right)
            {
                return m_casts[0];
            }
            else
            {
                return m_casts[1];
            }
        }
        else
        {
            if (wheel.wheelPosition == WheelPosition.Right)
            {
                return m_casts[2];
            }
            else
            {
                return m_casts[3];
            }
        }
    }

    void OnDrawGizmos()
    {
    }
}
