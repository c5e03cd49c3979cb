/*
 * A graph node for wall tracing, holding a grid position, links that the calling code adds in both
 * directions, an exploration flag, a per-search visit flag, and positions queued for averaging
 * into pos.
 */
using System.Collections.Generic;

internal class WallNode {
    internal VectorXZf pos;
    internal VectorXZf mergedPos;
    internal List<VectorXZf> posToMerge;
    internal List<WallNode> conn;
    internal bool isExplored;
    internal byte origin; // 0 center, 1 inner, 2 outter
    internal int visitFlag;

    public WallNode(VectorXZf pos, byte o) {
        this.pos = pos;
        this.mergedPos = new VectorXZf(pos);
        origin = o;
        posToMerge = new List<VectorXZf>();
        conn = new List<WallNode>();
    }

    /// <summary>
    /// Depth-limited search in which maxDeph 0 matches only this node. Example: with A–B–C,
    /// A.HasConnection(C, 2) is true and A.HasConnection(C, 1) is false.
    /// </summary>
    internal bool HasConnection(WallNode other, int maxDeph) {
        if (other == this) {
            return true;
        }

        if (maxDeph == 0) {
            return false;
        }

        foreach (WallNode node in conn) {
            if (node.HasConnection(other, maxDeph - 1)) {
                return true;
            }
        }

        return false;
    }

    internal void MergePos() {
        // Averages pos with every queued position and leaves mergedPos unchanged. Example: pos
        // (0,0) with one queued (1,0) becomes (0.5,0).
        if (posToMerge.Count == 0)
            return;

        VectorXZf sum = pos;
        foreach (VectorXZf v in posToMerge) {
            sum += v;
        }
        pos = sum / (posToMerge.Count + 1);
    }

}
