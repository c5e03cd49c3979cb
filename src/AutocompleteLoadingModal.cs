/*
 * Animates a loading label with one to three trailing dots every half second and lets the user
 * cancel every autoconnect search.
 */
using UnityEngine;


class AutocompleteLoadingModal : KartMonoBehaviour
{
	private UILabel label;
	private string text;

	private int dots;

	void Awake()
	{
		label = gameObject.GetComponentInChildren<UILabel>();
		text = label.text;
		InvokeRepeating(AddDots, 0.5f, 0.5f);
	}

	void AddDots()
	{
		// Cycles 0, 1, 2, so the label shows one, two, then three dots and repeats.
		dots = (dots + 1) % 3;
		label.text = text + new string('.', dots + 1);
	}

	public void CancelAutocomplete()
	{
		TrackAutoconnect.instance.StopAllSearches();
	}
}
