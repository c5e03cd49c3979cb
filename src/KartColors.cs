/*
 * Turns serialized kart color records into Unity materials and applies them to kart part and chest
 * renderers; a lazily created registry looks the records up. Each KartColor holds three slots of
 * HTML color strings plus a shininess value, and SetMaterials builds one material per slot and
 * caches them. The apply methods build that cache on first use, then pick a slot by matching
 * renderer material names against COLOR_00, COLOR_01 and COLOR_02. GetMaterialColoredByName does
 * not build the cache, so it returns null until another call has.
 */
using System.Collections.Generic;
using UnityEngine;

// POD for serialization
[System.Serializable]
public class KartColor {

    public string id;
    public string name;
    public int index;
    public string rarity;

    public string color1_Color;
    public string color1_SpecColor;
    public string color1_RimColor;
    public string color1_ReflectColor;
    /// <summary>
    /// Clamped to 0..1000 and mapped onto a shader shininess of 1..100 in GetMaterial.
    /// </summary>
    public int color1_Shininess;

    public string color2_Color;
    public string color2_SpecColor;
    public string color2_RimColor;
    public string color2_ReflectColor;
    public int color2_Shininess;

    public string color3_Color;
    public string color3_SpecColor;
    public string color3_RimColor;
    public string color3_ReflectColor;
    public int color3_Shininess;

    /// <summary>
    /// Slot-indexed cache: index 0, 1 and 2 hold slots 1, 2 and 3. It is built lazily by the apply
    /// methods and rebuilt by CloneColor.
    /// </summary>
    private Material[] materials;

    public int inCauldron = 0;

    public KartColor() {
        // GetDescriptionString treats id "0" as "no color".
        this.id = "0";
    }

    private void SetMaterials() {
        Material mat_0 = GetMaterial(color1_Color, color1_SpecColor, color1_RimColor, color1_ReflectColor, color1_Shininess);
        Material mat_1 = GetMaterial(color2_Color, color2_SpecColor, color2_RimColor, color2_ReflectColor, color2_Shininess);
        Material mat_2 = GetMaterial(color3_Color, color3_SpecColor, color3_RimColor, color3_ReflectColor, color3_Shininess);

        // These names contain the same COLOR_0x tokens the apply methods search for, so parts
        // already carrying these materials still match on a later pass.
        mat_0.name = "Kart_COLOR_00";
        mat_1.name = "Kart_COLOR_01";
        mat_2.name = "Kart_COLOR_02";

        mat_0.renderQueue = 100;
        mat_1.renderQueue = 105;
        mat_2.renderQueue = 110;

        materials = new Material[3]{mat_0, mat_1, mat_2};
    }

    private Material GetMaterial(string strColor, string strSpecColor, string strRimColor, string strReflectColor, int shininess) {
        // Starts from a copy of the shared kart body material, then overrides its five color and
        // shininess properties.
        Material m = new Material(PrefabManager.PrefabEntity.kartBody);
        
        Color col = Color.white;
        Color colSpec = Color.gray;
        Color colRim = Color.gray;
        Color colReflect = Color.black;
        
        // A failed parse keeps that property's default (white, gray, gray, black), and a single
        // log line covers all four parses.
        bool success = true;

        Color parsed;
        if (ColorUtility.TryParseHtmlString(strColor, out parsed)) col = parsed; else success = false;
        if (ColorUtility.TryParseHtmlString(strSpecColor, out parsed)) colSpec = parsed; else success = false;
        if (ColorUtility.TryParseHtmlString(strRimColor, out parsed)) colRim = parsed; else success = false;
        if (ColorUtility.TryParseHtmlString(strReflectColor, out parsed)) colReflect = parsed; else success = false;

        if (!success) {
            Debug.Log("problem parsing color value!");
        }

        m.SetColor("_Color", col);
        m.SetColor("_SpecColor", colSpec);
        m.SetColor("_RimColor", colRim);
        m.SetColor("_ReflectColor", colReflect);
        // Example: shininess 500 gives 500/1000 = 0.5, and Lerp(1, 100, 0.5) = 50.5. Values below
        // 0 give 1 and values above 1000 give 100.
        m.SetFloat("_Shininess", Mathf.Lerp(1f, 100f, (Mathf.Clamp(shininess, 0, 1000) / 1000f)));

        return m;
    }

    internal void ApplyMaterialsToKartPart(KartPart part) {
        Renderer[] renderers = part.GetComponentsInChildren<MeshRenderer>();
        if (renderers == null) {
            return;
        }

        if (this.materials == null) {
            SetMaterials();
        }

        for (int i = 0; i < renderers.Length; i++) {
            Renderer r = renderers[i];
            // sharedMaterials returns an array copy, so it is edited here and assigned back below.
            // Slots whose names match no token keep their original material.
            Material[] mats = r.sharedMaterials;
            for (int j = 0; j < mats.Length; j++) {
                string matName = r.materials[j].name;
                if (matName.Contains("COLOR_00")) {
                    // The cached instances themselves are assigned, so every part colored by this
                    // KartColor shares the same three materials.
                    mats[j] = this.materials[0];
                }
                else if (matName.Contains("COLOR_01")) {
                    mats[j] = this.materials[1];
                }
                else if (matName.Contains("COLOR_02")) {
                    mats[j] = this.materials[2];
                }
            }
            r.sharedMaterials = mats;
        }
    }

    internal void ApplyMaterialsToChest(Renderer[] renderers) {
        if (renderers == null) {
            return;
        }
        if (this.materials == null) {
            SetMaterials();
        }

        for (int i = 0; i < renderers.Length; i++) {
            Renderer r = renderers[i];
            // Unlike kart parts, chest materials are recolored in place. Each keeps its own shader
            // and textures and takes only the five copied properties.
            Material[] mats = r.materials;
            for (int j = 0; j < mats.Length; j++) {
                string matName = r.materials[j].name;
                if (matName.Contains("COLOR_00")) {
                    CopyMaterialContents(mats[j], this.materials[0]);
                }
                else if (matName.Contains("COLOR_01")) {
                    CopyMaterialContents(mats[j], this.materials[1]);
                }
                else if (matName.Contains("COLOR_02")) {
                    CopyMaterialContents(mats[j], this.materials[2]);
                }
            }
            r.materials = mats;
        }
    }

    /// <summary>
    /// Returns null when the cache has not been built yet, or when the name contains none of the
    /// tokens.
    /// </summary>
    internal Material GetMaterialColoredByName(string matName) {
        if (this.materials == null){
            return null;
        }
        // Tokens are tested in order 00, 01, 02, so the first one that matches wins.
        if (matName.Contains("COLOR_00")) {
            return this.materials[0];
        }
        if (matName.Contains("COLOR_01")) {
            return this.materials[1];
        }
        if (matName.Contains("COLOR_02")) {
            return this.materials[2];
        }
        return null;
    }

    private void CopyMaterialContents(Material matTarget, Material matFrom) {
        matTarget.SetColor("_Color", matFrom.GetColor("_Color"));
        matTarget.SetColor("_SpecColor", matFrom.GetColor("_SpecColor"));
        matTarget.SetColor("_RimColor", matFrom.GetColor("_RimColor"));
        matTarget.SetColor("_ReflectColor", matFrom.GetColor("_ReflectColor"));
        matTarget.SetFloat("_Shininess", matFrom.GetFloat("_Shininess"));
    }

    /// <summary>
    /// Equality is by id alone; other must not be null.
    /// </summary>
    public bool Compare(KartColor other) {
        return (other.id == this.id);
    }

    /// <summary>
    /// Copies every serialized field and inCauldron, then always rebuilds the materials so the
    /// cache reflects the copied slots rather than the old ones.
    /// </summary>
    public void CloneColor(KartColor other) {
        this.id = other.id;
        this.name = other.name;
        this.index = other.index;
        this.rarity = other.rarity;

        this.color1_Color = other.color1_Color;
        this.color1_SpecColor = other.color1_SpecColor;
        this.color1_RimColor = other.color1_RimColor;
        this.color1_ReflectColor = other.color1_ReflectColor;
        this.color1_Shininess = other.color1_Shininess;

        this.color2_Color = other.color2_Color;
        this.color2_SpecColor = other.color2_SpecColor;
        this.color2_RimColor = other.color2_RimColor;
        this.color2_ReflectColor = other.color2_ReflectColor;
        this.color2_Shininess = other.color2_Shininess;

        this.color3_Color = other.color3_Color;
        this.color3_SpecColor = other.color3_SpecColor;
        this.color3_RimColor = other.color3_RimColor;
        this.color3_ReflectColor = other.color3_ReflectColor;
        this.color3_Shininess = other.color3_Shininess;

        this.inCauldron = other.inCauldron;

        SetMaterials();
    }

    public KartPartRarity GetRarity() {
        // Case is ignored, but Enum.Parse throws when rarity is null or not a KartPartRarity name.
        return (KartPartRarity)System.Enum.Parse(typeof(KartPartRarity), rarity, ignoreCase:true);
    }

    public string GetDescriptionString() {
        if (id == "0") {
            return Localization.Get("General_No_Color", true);
        }

        // The rarity-specific template is filled with the generic color label and either the
        // localized character name or, when name is null or empty, the custom-color label.
        return string.Format(Localization.Get("Item_Desc_" + rarity, true), Localization.Get("General_Color_Car", true), 
            (name != null && name.Length > 0) ? Localization.Get("Character_Name_" + name, true) : Localization.Get("General_Color_Custom", true));

    }
}

public class KartColors {
    /// <summary>
    /// This is the same list object held by KartsData, so changes on either side are visible to
    /// both.
    /// </summary>
    List<KartColor> colors;

    private KartColors() {
        colors = KartsData.Instance.data.colors;
    }

    private static KartColors instance { get; set; }
    /// <summary>
    /// Created on first access, which reads KartsData at that moment.
    /// </summary>
    public static KartColors Instance {
        get {
            if (instance == null) {
                instance = new KartColors();
            }
            return instance;
        }
    }

    public KartColor GetKartColor(int index) {
        // index is a position in the list, not KartColor.index, and an out-of-range value throws.
        return colors[index];
    }

    public KartColor GetKartColor(string id) {
        // Linear scan that returns the first record with a matching id, or null when none matches.
        for (int i = 0; i < colors.Count; i++) {
            KartColor kc = colors[i];
            if (kc.id == id) 
                return kc;
        }
        return null;
    }

    public string[] GetColorNames() {
        string[] rv = new string[colors.Count];
        for (int i = 0; i < colors.Count; i++) {
            // Fills the array with each record's id rather than its name field.
            rv[i] = colors[i].id;
        }
        return rv;
    }
}
