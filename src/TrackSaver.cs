/*
 * Records which parts of the current track changed in four static dirty flags and writes the track
 * only when at least one is set. SaveTrack refreshes the changed data in the track entity,
 * regenerates stats and saves the contents to PlayerPrefs. It clears all flags only if that save
 * succeeds, so a failed save is tried again on the next call. AfterRoadChanged marks the road
 * dirty and discards walls, occupation serials and stats.
 */
using UnityEngine;
using System.Collections.Generic;

internal static class TrackSaver {

    internal static bool IsRoadDirty;
    internal static bool IsSceneryDirty;
    internal static bool IsObjectsDirty;
    internal static bool IsWallsDirty;

    internal static void SaveTrack(TrackBehaviour track) {
        if (!IsRoadDirty && !IsSceneryDirty && !IsObjectsDirty && !IsWallsDirty)
            return;

        // Ghost data is dropped whenever the road or the objects change.
        if (IsRoadDirty || IsObjectsDirty)
            track.entity.DeleteGhostData();

        if (IsObjectsDirty)
            SaveObjects(track.entity, track.objects);

        if (IsRoadDirty) {
            StorageManager.SavePlayerTracks();
        }

        var trackId = track.entity.id;

        if (IsWallsDirty) {
            Debug.Log("Walls SAVED!");
            track.entity.contents.walls = new List<TrackWallData>(TrackWallsManager.wallsData);
            // Walls are copied into a new list, and fresh occupation serials are written straight
            // into the contents.
            TrackOccupation.GenerateOccSerials(out track.entity.contents.occWorld, out track.entity.contents.occDetBold);
        }

        track.entity.contents.stats = TrackStats.GenerateStatus(track);

        var ret = StorageManager.SaveTrackContentsToPlayerPrefs(trackId);
        if (ret)
            Debug.Log("Track saved at " + trackId);
        else
            Debug.LogError("Failed to save the track");

        if (ret)
            IsWallsDirty = IsObjectsDirty = IsSceneryDirty = IsRoadDirty = false;
    }

    static void SaveObjects(TrackEntity trackEntity, List<ObjectBase> objects) {
        // Object entries are rebuilt from the scene objects: id, world position as a float array,
        // and rotation.
        trackEntity.contents.objects.Clear();

        for (int i = 0; i < objects.Count; i++) {
            trackEntity.contents.objects.Add(new ObjectEntity {
                id = objects[i].id,
                Position = objects[i].transform.position.ToFloatArray(),
                Rotation = objects[i].transform.rotation
            });
        }
    }

    internal static void AfterRoadChanged(TrackBehaviour track) {
        IsRoadDirty = true;
        TrackOccupation.ClearGeneration();
        TrackOccupation.GenerateVoxelWorld(false);

        var entity = track.entity;

        // With the occupation serials emptied, the next LoadTrack rebuilds walls and occupation.
        entity.contents.walls = null;
        entity.contents.occWorld = string.Empty;
        entity.contents.occDetBold = string.Empty;
        entity.contents.stats = null;
    }
}
