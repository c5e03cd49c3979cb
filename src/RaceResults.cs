/*
 * Bundles a race result: player info, integer race time, ghost record and AI data, set by the
 * constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class RaceResults
{
    public PlayerInfo PlayerInfo;
    public int RaceTime;
    public GhostRecord GhostRecord;
    public AIData AIData;

    public RaceResults(PlayerInfo info, int raceTime, GhostRecord record, AIData ai)
    {
        PlayerInfo = info;
        RaceTime = raceTime;
        GhostRecord = record;
        AIData = ai;
    }
}
