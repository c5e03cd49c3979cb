/*
 * Holds tutorial checklist steps and UI unlock entries as key, state and minimum-level records. A
 * lookup matches the entry whose key equals the enum value's name, takes the first entry if keys
 * repeat, and returns null when none exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class TutorialItem
{
	public string key = string.Empty;

	public int state;

	public int minLevel;

	public TutorialItem()
	{
	}

	public void SetState(int newState)
	{
		this.state = newState;
	}
}

[Serializable]
public class Tutorial
{
	public List<TutorialItem> tutorialChecklist = new List<TutorialItem>();

	public List<TutorialItem> unlockUI = new List<TutorialItem>();

	public Tutorial()
	{
	}

	public TutorialItem GetTutorialStep(TutorialSteps step)
	{
		return this.tutorialChecklist.FirstOrDefault((TutorialItem t) => t.key == step.ToString());
	}

	public TutorialItem GetUnlockUI(UnlockUI ui)
	{
		return this.unlockUI.FirstOrDefault((TutorialItem u) => u.key == ui.ToString());
	}
}
