/*
 * Stores a track piece's design-time definition as a ScriptableObject asset: connector layouts,
 * widths, type flags, presentation assets and occupation grids. The grids persist as compacted
 * strings. The array properties decode those strings on demand and re-encode them on assignment,
 * so writing through the setters keeps the string fields and the cached arrays consistent.
 */
using UnityEngine;

[System.Serializable]
public class TrackPartInfoEntity : ScriptableObject
{
    public int id;

    public string labelName;
    public bool isStartline;
    public TrackPartWidth width;
    public TrackPartWidth endWidth;

    [EnumFlag]
    public TrackPartType type;
    public TrackPartConnector[] pivots;
    public TrackPartConnector[] targets;

    public float length;

    public Texture2D icon;
    public Texture2D sign;

    public GameObject guardrail;
    public GameObject waypoint;

    public string tileOccupationCompacted;
    public string detailedOccupationCompacted;

    [Header("Stats")]
    public bool isStraight;
    public bool isCurve;
    public bool isCorner;
    public bool isLoop;
    public bool isTwist;

    [Header("Customized")]
    public bool hasInverse;
    public int customInverseId;
    public int customIdMesh;
    public Vector3 customInvertOffset;

    private byte[,,] occupationArray = null;
    private byte[,,] detailedOccupationArray = null;

    internal bool isWidthConnector => type == TrackPartType.Connector;
    internal bool isHeight => (type & TrackPartType.Height) == TrackPartType.Height;
    internal bool isBifurcation => targets.Length > 1 || pivots.Length > 1;
    /// <summary>
    /// With no inverse this is the part's own id. Otherwise a nonzero customInverseId wins, else
    /// the negated id: id 12 with hasInverse set and no custom id gives -12.
    /// </summary>
    internal int InverseId => !hasInverse ? id : customInverseId != 0 ? customInverseId : -id;

    /// <summary>
    /// With no targets, a new connector at the origin with zero rotation is returned.
    /// </summary>
    internal TrackPartConnector mainTarget { get => (targets == null || targets.Length == 0) ? new TrackPartConnector() : targets[0]; }

    internal byte[,,] OccupationArray { get => GetOccupationArray(); set { occupationArray = value; tileOccupationCompacted = OccupationBase.ConvertByteArrayToString(occupationArray); } }
    internal byte[,,] DetailedOccupationArray { get => GetOccupationDetailedArray(); set { detailedOccupationArray = value; detailedOccupationCompacted = OccupationBase.ConvertByteArrayToString(detailedOccupationArray); } }

    /// <summary>
    /// Copies shared settings from another entity under a ".Left" label. Each target is cloned into
    /// a new connector object, so later edits don't reach the source. The id, pivots, sign,
    /// occupation strings, stats and custom fields are left unchanged.
    /// </summary>
    public void MakeLeftOf(TrackPartInfoEntity right)
    {
        labelName = right.labelName + ".Left";
        isStartline = right.isStartline;
        width = right.width;
        endWidth = right.endWidth;
        type = right.type;
        targets = new TrackPartConnector[right.targets.Length];
        for (int i = 0; i < targets.Length; i++)
        {
            targets[i] = new TrackPartConnector(){
                position = right.targets[i].position, 
                rotation = right.targets[i].rotation
            };
        }
        length = right.length;
        icon = right.icon;
        waypoint = right.waypoint;
        guardrail = right.guardrail;
    }
    private byte[,,] GetOccupationArray()
    {
        // Outside play mode the string is decoded on every read, so edits to it show up at once;
        // during play the first decode is cached.
        if (occupationArray == null || !g_Globals.IsPlaying)
            occupationArray = TrackPartOccupation.GetOccupationArray(this.tileOccupationCompacted);

        return occupationArray;
    }
    private byte[,,] GetOccupationDetailedArray()
    {
        if (detailedOccupationArray == null || !g_Globals.IsPlaying)
            detailedOccupationArray = TrackPartOccupation.GetOccupationDetailed(this.detailedOccupationCompacted);
        return detailedOccupationArray;
    }
}
