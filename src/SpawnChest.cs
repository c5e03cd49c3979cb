/*
 * Spawns chest prefabs under a pivot and, while enabled, steps through every chest type and theme
 * on a timer, capturing each one to an image through a SaveViewport. Update checks the type range
 * and calls Iterate, which each period clears the pivot, spawns the current chest, and schedules
 * the save before the parameter step, so the image shows the chest just spawned. Start resets the
 * counters and finds a SaveViewport among the children if none is assigned.
 */
using System;
using UnityEngine;

// Summary:     Represents a chest spawner instance.
//              Supports iteration of chest models through editor.
public class SpawnChest : MonoBehaviour
{
    // Summary:     Clear all instances found on pivot, excluding the ones matching exclude input argument (if any is set).
    //              List all children of target and destroy each match against exclude argument.
    public static void ClearPivot(Transform target, Transform exclude = null)
    {
        foreach (Transform child in target)
        {
            // Reduces to: destroy every child unless it is the very same object as exclude.
            if (exclude == null || (exclude != null && !object.ReferenceEquals(child, exclude)))
            {
                NGUITools.Destroy(child);
            }
        }
    }

    // Summary:     Spawn a new chest.
    //
    // Parameters:
    //   type:      Chest type.
    //   theme:     Chest theme identificator.
    //   pivot:     Parent transform.
    //
    // Returns:     UIChest object.
    public static UIChest SpawnNewChest(int type, KartName theme, Transform pivot)
    {
        // Example: type 3 loads Chests/T3/Chest; the layer is set on the loaded prefab, so the
        // added copy starts on the UI layer.
        var prefab = Resources.Load("Chests/T" + type + "/Chest") as GameObject;
        g_Misc.SetLayer(prefab.transform, LayerManager.UI);
        var chest = NGUITools.AddChild(pivot.gameObject, prefab).GetComponent<UIChest>();
        chest.transform.localPosition = Vector3.zero;
        chest.transform.localScale = Vector3.one;
        // A theme whose value is below the count of KartName values passes its name; any other
        // gets an empty string.
        chest.ChangeTheme(Enum.GetValues(typeof(KartName)).Length > (int)theme ? theme.ToString() : string.Empty); 
        chest.ResetAnim();
        return chest;
    }


    // ----------------------------------------------------------------
    // Editor tool generation functions:

    public void SaveToTexture()
    {
        if (m_saveViewport != null)
        {
            string chestType = Enum.GetValues(typeof(KartName)).Length > (int)m_theme ? m_theme.ToString() : "Common";
            // Example: file name New_FX_frame, theme CarAdventure and type 2 give
            // New_FX_frame_CarAdventure_2; frame -1 leaves out the number suffix.
            string chestFilename = String.Join("_", new string[] { m_saveViewport.m_fileName, chestType, m_type.ToString() });
            m_saveViewport.Capture(chestFilename, -1);

            Console.Log(SaveViewport.TextureFilename(m_saveViewport.m_basePath, chestFilename, -1));
        }
        else
        {
            Console.LogWarning("SpawnChest: no SaveViewport configured. Skipping save.");
        }
    }

    /// <summary>
    /// Steps type from min to max, then wraps to min and advances the theme; once the theme's value
    /// exceeds the number of KartName values, iteration is disabled.
    /// </summary>
    public void IterateChestParameters()
    {
        m_type++;
        
        if (m_type > m_maxChestType)
        {
            m_type = m_minChestType;
            m_theme++;
        }

        if (Enum.GetValues(typeof(KartName)).Length < (int)m_theme)
        {
            m_enabled = false;
            return;
        }

    }

    public void Iterate()
    {
        if (m_timer < 0f || !m_enabled)
            return;

        // Time accumulates and the period is subtracted rather than reset, so the leftover carries
        // over: with m_timer 1, a frame ending at 1.1 leaves 0.1 toward the next step.
        m_status += Time.deltaTime;

        if (m_status < m_timer)
            return;

        m_status -= m_timer;

        ClearPivot();
        Spawn();
        
        // With m_timer 1 the save runs 0.25 s and the parameter step 0.5 s after spawning, both
        // before the next spawn.
        Invoke("SaveToTexture", 0.25f * m_timer);
        Invoke("IterateChestParameters", 0.50f * m_timer);
    }

    [ContextMenu("Spawn")]
    public UIChest Spawn()
    {
        return SpawnNewChest(m_type, m_theme, m_pivot);
    }

    [ContextMenu("Clear Pivot")]
    public void ClearPivot()
    {
        ClearPivot(m_pivot);
    }
        
    // ----------------------------------------------------------------
    // Awake and frame functions:

    void OnEnable()
    {
        Console.Log(KartName.CarAdventure.ToString());
    }

    void Start()
    {
        m_status = 0f;
        m_type = m_minChestType;
        m_theme = KartName.CarAdventure;

        if (m_saveViewport == null)
            m_saveViewport = GetComponentInChildren<SaveViewport>();
    }

    void Update()
    {
        if (m_maxChestType < m_minChestType)
        {
            m_enabled = false;
            Console.LogError("SpawnChest: m_maxChestType must not be smaller than m_minChestType. Halted.");
        }

        Iterate();
    }

    [Header("Elements:")]
    public SaveViewport m_saveViewport = null;
    public Transform m_pivot = null;

    [Header("Chest information:")]
    [Range(1, 5)]
    public int m_type;
    public KartName m_theme;

    [ReadOnly]
    public float m_status = 0f;
    public int m_minChestType = 1;
    public int m_maxChestType = 5;

    [Header("Iteration parameters:")]
    public bool m_enabled = true;
    public float m_timer = 1f;
}
