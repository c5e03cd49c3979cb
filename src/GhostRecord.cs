/*
 * Serializable containers for saved ghost races. GhostRecord holds the recorded frames and kart
 * stats as strings built by StorageManager, together with the player info and frame count. AIData
 * pairs a difficulty value with a kart name.
 */
using System;
using Montage.Karts.ServiceLayer.Entities;
using UnityEngine;

[Serializable]
public class AIData
{
    public int diff;
    public string kart;

    internal AIData(int diff, string kart)
    {
        this.diff = diff;
        this.kart = kart;
    }
}

[Serializable]
public class GhostRecord
{
    public string id;
    public string record;
    public string kart;
    public PlayerInfo playerInfo;

    public int frameCount;

    /// <summary>
    /// Builds the strings from a live recorder and kart; the second constructor restores stored
    /// values unchanged.
    /// </summary>
    internal GhostRecord(KartStateRecorder record, KartStatsGhost kart, PlayerInfo playerInfo)
    {
        this.id = record.GetGhostId();
        this.record = StorageManager.GetGhostRecordStr(record);
        this.kart = StorageManager.GetGhostKartStr(kart, true);
        this.playerInfo = playerInfo;
        this.frameCount = record.GetTotalFrames();
    }

    internal GhostRecord(string id, string record, string kart, PlayerInfo playerInfo, int frameCount)
    {
        this.id = id;
        this.record = record;
        this.kart = kart;
        this.playerInfo = playerInfo;
        this.frameCount = frameCount;
    }
}
