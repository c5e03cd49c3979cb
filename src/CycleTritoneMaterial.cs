/*
 * Cycles a widget's three tritone colors through parallel color arrays over time, in edit mode as
 * well. Each frame, Animate advances m_status around 0..1. GetArrayIndexes turns that status into
 * two neighbouring array slots and a blend weight. Interpolate then writes the blended dark,
 * medium and light colors into a copy of the widget's material.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class CycleTritoneMaterial : MonoBehaviour {
	public UIWidget m_widget;
	public Material m_material;

	public Material material {
		get {
			if (m_widget == null) {
				m_material = null;
				return null;
			}

			// Use a new material instance
			if (m_material == null || this.m_widget.material != m_material) {
				m_material = new Material(this.m_widget.material);
				this.m_widget.material = m_material;
			}

			return m_material;
		}
		set {
			m_material = value;
		}
	}

	public Color[] m_lightColors;
	public Color m_light;
	public Color[] m_mediumColors;
	public Color m_medium;
	public Color[] m_darkColors;
	public Color m_dark;

	public Color colorLight {
		get {
			m_light = Interpolate(m_lightColors, GetArrayIndexes(m_status));
			return m_light;
		}
	}

	public Color colorMedium {
		get {
			m_medium = Interpolate(m_mediumColors, GetArrayIndexes(m_status));
			return m_medium;
		}
	}

	public Color colorDark {
		get {
			m_dark = Interpolate(m_darkColors, GetArrayIndexes(m_status));
			return m_dark;
		}
	}

	[Range(0, 1)]
	public float m_status;
	public int m_colorCount = 3;
	public float m_time = 1f;

	public void SetUpColorArrays() {
		if (m_lightColors == null)
			m_lightColors = new Color[m_colorCount];
		if (m_mediumColors == null)
			m_mediumColors = new Color[m_colorCount];
		if (m_darkColors == null)
			m_darkColors = new Color[m_colorCount];
	}

	/// <summary>
	/// Resizes the existing arrays to m_colorCount; SetUpColorArrays must have created them first,
	/// because a null array is not handled here.
	/// </summary>
	public void UpdateColorArrays() {
		if (m_colorCount != m_lightColors.Length)
			Array.Resize(ref m_lightColors, m_colorCount);
		if (m_colorCount != m_mediumColors.Length)
			Array.Resize(ref m_mediumColors, m_colorCount);
		if (m_colorCount != m_darkColors.Length)
			Array.Resize(ref m_darkColors, m_colorCount);
	}

	public Vector3 GetArrayIndexes(float x) {
		Vector3 res = new Vector3();

		float count = (float)m_colorCount;

		// With 3 colors and x = 0.9, z becomes 2.7, giving slots 2 and 0 (wrapping around) with
		// weight 0.7; x = 0.5 gives slots 1 and 2 with weight 0.5.
		res.z = x * count;

		res.x = Mathf.Floor(res.z % count);
		res.y = Mathf.Floor((res.z + 1) % count);

		res.z %= 1;

		return res;
	}

	public static Color Interpolate(Color[] input, Vector3 index) {
		return Color.Lerp(input[Mathf.RoundToInt(index.x)], input[Mathf.RoundToInt(index.y)], index.z);
	}

	public void Interpolate() {
		if (material == null)
			return;

		if (m_material.HasProperty("_ColorDark"))
			m_material.SetColor("_ColorDark", colorDark);

		if (m_material.HasProperty("_ColorMedium"))
			m_material.SetColor("_ColorMedium", colorMedium);

		if (m_material.HasProperty("_ColorLight"))
			m_material.SetColor("_ColorLight", colorLight);
	}

	public void Animate() {
		if (m_widget == null)
			return;

		// One full trip through all the colors takes m_time seconds.
		m_status = (m_status + Time.deltaTime / m_time) % 1f;

		Interpolate();

		if (m_widget.panel != null)
			m_widget.panel.RebuildAllDrawCalls();
	}

	void Start() {
	}

	void Update() {
		Animate();
	}
}
