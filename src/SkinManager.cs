/*
 * Applies a numbered skin to a track. It looks up the SkinData by id in an array loaded once from
 * Resources, then sets the music clip, ground materials, a shared track material, trilight ambient
 * light, fog, background and skybox texture. The chosen SkinData and track material are kept in
 * static fields, so RoadBumpEffect, the particle getters and ApplyTrackSkin all use whatever the
 * last LoadSkinData call set. ChangeTrackSkin also refreshes scenery and walls and then saves the
 * tracks.
 */
using UnityEngine;
using System.Collections.Generic;

internal static class SkinManager
{
    private static SkinData[] skinDatas;
    private static SkinData skinData;
    private static Material trackMaterial;

    internal static bool ChangeTrackSkin(TrackBehaviour track, int skin)
    {
        // Returns false with nothing changed or saved when the skin is already the requested one.
        if (track.entity.skin == skin)
        {
            return false;
        }
        // The id is stored before loading, so it stays changed and is saved even when no SkinData
        // matches it.
        track.entity.skin = skin;
        LoadSkinDataByTrack(skin, track);
        SceneryManager.UpdateSkin(track);
        TrackWallsManager.UpdateSkin(track);
        Resources.UnloadUnusedAssets();

        StorageManager.SavePlayerTracks();
        return true;
    }

    private static void ReloadTrackMaterial()
    {
        // Copies the prefab material so that setting the texture leaves the prefab's material
        // untouched. Every track mesh then shares this one copy.
        trackMaterial = new Material(PrefabManager.PrefabEntity.trackMaterial);
        trackMaterial.SetTexture("_MainTex", skinData.track);
    }

    internal static SkinData[] GetAllSkinData()
    {
        // Loaded on first use only; later calls return the cached array.
        if (skinDatas == null)
        {
            skinDatas = Resources.LoadAll<SkinData>(Paths.GetSkinsPath());
        }
        return skinDatas;
    }

    internal static void LoadSkinDataByTrack(TrackBehaviour track)
    {
        LoadSkinDataByTrack(track.entity.skin, track);
    }

    internal static void LoadSkinDataByTrack(int skin, TrackBehaviour track)
    {
        LoadSkinData(skin, track.ground, track.skybox, track.trackParts, track.worldBackground.transform);
    }

    internal static void LoadSkinData(int skin, GameObject ground, GameObject skybox, List<TrackPart> segments, Transform backgroundContainer)
    {
        // An unknown id sets the static field to null and returns before any scene change, so
        // ApplyTrackSkin afterwards does nothing.
        skinData = FindSkinDataById(skin);
        if (skinData == null)
        {
            return;
        }

        if (ManagerMusic.m_srcSongGameplay != null) {
            ManagerMusic.m_srcSongGameplay.clip = skinData.song;
        }

        SetGround(ground, skinData.ground);

        // Rebuilt before the segments are skinned, because ApplyTrackSkin(MeshRenderer) assigns
        // whatever trackMaterial currently holds.
        ReloadTrackMaterial();
        if (segments != null)
        {
            foreach (TrackPart segment in segments)
            {
                ApplyTrackSkin(segment);
            }
        }
        SetAmbienteLight(skinData.ambientLight);
        CameraUtils.SetFog(skinData.fogSettings);
        SetBackground(backgroundContainer, skinData.background);
        SetSkybox(skybox.GetComponentInChildren<MeshRenderer>(), skinData.skybox);
    }

    private static SkinData FindSkinDataById(int id)
    {
        SkinData[] all = GetAllSkinData();
        // Linear scan; if two assets share an id, the first one in load order wins.
        foreach (SkinData skinData in all)
        {
            if (skinData.id == id)
            {
                return skinData;
            }
        }
        return null;
    }

    private static void SetGround(GameObject ground, Material material)
    {
        MeshRenderer[] items = ground.GetComponentsInChildren<MeshRenderer>();

        foreach(MeshRenderer item in items)
            item.material = material;
    }

    private static void SetAmbienteLight(AmbientLight ambientLight)
    {
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = ambientLight.skyColor;
        RenderSettings.ambientEquatorColor = ambientLight.equatorColor;
        RenderSettings.ambientGroundColor = ambientLight.groundColor;
    }

    private static void SetBackground(Transform container, GameObject prefab)
    {
        // Old children are removed first, so only one background instance remains.
        container.ClearChildrens();
        Object.Instantiate(prefab, container);
    }

    private static void SetSkybox(MeshRenderer skybox, Texture texture)
    {
        skybox.material.mainTexture = skinData.skybox;
    }

    internal static float RoadBumpEffect(Vector3 position, float offroad)
    {
        // Samples noise at the position scaled by wheelBumpNoiseIn. The amplitude moves from
        // wheelBumpNoiseOut at offroad 0 to wheelBumpNoiseOutOffroad at 1, and Mathf.Lerp clamps
        // offroad to that range.
        return Perlin.Noise(position * skinData.wheelBumpNoiseIn) * Mathf.Lerp(skinData.wheelBumpNoiseOut, skinData.wheelBumpNoiseOutOffroad, offroad);
    }

    public static FXScale GetKartOffRoadParticlesSkin()
    {
        // The Unity object truth test also treats a destroyed reference as missing.
        if (skinData.kartOffRoadParticles) return skinData.kartOffRoadParticles;
        return null;
    }

    public static FXScale GetKartSmokeParticlesSkin()
    {
        if (skinData.kartSmokeParticles) return skinData.kartSmokeParticles;
        return null;
    }

    public static void ApplyTrackSkin(TrackPart part)
    {
        if (skinData == null) return;

        MeshRenderer[] meshs = part.GetComponentsInChildren<MeshRenderer>();
        int layerTrackPartMeshMask = LayerManager.TrackPartMeshMask;
        foreach (MeshRenderer mesh in meshs)
        {
            // OR-ing the mesh's layer bit leaves the mask unchanged only if that bit is already in
            // it. For example, mask 0b0100 with layer 2 stays 0b0100, so the mesh is skinned,
            // while layer 3 gives 0b1100, so the mesh is skipped.
            if (layerTrackPartMeshMask == (layerTrackPartMeshMask | (1 << mesh.gameObject.layer)))
                ApplyTrackSkin(mesh);
        }
    }

    public static void ApplyTrackSkin(MeshRenderer mesh)
    {
        mesh.material = trackMaterial;
    }
}
