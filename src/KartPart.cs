// A piece of a kart (cockpit, front, rear, wheel, spoiler) as a component on the piece's object: its kind, animation, LODs, helpers and bounds.
using UnityEngine;

public class KartPart : MonoBehaviour
{
	public KartPartType type;

	// Animator controller the part's Animator gets, and which controller KartAnimatorFactory adds for it; null when the part does not animate.
	public RuntimeAnimatorController animControl;
	public PartAnimatorType animType;

	// One entry per level of KartPartLod.LodAmounts.
	public KartPartLod[] lods;

	/// <summary>
	/// Readies the loaded asset for a build: active, at the origin, unrotated and unscaled (the
	/// snapping places it), and with its helpers found by name where none were assigned.
	/// </summary>
	public virtual void InitAsset()
	{
		gameObject.SetActive(true);
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// World bounds of the part's renderers (and of what hangs under it); a point at the part
	/// when it has none.
	/// </summary>
	public Bounds GetBounds()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++)
		{
			bounds.Encapsulate(renderers[i].bounds);
		}
		return bounds;
	}

	protected Transform FindHelper(Transform current, string helperName)
	{
		if (current != null)
		{
			return current;
		}
		return FindChild(transform, helperName);
	}

	private static Transform FindChild(Transform parent, string childName)
	{
		foreach (Transform child in parent)
		{
			if (child.name == childName)
			{
				return child;
			}
			Transform found = FindChild(child, childName);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	// Puts a part on a helper of this one, in the helper's position and rotation.
	protected static void SnapTo(KartPart part, Transform helper)
	{
		if (part == null || helper == null)
		{
			return;
		}
		part.transform.position = helper.position;
		part.transform.rotation = helper.rotation;
	}
}
