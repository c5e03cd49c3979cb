// Stand-in for NGUI's EnvelopContent example script: sizes its widget to cover the widgets under targetRoot, plus padding.
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class EnvelopContent : MonoBehaviour
{
	public Transform targetRoot;
	public int padLeft = 0;
	public int padRight = 0;
	public int padBottom = 0;
	public int padTop = 0;
	public bool ignoreDisabled = true;

	bool mStarted;

	void Start()
	{
		mStarted = true;
		Execute();
	}

	void OnEnable()
	{
		if (mStarted) Execute();
	}

	public void Execute()
	{
		if (targetRoot == null) return;
		if (targetRoot == transform)
		{
			Debug.LogError("Target Root object cannot be the same object that has Envelop Content. Make it a sibling instead.");
			return;
		}
		if (transform.IsChildOf(targetRoot))
		{
			Debug.LogError("Target Root object should not be a parent of Envelop Content. Make it a sibling instead.");
			return;
		}
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform.parent, targetRoot, !ignoreDisabled);
		float x0 = b.min.x + padLeft;
		float y0 = b.min.y + padBottom;
		float x1 = b.max.x + padRight;
		float y1 = b.max.y + padTop;
		GetComponent<UIWidget>().SetRect(x0, y0, x1 - x0, y1 - y0);
		NGUITools.UpdateWidgetCollider(gameObject);
	}
}
