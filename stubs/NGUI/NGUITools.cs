// Stand-in for NGUI's NGUITools: the helpers the game calls (activation, child creation, parent search, colliders).
using UnityEngine;

public static class NGUITools
{
	// Instantiates the prefab under the parent with a reset local transform and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null)
		{
			go.name = prefab.name;
			if (parent != null)
			{
				Transform t = go.transform;
				t.SetParent(parent.transform, false);
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;
				go.layer = parent.layer;
			}
		}
		return go;
	}

	// Destroys a GameObject (or a Transform's GameObject) after taking it out of the hierarchy at once.
	public static void Destroy(Object obj)
	{
		if (!obj) return;
		GameObject go = obj as GameObject;
		if (obj is Transform) go = ((Transform)obj).gameObject;
		if (go != null)
		{
			go.SetActive(false);
			go.transform.SetParent(null, true);
			Object.Destroy(go);
		}
		else
		{
			Object.Destroy(obj);
		}
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		return FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static bool GetActive(GameObject go)
	{
		return go && go.activeInHierarchy;
	}

	// As NGUI: activating an object whose children are all inactive activates the children too.
	public static void SetActive(GameObject go, bool state, bool compatibilityMode = true)
	{
		if (go == null) return;
		if (state) Activate(go.transform, compatibilityMode);
		else go.SetActive(false);
	}

	static void Activate(Transform t, bool compatibilityMode)
	{
		t.gameObject.SetActive(true);
		if (!compatibilityMode) return;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			if (t.GetChild(i).gameObject.activeSelf) return;
		}
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			Activate(t.GetChild(i), true);
		}
	}

	// Fits the object's box collider to its widget, or to the bounds of the widgets below it.
	public static void UpdateWidgetCollider(GameObject go)
	{
		if (go == null) return;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) return;
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null)
		{
			Vector3[] c = w.localCorners;
			box.center = new Vector3((c[0].x + c[2].x) * 0.5f, (c[0].y + c[2].y) * 0.5f, box.center.z);
			box.size = new Vector3(c[2].x - c[0].x, c[2].y - c[0].y, box.size.z);
		}
		else
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
			box.center = b.center;
			box.size = new Vector3(b.size.x, b.size.y, 0f);
		}
	}
}
