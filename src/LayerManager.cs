// Physics layer numbers of the project (Unity's built-in ones up to UI = 5, the project's from 8) and the layer masks built from them.
public static class LayerManager
{
	// Layers
	public static readonly int UI = 5;
	/// <summary>
	/// Track through ShadowLayer take the numbers 8 to 23 with none skipped; each must match the
	/// layer at that index in the project's layer settings, since every mask below shifts 1 by
	/// these values.
	/// </summary>
	public static readonly int Track = 8;
	public static readonly int Ground = 9;
	public static readonly int Walls = 10;
	public static readonly int RaceableObject = 11;
	public static readonly int TrackObjects = 12;
	public static readonly int Karts = 13;
	public static readonly int KartCollision = 14;
	public static readonly int KartVisual = 15;
	public static readonly int GhostKart = 16;
	public static readonly int UI_Orthographic = 17;
	public static readonly int GhostKartCheckpoint = 18;
	public static readonly int TrackPartCulled = 19;
	public static readonly int AiOffroad = 20;
	public static readonly int TrackEditor = 21;
	public static readonly int Grid = 22;
	public static readonly int ShadowLayer = 23;

	// Masks of one layer
	public static readonly int TrackMask = 1 << Track;
	public static readonly int GroundMask = 1 << Ground;
	public static readonly int WallsMask = 1 << Walls;
	public static readonly int RaceableObjectMask = 1 << RaceableObject;
	public static readonly int GridMask = 1 << Grid;
	public static readonly int TrackEditorMask = 1 << TrackEditor;
	public static readonly int ShadowLayerMask = 1 << ShadowLayer;
	/// <summary>
	/// Same value as TrackMask, so occupancy tests see only the Track layer.
	/// </summary>
	public static readonly int OccupationTestMask = TrackMask;

	// Masks of several layers
	public static readonly int TrackPartMeshMask = TrackMask | 1 << TrackPartCulled;
	public static readonly int CullingTracksMask = TrackPartMeshMask;
	public static readonly int AllTrackMask = TrackPartMeshMask;
	/// <summary>
	/// Track and Ground give 256 | 512 = 768; RaceableMask adds RaceableObject's 2048 for 2816.
	/// </summary>
	public static readonly int NoObjectReceableMask = TrackMask | GroundMask;
	public static readonly int RaceableMask = NoObjectReceableMask | RaceableObjectMask;
	public static readonly int TrackObjectsMask = 1 << TrackObjects | RaceableObjectMask;
	public static readonly int TrackObjectsCompleteMask = TrackObjectsMask | TrackMask;
	public static readonly int SelectableTrackObjectsMask = TrackObjectsCompleteMask;
	public static readonly int AIVisibleMask = TrackObjectsMask;
	/// <summary>
	/// Walls and plain TrackObjects only; unlike TrackObjectsMask it leaves out RaceableObject.
	/// </summary>
	public static readonly int EnemyObstacleHitMask = WallsMask | 1 << TrackObjects;
	public static readonly int RoadEditorMask = TrackMask | TrackEditorMask;
	/// <summary>
	/// Includes the Karts layer but not KartCollision or KartVisual.
	/// </summary>
	public static readonly int MoveCameraMask = TrackMask | GroundMask | GridMask | 1 << Karts;
}
