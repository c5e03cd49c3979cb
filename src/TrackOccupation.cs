/*
 * Builds and queries voxel occupation grids for a track made of parts. GenerateOccupations
 * rasterizes each part's occupation bytes into a coarse 3D world grid that stores a bitmask per
 * cell. It also rasterizes ground-level footprints into a finer grid that stores 8 bit-rows per
 * cell. A manager thread then waits for that base pass and starts two workers: one grows a layered
 * scenery map around occupied cells, the other dilates the fine grid into 2D bolded masks and
 * computes an offroad ratio. The static flags isBaseOccsDone, isSceneryOccDone, isWallOccDone and
 * stopAllThereads coordinate these threads. Queries test part placement against the coarse grid,
 * and the world grid and bolded mask round-trip through compressed Base64 strings.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;

internal static class TrackOccupation
{
	/// <summary>
	/// The coarse grid spans 2*24+1 = 49 cells on X and Z and 13 on Y; with worldOccOffset at
	/// (24,0,24), index 24 maps to world origin through GridInWorldPosition.
	/// </summary>
	internal const int GRID_DIMS_X = 24;
	internal const int GRID_DIMS_Y = 12;
	internal const int GRID_DIMS_Z = 24;

	/// <summary>
	/// Number of rings grown by GenerateOccupationForScenery: occupied cells hold 1, the first ring
	/// 2, the second 3.
	/// </summary>
	internal const int BOLD_OCC_SCENERY = 2;
	/// <summary>
	/// Number of dilation passes in BoldDetailedOccupation, and the margin added around occupied
	/// detailed cells when computing the occDet rectangle.
	/// </summary>
	internal static int BOLD = 8;

	private const float TILE_SIZE = 5f;
	/// <summary>
	/// Each coarse cell splits into 8x8 detailed sub-cells; one byte holds one row of 8 sub-cells
	/// as bits.
	/// </summary>
	private const int	DETAILED_SIZE = 8;

	/// <summary>
	/// Indexed [x, z, row]; bit j of a row byte is sub-column j.
	/// </summary>
	private static byte[,,]		worldDetailedOccupation;

	internal static byte[,,]	worldOccupation { get; private set; }
	/// <summary>
	/// Both masks are at detailed resolution with one extra coarse cell of border per side,
	/// (49+2)*8 = 408 on each axis.
	/// </summary>
	internal static bool[,] occupationDetailedBolded { get; private set; }
	internal static bool[,] occupationDetailedBolded2 { get; private set; }
	private static byte[,,]		occupationForScenery;

	/// <summary>
	/// Half-open rectangle [min, max) that bounds occupied detailed cells padded by BOLD and
	/// clamped to the mask; dilation and counting loops scan only inside it.
	/// </summary>
	internal static int occDetMinX { get; private set; }
	internal static int occDetMaxX { get; private set; }
	internal static int occDetMinZ { get; private set; }
	internal static int occDetMaxZ { get; private set; }

	internal static UnityEngine.Vector3 worldOccOffset	{ get { return new UnityEngine.Vector3(GRID_DIMS_X, 0, GRID_DIMS_Z); } }
	internal static UnityEngine.Vector3 trackCenter		{ get; private set; }

	/// <summary>
	/// Incremented before the bounds check, so tiles that fall outside the grid are still counted.
	/// </summary>
	internal static int tilesOccupated			{ get; private set; }
	/// <summary>
	/// Bolded detailed cells divided by raw detailed bits; for example 100 raw bits that dilate to
	/// 400 cells give 4.
	/// </summary>
	internal static float offroadRatio			{ get; private set; }

	private static Transform debugContainer;

	/// <summary>
	/// Polled by the manager loop and by the scenery and bolding loops; setting it true makes them
	/// return early.
	/// </summary>
	internal static bool stopAllThereads;
	private static bool isBaseOccsDone;
	private static bool isSceneryOccDone, isWallOccDone;

	internal static bool IsOccupationGenered	{ get; private set; }

	/// <summary>
	/// Setting stopAllThereads here makes running workers bail out and the manager loop exit with
	/// IsOccupationGenered left false.
	/// </summary>
	internal static void ClearAll()
	{
		isWallOccDone = isSceneryOccDone = isBaseOccsDone = false;
		stopAllThereads = true;
		ClearGeneration();

		trackBounds.size = UnityEngine.Vector3.zero;
	}

	/// <summary>
	/// Nulling these arrays makes HasToRecreate return true, so the next GenerateOccupations
	/// rebuilds everything.
	/// </summary>
	internal static void ClearGeneration()
	{
		IsOccupationGenered		= false;
		occupationForScenery	= null;
		occupationDetailedBolded = null;
		worldDetailedOccupation	= null;
		worldOccupation = null;

		trackBounds.size	= UnityEngine.Vector3.zero;

		offroadRatio = tilesOccupated = 0;
	}

	private static Bounds trackBounds;
	/// <summary>
	/// The result is cached until regen is requested or the size is zero. Along each axis, a thin
	/// slab sweeps inward from -96 and from +96 tiles toward 0 and stops at the first slab that
	/// overlaps a track-layer collider. The resulting min and max tile indices define the bounds.
	/// Example: hits first at z = -3 and z = 5 give a center z of (−3+5)/2*5 = 5 and a size of 8*5
	/// = 40.
	/// </summary>
	public static Bounds IdentifyTrackBounds(bool regen = false)
	{
		if (regen || trackBounds.size == UnityEngine.Vector3.zero)
		{
			int maxX = 96;
			int minX = -maxX;
			int maxY = 96;
			int minY = -maxY;
			int maxZ = 96;
			int minZ = -maxZ;

			int layerMask = LayerManager.TrackMask;

			Quaternion rot = Quaternion.identity;
			UnityEngine.Vector3 center = new UnityEngine.Vector3(0, 0, 0) * 0.5f;
			// OverlapBox takes half extents, so this slab is 240 x 120 x 12.5 half-size, thin
			// along Z; the following sizes make slabs thin along Y and X.
			UnityEngine.Vector3 size = new UnityEngine.Vector3(96f, 48f, 5f) * 5f * 0.5f;

			// X Z
			for (; minZ <= 0; minZ++)
				if (OccupationBase.IsColliding(Physics.OverlapBox(center + UnityEngine.Vector3.forward * minZ * TILE_SIZE, size, rot, layerMask)))
					break;

			for (; maxZ >= 0; maxZ--)
				if (OccupationBase.IsColliding(Physics.OverlapBox(center + UnityEngine.Vector3.forward * maxZ * TILE_SIZE, size, rot, layerMask)))
					break;

			// X Y
			size = new UnityEngine.Vector3(96f, 5f, 96f) * 5f * 0.5f;

			for (; minY <= 0; minY++)
				if (OccupationBase.IsColliding(Physics.OverlapBox(center + UnityEngine.Vector3.up * minY * TILE_SIZE, size, rot, layerMask)))
					break;

			for (; maxY >= 0; maxY--)
				if (OccupationBase.IsColliding(Physics.OverlapBox(center + UnityEngine.Vector3.up * maxY * TILE_SIZE, size, rot, layerMask)))
					break;

			// Z Y
			size = new UnityEngine.Vector3(5f, 48f, 96f) * 5f * 0.5f;

			for (; minX <= 0; minX++)
				if (OccupationBase.IsColliding(Physics.OverlapBox(center + UnityEngine.Vector3.right * minX * TILE_SIZE, size, rot, layerMask)))
					break;

			for (; maxX >= 0; maxX--)
				if (OccupationBase.IsColliding(Physics.OverlapBox(center + UnityEngine.Vector3.right * maxX * TILE_SIZE, size, rot, layerMask)))
					break;


			// Min and max are tile indices, so both center and size are scaled by TILE_SIZE into
			// world units before the center is snapped.
			trackCenter	= new UnityEngine.Vector3(minX + maxX, minY + maxY, minZ + maxZ) * 0.5f * TILE_SIZE;
			UnityEngine.Vector3 boundSize	= new UnityEngine.Vector3(maxX - minX, maxY - minY, maxZ - minZ) * TILE_SIZE;

			trackCenter			= trackCenter.SnapToGrid();
			trackBounds			= new Bounds(trackCenter, boundSize);
		}

		return trackBounds;
	}

	internal static bool HasToRecreate()
	{
		return	worldOccupation == null ||
				worldDetailedOccupation == null ||
				occupationDetailedBolded == null ||
				occupationForScenery == null;
	}

	/// <summary>
	/// When cached arrays exist, this returns at once with the flag set. Otherwise the coarse and
	/// detailed grids are built synchronously on the caller's thread, and only the derived maps are
	/// built on background threads. IsOccupationGenered stays false until the manager sees all
	/// three done flags.
	/// </summary>
	internal static void GenerateOccupations()
	{
		IsOccupationGenered = false;

		if (!HasToRecreate())
		{
			IsOccupationGenered = true;
			return;
		}

		using (new DebugTimer ("GenerateVoxelWorld"))
			GenerateVoxelWorld();

		Thread occGen = new Thread (ManageOccupationGeneration);
		occGen.Start ();
	}

	/// <summary>
	/// Spins until all three stages report done or stopAllThereads is raised. The two NotStarted
	/// flags become true once their thread is launched, so each worker starts at most once per run.
	/// </summary>
	private static void ManageOccupationGeneration()
	{
		bool stop = true;
		stopAllThereads			= false;
		bool sceneryOccNotStarted	= false;
		bool detailedOccNotStarted	= false;
		isSceneryOccDone	= isWallOccDone = false;

		while (!stopAllThereads)
		{
			if (isBaseOccsDone && !sceneryOccNotStarted)
			{
				Thread occForScenery = new Thread (GenerateOccupationForScenery);
				occForScenery.Start ();
				sceneryOccNotStarted = true;
			}

			if (isBaseOccsDone && !detailedOccNotStarted)
			{
				Thread boldOccForDetail = new Thread(GenerateBoldOccupationDetailed);
				boldOccForDetail.Start();
				detailedOccNotStarted = true;
			}

			if (!stopAllThereads)
				stopAllThereads = isBaseOccsDone && isSceneryOccDone && isWallOccDone == stop;
		}

		// When ClearAll ended the loop, the done flags were reset, so this yields false.
		IsOccupationGenered = isBaseOccsDone && isSceneryOccDone && isWallOccDone;
	}

	//////////////////////////////////////////////////////////////////////////
	// TrackPart Occupation -> World Occupation(byte[,,]) //
	//////////////////////////////////////////////////////////////////////////

	internal static void GenerateVoxelWorld(bool computeDetailed = true)
	{
		worldOccupation = new byte[GRID_DIMS_X * 2 + 1, GRID_DIMS_Y + 1, GRID_DIMS_Z * 2 + 1];
		if (computeDetailed)
			worldDetailedOccupation = new byte[GRID_DIMS_X * 2 + 1, GRID_DIMS_Z * 2 + 1, DETAILED_SIZE];
		tilesOccupated = 0;

		List<TrackPart> allPieces = TrackBehaviour.instance.trackParts;

		for (int i = 0; i < allPieces.Count; i++)
			PartRelativeOccupationToWorld(allPieces[i], computeDetailed);

		// The manager thread reads this flag; GenerateOccupations starts that thread only after
		// this method returns, so the flag is already set by then.
		isBaseOccsDone = true;
	}

	private static void PartRelativeOccupationToWorld(TrackPart part, bool computeDetailed)
	{
		// Each nonzero local byte at (x,y,z) is shifted by localOccOffset, rotated by the part
		// rotation, and moved to part.gridPosition. The result is then rounded to a world cell,
		// and cells outside the grid are logged and skipped.
		byte[,,] occArr = part.Entity.OccupationArray;
		for (int x = 0; x < occArr.GetLength(0); x++)
		{
			for (int z = 0; z < occArr.GetLength(2); z++)
			{
				UnityEngine.Vector3 relativePos = UnityEngine.Vector3.zero;
				for (int y = 0; y < occArr.GetLength(1); y++)//allTiles in Y
				{
					if (occArr[x, y, z] != 0)
					{
						relativePos = part.gridPosition + part.transform.rotation * (new UnityEngine.Vector3(x, y, z) - TrackPartOccupation.localOccOffset);
						tilesOccupated++;

						int worldX = Mathf.RoundToInt(relativePos.x);
						int worldY = Mathf.RoundToInt(relativePos.y);
						int worldZ = Mathf.RoundToInt(relativePos.z);

						if (worldX < 0 || worldX >= worldOccupation.GetLength(0) ||
							worldY < 0 || worldY >= worldOccupation.GetLength(1) ||
							worldZ < 0 || worldZ >= worldOccupation.GetLength(2))
						{
							Debug.LogError("Out of bounds = " + relativePos);
							continue;
						}

						// OR merges bits from overlapping parts instead of overwriting them.
						worldOccupation[worldX, worldY, worldZ] |= RotateTileOcc(part.transform.rotation, occArr[x, y, z]);
					}
				}

				// Detailed occupation is 2D, so it is added once per (x,z) column after the Y
				// loop.
				if (!computeDetailed)
					continue;

				// Ground-level parts stamp their footprint with their own position and rotation.
				if (MathUtils.AreEqual(part.transform.position.y, 0))
				{
					relativePos = part.gridPosition + part.transform.rotation * (new UnityEngine.Vector3(x, 0, z) - TrackPartOccupation.localOccOffset);
					AddDetailedOcc(Mathf.RoundToInt(relativePos.x), Mathf.RoundToInt(relativePos.z), x, z,
								   part.transform.rotation,	part.Entity.DetailedOccupationArray);
				}
				else if (part.Entity.type == TrackPartType.Height)
				{
					if (MathUtils.AreEqual(part.targets[0].transform.position.y, 0))
					{
						if (part.Entity.id % 100 < 10)
						{
							Quaternion rot = Quaternion.Inverse(part.targets[0].rotation);
							relativePos = (part.targets[0].transform.position).InTrackGrid() + rot * (new UnityEngine.Vector3(x, 0, z) - TrackPartOccupation.localOccOffset);
							AddDetailedOcc(Mathf.RoundToInt(relativePos.x), Mathf.RoundToInt(relativePos.z), x, z,
										   rot, part.Entity.DetailedOccupationArray);
						}
						else
						{
							Quaternion rot = Quaternion.Euler(0, 180, 0) * part.targets[0].rotation;
							relativePos = (part.targets[0].transform.position).InTrackGrid() + rot * (new UnityEngine.Vector3(x, 0, z) - TrackPartOccupation.localOccOffset);
							AddDetailedOcc(Mathf.RoundToInt(relativePos.x), Mathf.RoundToInt(relativePos.z), x, z,
										   rot, part.Entity.DetailedOccupationArray);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Each set bit is turned into its direction vector, rotated, and mapped back to a bit; the
	/// mapped bits are summed into the result.
	/// </summary>
	internal static byte RotateTileOcc(Quaternion rot, byte occ)
	{
		byte ret = 0;
		for (int i = 0; i < 8; i++)
			if (occ.ByteContainBit(i))
				ret += OccupationBase.VectorToOccByte(rot * OccupationBase.OccByteToVector((byte) (1 << i)));

		return ret;
	}

	/// <summary>
	/// The yaw is matched to 90, 270 or 180, and any other angle is treated as 0. A source bit at
	/// (row i, bit j) lands at (i, j) for 0°, (j, InvertByte(i)) for 90°, (InvertByte(j), i) for
	/// 270° and (InvertByte(i), InvertByte(j)) for 180°.
	/// </summary>
	private static void AddDetailedOcc(int wx, int wz, int x, int z, Quaternion rot, byte[,,] occ)
	{
		float angle = rot.eulerAngles.y;
		int angle90 = !MathUtils.AreEqual(angle, 90)  ? (!MathUtils.AreEqual(angle, 270) ? (!MathUtils.AreEqual(angle, 180) ? 0 : 180) : 270) : 90;

		for (int i = 0; i < DETAILED_SIZE; i++)
		{
			if (occ[x, z, i] != 0)
			{
				for (int j = 0; j < DETAILED_SIZE; j++)
				{
					if (OccupationBase.ByteContainBit(occ[x,z,i], j))
					{
						if (angle90 == 0)
						{
							worldDetailedOccupation[wx, wz, i] |= (byte) (1 << j);
						}
						else if (angle90 == 90)
						{
							worldDetailedOccupation[wx, wz, j] |= (byte) (1 << OccupationBase.InvertByte(i));
						}
						else if (angle90 == 270)
						{
							worldDetailedOccupation[wx, wz, OccupationBase.InvertByte(j)] |= (byte) (1 << i);
						}
						else if (angle90 == 180)
						{
							worldDetailedOccupation[wx, wz, OccupationBase.InvertByte(i)] |= (byte) (1 << OccupationBase.InvertByte(j));
						}
					}
				}
			}
		}
	}
	//////////////////////////////////////////////////////////////////////////

	internal static byte[,,] OccupationForScenery
	{
		// Returns a fresh copy so callers may edit it without touching the shared map; it throws
		// if the scenery map has not been generated.
		get
		{
			byte[,,] ret = new byte[occupationForScenery.GetLength(0),
				occupationForScenery.GetLength(1),
				occupationForScenery.GetLength(2)];

			Array.Copy(occupationForScenery, ret, occupationForScenery.Length);

			return ret;
		}
	}

	/// <summary>
	/// Layers cells by 26-neighbour distance: occupied cells get 1, and each step marks empty
	/// neighbours of cells valued step+1 with step+2. A single occupied cell thus ends inside a
	/// 3x3x3 shell of 2s and a 5x5x5 shell of 3s. An early return on stop leaves the published map
	/// and its done flag unchanged.
	/// </summary>
	public static void GenerateOccupationForScenery()
	{
		DebugTimer tm = new DebugTimer("GenerateOccupationForScenery");

		byte[,,] occ	= worldOccupation;
		byte[,,] ret	= new byte[occ.GetLength(0), occ.GetLength(1), occ.GetLength(2)];
		// bold aliases the world grid and is only read for dimensions and limits.
		byte[,,] bold	= occ;

		for (int i = 0; i < bold.GetLength(0); i++)
			for (int j = 0; j < bold.GetLength(1); j++)
				for (int k = 0; k < bold.GetLength(2); k++)
					if (bold[i,j,k] != 0)
						ret[i,j,k] = 1;

		for (int step = 0; step < BOLD_OCC_SCENERY; step++)
		{
			byte val = (byte) (step + 2);
			for (int i = 0; i < bold.GetLength(0); i++)
				for (int j = 0; j < bold.GetLength(1); j++)
					for (int k = 0; k < bold.GetLength(2); k++)
					{
						if (ret[i,j,k] == (val - 1))
						{
							if (stopAllThereads)
								return;

							for (int ii = -1; ii < 2; ii++)
							{
								int x = i + ii;
								// Checking x alone first skips whole neighbour planes that fall
								// outside on X.
								if (!IsInLimits(bold, x, 0, 0))
									continue;

								for (int jj = -1; jj < 2; jj++)
								{
									int y = j + jj;
									if (!IsInLimits(bold, x, y, 0))
										continue;

									for (int kk = -1; kk < 2; kk++)
									{
										int z = k + kk;

										if (IsInLimits(bold, x, y, z))
										{
											if (ret[x,y,z] == 0)
												ret[x,y,z] = val;
										}
									}
								}
							}
						}
					}
		}

		tm.Dispose ();
		// The map is published before the done flag so the manager never sees the flag without the
		// data.
		occupationForScenery = ret;

		isSceneryOccDone = true;
	}

	/// <summary>
	/// Each set detailed bit (cell i,j, row k, bit l) becomes mask cell (i*8+k, j*8+l). For
	/// example, cell (24,24), row 3, bit 5 gives (195,197). The occDet rectangle grows to cover
	/// each cell padded by BOLD.
	/// </summary>
	private static void GenerateBoldOccupationDetailed()
	{
		DebugTimer tm = new DebugTimer("GenerateBoldOccupationDetailed");

		byte[,,] occ = worldDetailedOccupation;
		occupationDetailedBolded	= new bool[(occ.GetLength(0) + 2)*DETAILED_SIZE, (occ.GetLength(1) + 2)*DETAILED_SIZE];
		occupationDetailedBolded2	= new bool[occupationDetailedBolded.GetLength(0), occupationDetailedBolded.GetLength(1)];

		// Starting min at MaxValue and max at 0 lets the first set bit define the rectangle.
		occDetMinX = occDetMinZ = int.MaxValue;
		occDetMaxX = occDetMaxZ = 0;

		int counter = 0;

		for (int i = 0; i < occ.GetLength(0); i++)
			for (int j = 0; j < occ.GetLength(1); j++)
				for (int k = 0; k < DETAILED_SIZE; k++)
					if (occ[i,j,k] != 0)
						for (int l = 0; l < DETAILED_SIZE; l++)
							if (occ[i,j,k].ByteContainBit(l))
							{
								int startX = i * DETAILED_SIZE + k;
								int startZ = j * DETAILED_SIZE + l;

								if (occDetMinX > startX - BOLD)
									occDetMinX = Mathf.Max(0, startX - BOLD);
								if (occDetMaxX < startX + BOLD + 1)
									occDetMaxX = Mathf.Min(occupationDetailedBolded.GetLength(0), startX + BOLD + 1);
								
								if (occDetMinZ > startZ - BOLD)
									occDetMinZ = Mathf.Max(0, startZ - BOLD);
								if (occDetMaxZ < startZ + BOLD + 1)
									occDetMaxZ = Mathf.Min(occupationDetailedBolded.GetLength(1), startZ + BOLD + 1);

								occupationDetailedBolded[startX, startZ] = true;
								counter++;
							}

		// The copy is taken before bolding; bolded2 gets diagonal-rule dilation only when the
		// track entity has no walls computed, and otherwise stays the raw copy.
		Array.Copy(occupationDetailedBolded, occupationDetailedBolded2, occupationDetailedBolded.Length);

		occupationDetailedBolded = BoldDetailedOccupation(occupationDetailedBolded, false);
		
		if (!TrackBehaviour.instance.entity.IsWallsComputed)
			occupationDetailedBolded2 = BoldDetailedOccupation(occupationDetailedBolded2, true);

		int tilesOcc = 0;
		for (int i = occDetMinX; i < occDetMaxX; i++)
			for (int j = occDetMinZ; j < occDetMaxZ; j++)
				if (occupationDetailedBolded[i,j])
					tilesOcc++;

		// The ratio is zero when no detailed bits exist, which avoids dividing by zero.
		offroadRatio		= counter > 0 ? (float)tilesOcc / (float)counter : 0f;
		tm.Dispose ();

		isWallOccDone = true;
	}

	/// <summary>
	/// Runs BOLD passes of 4-neighbour dilation inside the occDet rectangle. Newly filled cells
	/// that MustHoldThisAsGap judges to sit between occupied cells go into hold and stay empty in
	/// this and every later pass, so nearby lanes stay apart. For example, a cell with both left
	/// and right neighbours set is held. On stop, the partly bolded array is returned.
	/// </summary>
	private static bool[,] BoldDetailedOccupation(bool[,] occ, bool diagonal)
	{
		if (BOLD < 1)
			return occ;

		bool[,] hold = new bool[occ.GetLength(0), occ.GetLength(1)];
		VectorXZ[] pos = new VectorXZ[] {new VectorXZ(-1, 0), new VectorXZ(0, -1), new VectorXZ(0, 1), new VectorXZ(1, 0)};

		for (int i = 0; i < BOLD; i++)
		{
			if (stopAllThereads)
				return occ;

			bool[,] tmp = new bool[occ.GetLength(0), occ.GetLength(1)];
			for (int ii = occDetMinX; ii < occDetMaxX; ii++)
				for (int jj = occDetMinZ; jj < occDetMaxZ; jj++)
					if (occ[ii,jj])
					{
						tmp[ii,jj] = true;

						for (int k = 0; k < pos.Length; k++)
						{
							int x = ii + pos[k].x;
							int z = jj + pos[k].z;

							// The limit check keeps growth out of the two outermost rows and
							// columns of the mask.
							if (IsInLimitsForWalls(tmp, x, z))
								tmp[x,z] = true;
						}
					}

			// Gap tests use the previous pass's array, so cells filled during this pass do not
			// count as neighbours yet.
			for (int ii = occDetMinX; ii < occDetMaxX; ii++)
				for (int jj = occDetMinZ; jj < occDetMaxZ; jj++)
					if (tmp[ii,jj] && !occ[ii,jj])
						if (MustHoldThisAsGap(occ, ii, jj, diagonal))
							hold[ii, jj] = true;

			for (int ii = occDetMinX; ii < occDetMaxX; ii++)
				for (int jj = occDetMinZ; jj < occDetMaxZ; jj++)
					if (hold[ii, jj])
						tmp[ii, jj] = false;

			occ = tmp;
		}

		return occ;
	}

	/// <summary>
	/// In axis mode, a cell is held when it lies in a one- or two-wide gap between occupied cells
	/// along X or Z. It is also held in corner cases where one side neighbour and a diagonal on the
	/// opposite side are occupied while the orthogonal cell between is empty. In diagonal mode, the
	/// same one- or two-wide gap test is applied along the two diagonals.
	/// </summary>
	private static bool MustHoldThisAsGap(bool[,] occ, int x, int z, bool diagonal)
	{
		if (!diagonal)
		{
			// |*|
			bool isLeft = IsOccupied(occ, x - 1, z);
			bool isRight = IsOccupied(occ, x + 1, z);

			bool isUp = IsOccupied(occ, x, z - 1);
			bool isDown = IsOccupied(occ, x, z + 1);

			if ((isLeft && isRight) || (isUp && isDown))
				return true;

			// |**|
			bool isLeft2 = IsOccupied(occ, x - 2, z);
			bool isRight2 = IsOccupied(occ, x + 2, z);

			if ((isLeft && isRight2) || (isLeft2 && isRight))
				return true;

			bool isUp2 = IsOccupied(occ, x, z - 2);
			bool isDown2 = IsOccupied(occ, x, z + 2);

			if ((isUp && isDown2) || (isUp2 && isDown))
				return true;

			// Example: right occupied, left empty, (x-1,z+1) occupied and (x,z+1) empty means
			// filling this cell would join two shapes that only meet across a corner.
			if (isRight && !isLeft)
			{
				if (IsOccupied(occ, x - 1, z + 1) && !isDown)
					return true;
				else if (IsOccupied(occ, x - 1, z - 1) && !isUp)
					return true;
			}

			if (isLeft && !isRight)
			{
				if (IsOccupied(occ, x + 1, z + 1) && !isDown)
					return true;
				else if (IsOccupied(occ, x + 1, z - 1) && !isUp)
					return true;
			}

			if (isUp && !isDown)
			{
				if (IsOccupied(occ, x + 1, z + 1) && !isRight)
					return true;
				else if (IsOccupied(occ, x - 1, z + 1) && !isLeft)
					return true;
			}

			if (isDown && !isUp)
			{
				if (IsOccupied(occ, x + 1, z - 1) && !isRight)
					return true;
				else if (IsOccupied(occ, x - 1, z - 1) && !isLeft)
					return true;
			}
		}
		else
		{
			//4 diagonal case
			// H*
			// *H
			bool isUpRight = IsOccupied(occ, x + 1, z + 1);
			bool isDownLeft = IsOccupied(occ, x - 1, z - 1);

			bool isDownRight = IsOccupied(occ, x + 1, z - 1);
			bool isUpLeft = IsOccupied(occ, x - 1, z + 1);

			if ((isUpRight && isDownLeft) || (isUpLeft && isDownRight))
				return true;

			bool isUpRight2 = IsOccupied(occ, x + 2, z + 2);
			bool isDownLeft2 = IsOccupied(occ, x - 2, z - 2);

			if ((isUpRight2 && isDownLeft) || (isDownLeft2 && isUpRight))
				return true;

			bool isUpLeft2 = IsOccupied(occ, x - 2, z + 2);
			bool isDownRight2 = IsOccupied(occ, x + 2, z - 2);

			if ((isUpLeft2 && isDownRight) || (isDownRight2 && isUpLeft))
				return true;
		}

		return false;
	}

	/////////////////////////////////////////////////////

	private static void ClearDebug()
	{
		// Destroys the previous debug container so repeated calls do not stack boxes.
		if (debugContainer != null)
			UnityEngine.Object.DestroyImmediate(debugContainer.gameObject);

		debugContainer = new GameObject("TrackCheckerDebug").transform;
	}

	private static void DebugWorldTrackOccupation ()
	{
		DebugTrackOccupation(worldOccupation);
	}

	/// <summary>
	/// Each set bit spawns a box at the cell centre, (index - offset) * 5, pushed 1.25 units along
	/// that bit's direction vector.
	/// </summary>
	internal static void DebugTrackOccupation(byte[,,] occ)
	{
		ClearDebug ();
		for (int i = 0; i < occ.GetLength (0); i++)
			for (int j = 0; j < occ.GetLength (1); j++)
				for (int k = 0; k < occ.GetLength (2); k++)
					if (occ[i,j,k] != 0)
						for (int l = 0; l < 8; l++)
							if (occ[i,j,k].ByteContainBit(l))
							{
								UnityEngine.Vector3 pos = new UnityEngine.Vector3(i, j, k);
								pos = (pos - worldOccOffset) * 5;
								pos += OccupationBase.OccByteToVector((byte) (1 << l))*5f/4f;

								TrackPartOccupation.CreatePartialDebugBox(pos, debugContainer);
							}
	}

	internal static void DebugDetailedFullTrackOccupation()
	{
		ClearDebug ();

		byte[,,] occ = worldDetailedOccupation;

		// debug particules
		float dd = 2.5f/DETAILED_SIZE;
		for (int i = 0; i < occ.GetLength(0); i++)
			for (int j = 0; j < occ.GetLength(1); j++)
				for (int k = 0; k < DETAILED_SIZE; k++)
					if (occ[i,j,k] != 0 )
					{
						UnityEngine.Vector3 vvv = (new UnityEngine.Vector3(i, 0, j) - worldOccOffset) * 5;
						vvv -= new UnityEngine.Vector3(1, 0, 1)*dd*7;

						for (int l = 0; l < DETAILED_SIZE; l++)
							if (OccupationBase.ByteContainBit(occ[i,j,k], l))
							{
								UnityEngine.Vector3 vvvv = vvv + new UnityEngine.Vector3(k, 0, l)*dd*2;

								TrackPartOccupation.CreatePartial8DebugBox(vvvv, debugContainer);
							}
					}
	}

	/// <summary>
	/// Places the candidate part one step forward of the search node along its rotation. It fails
	/// when any occupied tile leaves the world grid or shares a rotated bit with existing
	/// occupation.
	/// </summary>
	internal static bool IsTrackPartWalkable(TrackPartInfoEntity trackPart, AStarVoxelNode curr, AStarVoxelNode goal)
	{
		Quaternion rot = curr.Rotation;
		UnityEngine.Vector3 pos = curr.Position.ToVector3() + rot * UnityEngine.Vector3.forward;

		byte[,,] occ = trackPart.OccupationArray;
		for (int i = 0; i < occ.GetLength(0); i++)
		{
			for (int j = 0; j < occ.GetLength(1); j++)
			{
				for (int k = 0; k < occ.GetLength(2); k++)
				{
					if (occ[i,j,k] != 0)
					{
						Vector3Int gridPos = new Vector3Int(pos + rot * (new UnityEngine.Vector3 (i, j, k) - TrackPartOccupation.localOccOffset));
						if (!IsInLimits(worldOccupation, gridPos.x, gridPos.y, gridPos.z))
							return false;

						byte occ_ = RotateTileOcc (rot, occ[i,j,k]);
						if ((worldOccupation [gridPos.x, gridPos.y, gridPos.z] & occ_) != 0)
							return false;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Tests the part at its current grid position and rotation and reports the failure reason in
	/// message. It returns true and logs an error when the world grid has not been built.
	/// </summary>
	internal static bool IsTrackPartWalkable(TrackPart part, out string message)
	{
		message = string.Empty;
		if (worldOccupation == null)
		{
			Debug.LogError ("worldOccupation == null");
			return true;
		}

		UnityEngine.Vector3 pos = part.transform.position.InTrackGrid();
		byte[,,] occ = part.Entity.OccupationArray;
		for (int i = 0; i < occ.GetLength(0); i++)
		{
			for (int k = 0; k < occ.GetLength(2); k++)
			{
				UnityEngine.Vector3 relativePos = UnityEngine.Vector3.zero;
				for (int j = 0; j < occ.GetLength(1); j++)
				{
					if (occ[i,j,k] != 0)
					{
						relativePos = pos + part.transform.rotation * (new UnityEngine.Vector3(i, j, k) - TrackPartOccupation.localOccOffset);

						int gridX = Mathf.RoundToInt(relativePos.x);
						int gridY= Mathf.RoundToInt(relativePos.y);
						int gridZ = Mathf.RoundToInt(relativePos.z);

						if (IsOutTrackGridLimits(gridX, gridY, gridZ))
						{
							message = "Out of Limits";
							return false;
						}

						// Bits of the part tile are rotated the same way as when rasterizing, so
						// only overlapping sub-tile bits count as a collision.
						if ((byte) (worldOccupation[gridX, gridY, gridZ] & RotateTileOcc (part.transform.rotation, occ [i,j,k])) != 0)
						{
							message = "It is overlaping other object";
							return false;
						}
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Cells outside the array count as unoccupied, so gap tests near edges see them as empty.
	/// </summary>
	internal static bool IsOccupied(bool[,] occ, int x, int z)
	{
		return IsInLimits(occ, x, z) && occ[x, z];
	}

	private static bool IsInLimits(bool[,] occ, int x, int z)
	{
		return x > -1 && z > -1 &&
			x < occ.GetLength(0) && z < occ.GetLength(1);
	}

	private static bool IsInLimits(byte[,,] occ, int x, int y, int z)
	{
		return x > -1 && z > -1 && y > -1 &&
			x < occ.GetLength(0) && y < occ.GetLength(1) && z < occ.GetLength(2);
	}

	/// <summary>
	/// Only indices 2 through length-3 pass; for a 408-wide mask, that is 2..405.
	/// </summary>
	private static bool IsInLimitsForWalls(bool[,] occ, int x, int z)
	{
		return x > 1 && z > 1 &&
			x < occ.GetLength(0) - 2 && z < occ.GetLength(1) - 2;
	}

	internal static bool IsOutTrackGridLimits(int x, int y, int z)
	{
		return  x < 0 || x >= worldOccupation.GetLength(0) || y < 0 || y >= worldOccupation.GetLength(1)
		 || z < 0 || z >= worldOccupation.GetLength(2);
	}

	/// <summary>
	/// Converts a world position to a detailed mask index and reads the bolded mask, returning
	/// false outside it; it throws when the mask has not been built.
	/// </summary>
	internal static bool IsInOffset(UnityEngine.Vector3 pos)
	{
		pos = PositionInDetailedGrid (pos);

		int x = Mathf.RoundToInt (pos.x);
		int z = Mathf.RoundToInt (pos.z);

		if (x < 0 || z < 0 || x >= occupationDetailedBolded.GetLength (0) || z >= occupationDetailedBolded.GetLength (1))
			return false;

		return occupationDetailedBolded [x, z];
	}

	/////////////////////////////////////////////////////////////
	internal static UnityEngine.Vector3 PositionInGrid(UnityEngine.Vector3 pos)
	{
		return pos.InTrackGrid();
	}

	internal static UnityEngine.Vector3 PositionInDetailedGrid(UnityEngine.Vector3 pos)
	{
		// Shifting by half a tile (2.5) before normalizing aligns the cell origin, and adding 24*8
		// = 192 moves world origin into the middle of the mask.
		UnityEngine.Vector3 offset = UnityEngine.Vector3.one * 2.5f;

		return ((pos + offset).InDetailedGridNormalize()) + worldOccOffset * DETAILED_SIZE;
	}

	internal static Vector3 GridInWorldPosition(UnityEngine.Vector3 pos)
	{
		return (pos - worldOccOffset) * 5f;
	}

	internal static Vector3 DetailedGridInWorlPosition(UnityEngine.Vector3 pos)
	{
		// Dividing by 1.6 equals scaling by 0.625, the size of one sub-cell (5/8). The -2.1875 is
		// the same 3.5-sub-cell shift used when drawing detailed debug boxes.
		return (pos - worldOccOffset * DETAILED_SIZE) / 1.6f - UnityEngine.Vector3.one * 2.1875f;
	}

	/// <summary>
	/// The layout must match GenerateOccSerials. The world string holds 49*13*49 = 31213 bytes in
	/// i,j,k order. The detail string packs each 408-cell row into 51 bytes, bit k marking cell
	/// j+k. Only the world grid and bolded mask are restored, so HasToRecreate still returns true
	/// afterwards.
	/// </summary>
	internal static void LoadOccSerials(string worldOccSerial, string detailOccSerial)
	{
		byte[] occ = DecompactOcc(worldOccSerial);
		byte[,,] cWorldOccupation = new byte[GRID_DIMS_X * 2 + 1, GRID_DIMS_Y + 1, GRID_DIMS_Z * 2 + 1];
		int ii = 0;
		for (int i = 0; i < cWorldOccupation.GetLength(0); i++)
			for (int j = 0; j < cWorldOccupation.GetLength(1); j++)
				for (int k = 0; k < cWorldOccupation.GetLength(2); k++)
					cWorldOccupation[i,j,k] = occ[ii++];

		worldOccupation = cWorldOccupation;

		int maxBounds = (GRID_DIMS_X * 2 + 1 + 2) * DETAILED_SIZE;
		bool[,] cOccupationDetailedBolded = new bool[maxBounds,maxBounds];

		occ = DecompactOcc(detailOccSerial);
		ii = 0;
		for (int i = 0; i < cOccupationDetailedBolded.GetLength(0); i++)
			for (int j = 0; j < cOccupationDetailedBolded.GetLength(1); j+= 8)
			{
				byte val = occ[ii++];
				for (int k = 0; k < 8; k++)
					if (val.ByteContainBit(k))
						cOccupationDetailedBolded[i, j + k] = true;
			}

		occupationDetailedBolded = cOccupationDetailedBolded;

		// The stop flag is cleared first so the synchronous scenery pass does not abort on a
		// leftover stop request.
		stopAllThereads		= false;
		GenerateOccupationForScenery ();

		IsOccupationGenered = true;
	}

	/// <summary>
	/// Row packing requires the mask width to be a multiple of 8, which 408 satisfies.
	/// </summary>
	internal static void GenerateOccSerials(out string worldOccSerial, out string detailOccSerial)
	{
		byte[,,] world = worldOccupation;
		byte[] bytes = new byte[world.GetLength(0) * world.GetLength(1) * world.GetLength(2)];
		int ii = 0;
		for (int i = 0; i < world.GetLength(0); i++)
			for (int j = 0; j < world.GetLength(1); j++)
				for (int k = 0; k < world.GetLength(2); k++)
					bytes [ii++] = world [i, j, k];

		worldOccSerial = CompactOcc(bytes);

		bool[,] detail = occupationDetailedBolded;
		bytes = new byte[detail.GetLength (0) * detail.GetLength (1)];
		ii = 0;
		for (int i = 0; i < detail.GetLength (0); i++)
			for (int j = 0; j < detail.GetLength (1); j += 8)
			{
				byte val = 0;
				for (int k = 0; k < 8; k++)
					if (detail [i, j + k])
						val += (byte) (1 << k);

				bytes [ii++] = val;
			}

		detailOccSerial = CompactOcc (bytes);
	}

	private static string CompactOcc(byte[] bytes)
	{
		// Compressed bytes are Base64-encoded so they can be stored as a string, and DecompactOcc
		// reverses both steps in the opposite order.
		return Convert.ToBase64String(Common.Cryptography.AES.ZipBytes(bytes, 3));
	}

	private static byte[] DecompactOcc(string str)
	{
		byte[] bytes = Convert.FromBase64String(str);
		return Common.Cryptography.AES.UnzipBytes(bytes);
	}
}
