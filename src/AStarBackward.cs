/*
 * Runs the A* search in reverse, starting from EndNode and working toward StartNode. Each pass of
 * the loop hands one list, a hash-keyed open lookup and a closed set to the inherited
 * ProcessNextSuccessor, and all three carry over between passes. When that call returns true,
 * ValidSolution is called with StartNode first. If the check fails, the search goes on.
 */
using System.Collections.Generic;
using UnityEngine;

class AStarBackward : Astar
{
    public AStarBackward(AStarVoxelNode start, AStarVoxelNode end) : base(start, end)
    {
    }

    protected override bool InternalSearch()
    {
        AStarVoxelNode current = EndNode;
        List<AStarVoxelNode> open = new List<AStarVoxelNode>();
        Dictionary<uint, AStarVoxelNode> openDic = new Dictionary<uint, AStarVoxelNode>();
        Dictionary<uint, bool> closed = new Dictionary<uint, bool>();
        open.Add(current);
        openDic.Add(current.hash, current);
        int numSearches = 0;
        // The loop ends when the open list runs out, when MAX_SEARCHES passes are done, or when
        // the shared static stop flag is set.
        while(open.Count > 0 && numSearches < MAX_SEARCHES && !TrackAutoconnect.stopAllSearches)
        {
            numSearches++;
            if (ProcessNextSuccessor(open, openDic, closed, ref current, StartNode))
            {
                if (ValidSolution(StartNode, current))
                {
                    Debug.Log("Found! number of searches" + numSearches);
                    return true;
                }
                else Debug.Log("INVALID Found! number of searches" + numSearches);
            }
        }
        // The cap is tested first, so a run that hits MAX_SEARCHES is reported as a cap hit even
        // if the stop flag was also set.
        if(numSearches == MAX_SEARCHES)
        {
            Debug.Log("Max searches reached");
        }
        else if(TrackAutoconnect.stopAllSearches)
        {
            Debug.Log("Time out or canceled! Number of searches" + numSearches);
        }
        else Debug.Log("Not Found! Number of searches" + numSearches);
        return false;
    }
}
