/*
 * Drives the look of a championship or trophy badge built from NGUI widgets: each enum-typed
 * property stores its value and then swaps materials, label colors, sprites, textures or active
 * child sets to match. Enum values are used directly as indexes into the parallel inspector
 * arrays, so each array must follow its enum's order. Static helpers copy a widget's material once
 * into a registered instance and recolor that copy, so the material the widget started with is not
 * edited. ApplyValues pushes the stored metal, fabric and championship again for the cases where
 * the change-only setters skip.
 */
using System.Collections.Generic;
using UnityEngine;

public class Coat : MonoBehaviour {
	public enum Difficulty {
		Sponsored,
		Easy,
		Medium,
		Hard,
	}

	public enum Fabric {
		MIX, SPRINTS, CIRCUITS, SINGLE_LAP, OFFROAD, SPEED, DRIFTING, BOOST, JUMP, ENERGY, AERIAL, NARROW,
	}

	public enum Metal {
		Gold, Silver, Bronze, Iron,
	}

	public enum Championship {
		Daily,
		Weekly,
		Star,
		Trophy,
		Flag
	}

	public enum Trophy {
		Paco, Muu, Baba, PeoPeo, Dodo, Buna, Pikke, Nuru, Mango,
	}

	public Difficulty m_difficulty = Difficulty.Easy;

	[Header("Metals:")]
	public Metal m_metal;
	/// <summary>
	/// Indexed by (int)Metal, with Gold at 0 through Iron at 3; m_metalFX uses the same indexing,
	/// and only the entry for the current metal is left active.
	/// </summary>
	public Material[] m_metalMaterials;
	public UIWidget[] m_metalWidgets;
	public GameObject[] m_metalFX;

	public Metal metal {
		get { return m_metal; }
		// Work happens only when the value changes, so assigning the current metal again does not
		// reapply anything; ApplyValues covers that case.
		set {
			if (m_metal != value) {
				m_metal = value;
				ApplyMaterialAndColor(m_metalMaterials, m_metalWidgets, (int)m_metal);

				if (m_metalFX != null)
					ActivateBySet(this.m_metalFX, (int)m_metal);
			}
		}
	}

	[Header("Fabrics:")]
	public Fabric m_fabric;
	/// <summary>
	/// Indexed by (int)Fabric, MIX at 0 through NARROW at 11, so twelve entries cover every theme.
	/// </summary>
	public Material[] m_fabricMaterials;
	public UIWidget[] m_fabricWidgets;

	public Fabric fabric {
		get { return m_fabric; }
		set {
			if (m_fabric != value) {
				m_fabric = value;
				ApplyMaterialAndColor(m_fabricMaterials, m_fabricWidgets, (int)m_fabric);
			}
		}
	}

	[Header("Championship type:")]
	public Championship m_championship;
	/// <summary>
	/// One sprite name per Championship value in enum order, Daily at 0 through Flag at 4.
	/// </summary>
	public string[] m_championshipSprites;
	public UISprite m_championshipWidget;
	/// <summary>
	/// Shown for every championship type except Trophy, while m_trophyExclusives is shown only for
	/// Trophy; see SetVisibleExclusives.
	/// </summary>
	public UIWidget[] m_coatExclusives;
	public UIWidget[] m_trophyExclusives;

	public Championship championship {
		get { return m_championship; }
		set {
			if (m_championship != value) {
				m_championship = value;

				if (m_championshipWidget != null)
					m_championshipWidget.spriteName = m_championshipSprites[(int)m_championship];

				SetVisibleExclusives();
			}
		}
	}

	[Header("Trophy type:")]
	public Trophy m_trophy;
	public Texture[] m_trophyTextures;
	public UITexture m_trophyWidget;

	public Trophy trophy {
		get { return m_trophy; }
		set {
			if (m_trophy != value) {
				m_trophy = value;

				if (m_trophyWidget != null) {
					// Set texture
					m_trophyWidget.mainTexture = m_trophyTextures[(int)m_trophy];
					// Draw calls are rebuilt so the panel shows the new texture.
					if (m_trophyWidget.panel != null)
						m_trophyWidget.panel.RebuildAllDrawCalls();
				}
			}
		}
	}

	[Header("Difficulty and sponsorship:")]
	public UITexture m_sponsored;
	public GameObject[] m_difficultySets;

	public Difficulty difficulty {
		get { return m_difficulty; }
		set {
			// There is no change check here, so every assignment reactivates the matching set; for
			// example, Medium (2) leaves only m_difficultySets[2] active.
			m_difficulty = value;
			SetActiveGameObjectInGroup(m_difficultySets, (int)m_difficulty);
		}
	}

	[Header("Number of tracks:")]
	public Transform[] m_numTracksStars;
	public int m_numTracks = 0;

	public int numTracks {
		get { return m_numTracks; }
		set {
			// All stars are hidden first. A value of 2 then shows star 0, and a value of 3 or more
			// also shows stars 1 and 2, while 0 or 1 shows none; for example, 4 tracks lights
			// three stars. Values above 1 need at least one star, and values above 2 need three.
			m_numTracks = value;
			for (int i = 0; i < this.m_numTracksStars.Length; i++)
				NGUITools.SetActive(this.m_numTracksStars[i].gameObject, false);

			if (m_numTracks > 1) {
				NGUITools.SetActive(this.m_numTracksStars[0].gameObject, true);

				if (m_numTracks > 2) {
					NGUITools.SetActive(this.m_numTracksStars[1].gameObject, true);
					NGUITools.SetActive(this.m_numTracksStars[2].gameObject, true);
				}
			}
		}
	}

	[Header("Other:")]
	public GameObject m_glowFX;

	public UILabel m_contentLabel;
	public UILabel m_themeLabel;
	public Transform m_buttonContainer;
	public UILabel m_buttonLabel;

	public void SetActiveGameObjectInGroup(GameObject[] gos, int index) {
		// A null or empty group, or an index past the end, leaves every object as it is; a
		// negative index deactivates them all.
		if (gos == null || gos.Length < 1 || index >= gos.Length)
			return;

		for (int i = 0; i < gos.Length; i++)
			NGUITools.SetActive(gos[i], index == i);
	}

	/// <summary>
	/// Instance IDs of the material copies made by OwnMaterialInstance, shared by all coats; a
	/// widget whose material ID is in this set is already using such a copy.
	/// </summary>
	static readonly HashSet<int> s_materialInstances = new HashSet<int>();

	// The widget's own material instance: made on the first call, then reused
	static Material OwnMaterialInstance(UIWidget widget) {
		Material instanceMaterial = widget.material;
		// An unregistered material is cloned, the clone's ID is registered and the clone is given
		// to the widget. The next call then finds that ID and edits the same copy instead of
		// cloning again.
		if (!s_materialInstances.Contains(instanceMaterial.GetInstanceID())) {
			instanceMaterial = new Material(instanceMaterial);
			s_materialInstances.Add(instanceMaterial.GetInstanceID());
			widget.material = instanceMaterial;
		}
		return instanceMaterial;
	}

	static Color GetColorFromMaterial(Material m) {
		// Reads the first color property found in the order _ColorMedium, _Color, _TintColor,
		// _ColorLight, _ColorDark, and falls back to white; SetMaterialColors writes in the same
		// order.
		if (m.HasProperty("_ColorMedium"))
			return m.GetColor("_ColorMedium");
		else if (m.HasProperty("_Color"))
			return m.GetColor("_Color");
		else if (m.HasProperty("_TintColor"))
			return m.GetColor("_TintColor");
		else if (m.HasProperty("_ColorLight"))
			return m.GetColor("_ColorLight");
		else if (m.HasProperty("_ColorDark"))
			return m.GetColor("_ColorDark");
		else
			return Color.white;
	}

	static public bool SetMaterialColors(Color color, UIWidget widget, bool rebuildAllDrawCalls = true) {
		if (widget == null || widget.material == null)
			return false;

		// The copy is made before any property is checked, so a widget gets its own material even
		// when false is returned.
		Material instanceMaterial = OwnMaterialInstance(widget);

		// Only the first matching property is set; for example, a material with both _ColorMedium
		// and _Color gets only _ColorMedium.
		if (instanceMaterial.HasProperty("_ColorMedium")) {
			instanceMaterial.SetColor("_ColorMedium", color);
			if (rebuildAllDrawCalls && widget.panel != null)
				widget.panel.RebuildAllDrawCalls();
			return true;
		} else if (instanceMaterial.HasProperty("_Color")) {
			instanceMaterial.SetColor("_Color", color);
			if (rebuildAllDrawCalls && widget.panel != null)
				widget.panel.RebuildAllDrawCalls();
			return true;
		} else if (instanceMaterial.HasProperty("_TintColor")) {
			instanceMaterial.SetColor("_TintColor", color);
			if (rebuildAllDrawCalls && widget.panel != null)
				widget.panel.RebuildAllDrawCalls();
			return true;
		} else if (instanceMaterial.HasProperty("_ColorLight")) {
			instanceMaterial.SetColor("_ColorLight", color);
			if (rebuildAllDrawCalls && widget.panel != null)
				widget.panel.RebuildAllDrawCalls();
			return true;
		} else if (instanceMaterial.HasProperty("_ColorDark")) {
			instanceMaterial.SetColor("_ColorDark", color);
			if (rebuildAllDrawCalls && widget.panel != null)
				widget.panel.RebuildAllDrawCalls();
			return true;
		} else
			return false;
	}

	static public bool SetMaterialColors(Color dark, Color medium, Color light, UIWidget widget, bool rebuildAllDrawCalls = true) {
		if (widget == null || widget.material == null)
			return false;

		// All three tritone properties are checked on the current material before any copy is
		// made, so a failed call leaves the widget's material as it was.
		Material current = widget.material;
		if (!current.HasProperty("_ColorDark")
		    || !current.HasProperty("_ColorMedium")
		    || !current.HasProperty("_ColorLight"))
			return false;

		Material instanceMaterial = OwnMaterialInstance(widget);

		instanceMaterial.SetColor("_ColorDark", dark);
		instanceMaterial.SetColor("_ColorMedium", medium);
		instanceMaterial.SetColor("_ColorLight", light);
		if (rebuildAllDrawCalls && widget.panel != null)
			widget.panel.RebuildAllDrawCalls();

		return true;
	}

	static public bool SetMaterialColors(Color color, UIWidget[] widgets) {
		if (widgets == null || widgets.Length < 1)
			return false;

		bool everythingOk = true;
		// The &= keeps visiting the remaining widgets after a failure; the result is true only if
		// every widget took the color.
		for (int i = 0; i < widgets.Length; i++)
			everythingOk &= SetMaterialColors(color, widgets[i], true);
		return everythingOk;
	}

	static public bool SetMaterialColors(Color dark, Color medium, Color light, UIWidget[] widgets) {
		if (widgets == null || widgets.Length < 1)
			return false;

		bool everythingOk = true;
		for (int i = 0; i < widgets.Length; i++)
			everythingOk &= SetMaterialColors(dark, medium, light, widgets[i], true);
		return everythingOk;
	}

	/// <summary>
	/// Recolors only the metal widgets. The six-color overload also recolors the fabric widgets and
	/// returns false if either group fails or is empty.
	/// </summary>
	public bool SetMaterialColorsOnCoat(Color dark, Color medium, Color light) {
		return SetMaterialColors(dark, medium, light, this.m_metalWidgets);
	}

	public bool SetMaterialColorsOnCoat(Color metalDark, Color metalMedium, Color metalLight,
	                                    Color fabricDark, Color fabricMedium, Color fabricLight) {
		bool everythingOk = SetMaterialColors(metalDark, metalMedium, metalLight, this.m_metalWidgets);
		everythingOk &= SetMaterialColors(fabricDark, fabricMedium, fabricLight, this.m_fabricWidgets);
		return everythingOk;
	}

	static void ApplyMaterialAndColor(Material[] materials, UIWidget[] widgets, int i, bool forceMaterial = false) {
		// The widgets array must be non-null and materials[i] must exist; null entries are
		// skipped.
		foreach (UIWidget item in widgets) {
			if (item == null)
				continue;

			// Labels keep their own material and take a color instead: the effect color when an
			// effect style is set, otherwise the text color. Setting forceMaterial gives labels
			// the material like any other widget.
			if (!forceMaterial && item is UILabel) {
				if ((item as UILabel).effectStyle != UILabel.Effect.None) {
					(item as UILabel).effectColor = GetColorFromMaterial(materials[i]);
				} else {
					(item as UILabel).color = GetColorFromMaterial(materials[i]);
				}
			} else {
				item.material = materials[i];
			}

			if (item.panel != null)
				item.panel.RebuildAllDrawCalls();
		}
	}

	static void ApplyMaterialAndColor(Material[] materials, UIWidget widget, int i, bool forceMaterial = false) {
		if (!forceMaterial && widget is UILabel) {
			if ((widget as UILabel).effectStyle != UILabel.Effect.None) {
				(widget as UILabel).effectColor = GetColorFromMaterial(materials[i]);
			} else {
				(widget as UILabel).color = GetColorFromMaterial(materials[i]);
			}
		} else {
			widget.material = materials[i];
		}

		if (widget.panel != null)
			widget.panel.RebuildAllDrawCalls();
	}

	void ActivateBySet(GameObject[] gos, int i) {
		// Null entries are skipped, and an index outside the array leaves every entry inactive.
		for (int j = 0; j < gos.Length; j++) {
			if (gos[j] != null)
				NGUITools.SetActive(gos[j], j == i);
		}
	}

	void SetVisibleExclusives() {
		// Both arrays must be non-null with no null entries, because each item's gameObject is
		// read.
		foreach (var item in m_coatExclusives)
			NGUITools.SetActive(item.gameObject, m_championship != Championship.Trophy);
		foreach (var item in m_trophyExclusives)
			NGUITools.SetActive(item.gameObject, m_championship == Championship.Trophy);
	}

	[ContextMenu("Apply Values")]
	public void ApplyValues() {
		ApplyMaterialAndColor(m_metalMaterials, m_metalWidgets, (int)m_metal);
		ApplyMaterialAndColor(m_fabricMaterials, m_fabricWidgets, (int)m_fabric);
		m_championshipWidget.spriteName = m_championshipSprites[(int)m_championship];
	}
}
