// Stand-in for NGUI's UILocalize: puts Localization.Get(key) on its label when it starts or is enabled again.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted;

	void OnEnable()
	{
		if (mStarted) OnLocalize();
	}

	void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	void OnLocalize()
	{
		UILabel lbl = GetComponent<UILabel>();
		if (lbl == null) return;
		if (string.IsNullOrEmpty(key)) key = lbl.text;
		if (!string.IsNullOrEmpty(key)) lbl.text = Localization.Get(key);
	}
}
