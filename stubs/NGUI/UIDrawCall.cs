// Stand-in for NGUI's UIDrawCall: holds the per-draw-call copy of a widget's material; nothing is drawn.
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}

	Material mBaseMaterial;
	Material mDynamicMaterial;

	public Material baseMaterial
	{
		get { return mBaseMaterial; }
		set
		{
			if (mBaseMaterial == value) return;
			mBaseMaterial = value;
			mDynamicMaterial = value != null ? new Material(value) : null;
		}
	}

	public Material dynamicMaterial
	{
		get { return mDynamicMaterial; }
	}
}
