/*
 * Tracks tutorial steps and UI unlocks, kept as TutorialItem records in the player profile, and
 * sends each state change to the server through ManagerNetwork. Awake keeps a single persistent
 * instance. CheckTutorialStep marks a step done and then runs UpdateUnlockUI, which walks every
 * UnlockUI value and unlocks the items whose level or step conditions are met through
 * CheckUnlockUI. UpdateTutorials marks steps from story and chest progress in the same way and
 * finishes with UpdateUnlockUI. While tutorialEnable is false, the query and update methods report
 * steps as checked, UI as unlocked and not new, and unlock levels as 0, and they change nothing.
 */
using UnityEngine;

public class ManagerTutorial : MonoBehaviour
{
	public bool tutorialEnable = false;
	/// <summary>
	/// Completion signal for the two static cheat routines, invoked once all their server writes
	/// have answered.
	/// </summary>
	public delegate void EndOfCheatCode();

	internal static ManagerTutorial instance { get; private set; }

	//-----------------------------------------------------------------------------
	// MonoBehaviour Methods
	//-----------------------------------------------------------------------------

	private void Awake()
	{
		// A duplicate destroys only this component, not its GameObject; DontDestroyOnLoad on a
		// component keeps its whole GameObject alive.
		if(instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			Destroy(this);
		}
	}

	private void Update()
	{

	}

	//-----------------------------------------------------------------------------
	// Public Methods
	//-----------------------------------------------------------------------------

	public bool CheckTutorialStep(TutorialSteps step, bool checkUnlockUI = true)
	{
		// Returns true only when this call moves the step to checked; disabled tutorials, unknown
		// steps and steps already at state 1 return false and change nothing.
		if(!tutorialEnable)
		{
			return false;
		}
		TutorialItem tStep = PlayerProfile.gameData.tutorial.GetTutorialStep(step);
		if(tStep == null)
		{
			return false;
		}
		if(tStep.state == 1)
		{
			return false;
		}
		// Local state is set before the server write, and the callbacks act on neither outcome, so
		// the step stays at 1 whatever the server answers.
		tStep.state = 1;
		ManagerAnalytics.LogTutorialEvent(step, string.Empty);
		if(checkUnlockUI)
		{
			UpdateUnlockUI();
		}
		ManagerNetwork.instance.TutorialSetValue(step.ToString(), tStep.state, delegate()
			{
			}, delegate(string error)
			{
			});
		return true;
	}

	public bool CheckUnlockUI(UnlockUI ui, bool forceUnlocked = false)
	{
		if(!tutorialEnable)
		{
			return false;
		}
		TutorialItem tStep = PlayerProfile.gameData.tutorial.GetUnlockUI(ui);
		if(tStep == null)
		{
			return false;
		}
		// State 2 is treated as final, and items above the player's level are rejected before any
		// change.
		if(tStep.state == 2)
		{
			return false;
		}
		if(tStep.minLevel > PlayerProfile.gameData.info.level)
		{
			return false;
		}
		UnlockUIState bef = (UnlockUIState)tStep.state;
		// Example: a Locked item unlocked normally becomes New; a second call finds New and moves
		// it to Unlocked; with forceUnlocked, a Locked item goes straight to Unlocked.
		tStep.state = bef == UnlockUIState.Locked && forceUnlocked == false ? (int)UnlockUIState.New : (int)UnlockUIState.Unlocked;
		ManagerNetwork.instance.TutorialSetValue(ui.ToString(), tStep.state, delegate()
			{
			}, delegate(string error)
			{
			});
		return true;
	}

	/// <summary>
	/// An unknown step reports unchecked; with tutorials off, every step reports checked, so gated
	/// content stays open.
	/// </summary>
	public bool IsTutorialStepChecked(TutorialSteps step)
	{
		if(!tutorialEnable)
		{
			return true;
		}
		TutorialItem tStep = PlayerProfile.gameData.tutorial.GetTutorialStep(step);
		return tStep == null ? false : (tStep.state == 1);
	}

	public bool IsUnlockUIUnlocked(UnlockUI ui)
	{
		if(!tutorialEnable)
		{
			return true;
		}
		TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI(ui);
		// Any state other than Locked, including New, counts as unlocked.
		return tUI == null ? false : (tUI.state == (int)UnlockUIState.Locked ? false : true);
	}

	public bool IsUnlockUINew(UnlockUI ui)
	{
		if(!tutorialEnable)
		{
			return false;
		}
		TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI(ui);
		return tUI == null ? false : (tUI.state == (int)UnlockUIState.New);
	}

	/// <summary>
	/// The three level getters read minLevel without a null check, so the profile must contain
	/// these entries whenever tutorials are enabled.
	/// </summary>
	public int GetRaceHUBUnlockLevel()
	{
		if(!tutorialEnable)
		{
			return 0;
		}
		TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI(UnlockUI.ScreenRaceHUB);
		return tUI.minLevel;
	}

	public int GetEditorUnlockLevel()
	{
		if(!tutorialEnable)
		{
			return 0;
		}
		TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI(UnlockUI.ScreenMyTracks);
		return tUI.minLevel;		
	}

	public int GetChampionshipsUnlockLevel()
	{
		if(!tutorialEnable)
		{
			return 0;
		}
		TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI(UnlockUI.ScreenChampionship);
		return tUI.minLevel;
	}

	public void ShowTutorialHighlight()
	{
		ScreenManager.OpenScreen(typeof(ScreenWiseyDialog), false);
		ScreenTutorialHighlight.instance.ShowTutorialHighlight();
	}

	public void ShowTutorialHighlight(Transform target, Vector3 highlightScale, bool showArrow, Vector3 arrowRotation, Vector3 arrowRadius, string wiseyText = "", ScreenWiseyDialog.WideyPosition wiseyPos = ScreenWiseyDialog.WideyPosition.Center, ScreenTutorialHighlight.OnClickHighlight callback = null)
	{
		// Maps the target to viewport space, replaces its depth with that of the world origin, and
		// maps it back. The result is a point at the target's screen position and at the world
		// origin's distance from the UI camera.
		Vector3 viewportTarget = UICamera.mainCamera.WorldToViewportPoint(target.position);
		viewportTarget.z = UICamera.mainCamera.WorldToViewportPoint(Vector3.zero).z;
		Vector3 unityTarget = UICamera.mainCamera.ViewportToWorldPoint(viewportTarget);
		// An empty text skips the dialog setup and leaves any current dialog as it is.
		if(!string.IsNullOrEmpty(wiseyText))
		{
			ScreenWiseyDialog.instance.SetupWiseyDialog(wiseyText, wiseyPos);
		}
		ScreenTutorialHighlight.instance.ShowTutorialHighlight(target, unityTarget, highlightScale, showArrow, arrowRotation, arrowRadius, callback);
	}
	
	public void HideHighlight(bool reset = true)
	{
		ScreenWiseyDialog.instance.HideWiseyDialog();
		ScreenTutorialHighlight.instance.HideTutorialHighlight(reset);
	}

	public void UpdateUnlockUI()
	{
		if(!tutorialEnable)
		{
			return;
		}
		int plLevel = PlayerProfile.gameData.info.level;
		// Loop indices are cast to UnlockUI, so the enum values must run from 0 upward with no
		// gaps.
		for(int i = 0; i < System.Enum.GetValues(typeof(UnlockUI)).Length; i++)
		{
			UnlockUI unlockUI = (UnlockUI)i;
			TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI(unlockUI);
			// Only Locked items are considered; New and Unlocked items are never changed here.
			if(tUI == null || tUI.state != (int)UnlockUIState.Locked)
			{
				continue;
			}
			switch(unlockUI)
			{
				case UnlockUI.ScreenRaceHUB:
				case UnlockUI.ScreenMyTracks:
				case UnlockUI.ScreenChampionship:
				{
					if(plLevel >= tUI.minLevel)
					{
						CheckUnlockUI(unlockUI, false);
					}
					break;
				}
				// The Profile and Season buttons use the championship level as their trigger;
				// CheckUnlockUI still rejects them if their own minLevel is above the player's
				// level.
				case UnlockUI.ButtonProfile:
				{
					if(plLevel >= GetChampionshipsUnlockLevel())
					{
						CheckUnlockUI(unlockUI, false);
					}
					break;
				}
				// Menu is forced straight to Unlocked, skipping New, once StoryMap is checked;
				// Chests, with the default argument, goes to New.
				case UnlockUI.ButtonMenu:
				{
					if(IsTutorialStepChecked(TutorialSteps.StoryMap) == true)
					{
						CheckUnlockUI(unlockUI, true);
					}
					break;
				}
				case UnlockUI.ButtonChests:
				{
					if(IsTutorialStepChecked(TutorialSteps.StoryMap) == true)
					{
						CheckUnlockUI(unlockUI);
					}
					break;
				}
				case UnlockUI.ButtonGarage:
				{
					if(IsTutorialStepChecked(TutorialSteps.ChestsOpen) == true)
					{
						CheckUnlockUI(unlockUI);
					}
					break;
				}
				case UnlockUI.ButtonSeason:
				{
					if(plLevel >= GetChampionshipsUnlockLevel())
					{
						CheckUnlockUI(unlockUI, false);
					}
					break;
				}
				// Cauldron is never unlocked by this method.
				case UnlockUI.Cauldron:
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Example: once story level 0 has been played, Controls and StoryMap are checked, and each
	/// CheckTutorialStep runs UpdateUnlockUI, which then opens Menu and Chests; the final call
	/// picks up anything the steps did not trigger.
	/// </summary>
	public void UpdateTutorials()
	{
		if(!tutorialEnable)
		{
			return;
		}

		for(int i = 0; i < System.Enum.GetValues(typeof(TutorialSteps)).Length; i++)
		{
			TutorialSteps tUI = (TutorialSteps)i;
			TutorialItem tSteps = PlayerProfile.gameData.tutorial.GetTutorialStep(tUI);
			if(tSteps == null || tSteps.state == 1)
			{
				continue;
			}
			switch(tUI)
			{
				case TutorialSteps.Controls:
				case TutorialSteps.StoryMap:
				{
					if(PlayerProfile.gameData.storyMode.IsLevelPlayed(0))
					{
						CheckTutorialStep(tUI);
					}
					break;
				}
				case TutorialSteps.ChestsOpen:
				{
					// The first opened chest completes ChestsOpen and the second completes
					// GarageEquip.
					if(PlayerProfile.gameData.slots.openedChests > 0)
					{
						CheckTutorialStep(tUI);
					}
					break;
				}
				case TutorialSteps.GarageEquip:
				{
					if(PlayerProfile.gameData.slots.openedChests > 1)
					{
						CheckTutorialStep(tUI);
					}
					break;
				}
			}
		}
		UpdateUnlockUI();
	}

	//-----------------------------------------------------------------------------
	// Cheat codes
	//-----------------------------------------------------------------------------

	private static int m_resetTutorialsCount = 0;
	/// <summary>
	/// Resets to 0, locally and on the server, every step and UI item whose state is above 0.
	/// m_resetTutorialsCount counts the pending writes, and every callback, success or error,
	/// decrements it and fires the completion when it reaches zero.
	/// </summary>
	public static void ResetTutorials(EndOfCheatCode endOfCheatCode)
	{
		m_resetTutorialsCount = 0;
		for(int i = 0; i < System.Enum.GetValues(typeof(TutorialSteps)).Length; i++)
		{
			TutorialItem tStep = PlayerProfile.gameData.tutorial.GetTutorialStep((TutorialSteps)i);
			if(tStep != null && tStep.state > 0)
			{
				m_resetTutorialsCount++;
				ManagerNetwork.instance.TutorialSetValue(tStep.key, 0, delegate()
					{
						m_resetTutorialsCount--;
						if(m_resetTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					}, delegate(string error)
					{
						m_resetTutorialsCount--;
						if(m_resetTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					});
				// Local state changes at once, without waiting for the server reply.
				tStep.state = 0;
			}
		}
		for(int i = 0; i < System.Enum.GetValues(typeof(UnlockUI)).Length; i++)
		{
			TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI((UnlockUI)i);
			if(tUI != null && tUI.state > 0)
			{
				m_resetTutorialsCount++;
				ManagerNetwork.instance.TutorialSetValue(tUI.key, 0, delegate()
					{
						m_resetTutorialsCount--;
						if(m_resetTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					}, delegate(string error)
					{
						m_resetTutorialsCount--;
						if(m_resetTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					});
				tUI.state = 0;
			}
		}
		// When nothing needed resetting, no request was sent and the completion runs here
		// directly.
		if(m_resetTutorialsCount == 0 && endOfCheatCode != null)
		{
			endOfCheatCode();
		}
	}

	private static int m_checkTutorialsCount = 0;
	public static void CheckTutorials(EndOfCheatCode endOfCheatCode)
	{
		// Starting at 1 keeps the count above zero while requests are still being sent, so a
		// callback that answers during the loops cannot reach zero early. The decrement after the
		// loops releases that hold and fires the completion if every write has already answered.
		m_checkTutorialsCount = 1;
		for(int i = 0; i < System.Enum.GetValues(typeof(TutorialSteps)).Length; i++)
		{
			TutorialItem tStep = PlayerProfile.gameData.tutorial.GetTutorialStep((TutorialSteps)i);
			if(tStep != null && tStep.state == 0)
			{
				m_checkTutorialsCount++;
				ManagerNetwork.instance.TutorialSetValue(tStep.key, 1, delegate()
					{
						m_checkTutorialsCount--;
						if(m_checkTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					}, delegate(string error)
					{
						m_checkTutorialsCount--;
						if(m_checkTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					});
				tStep.state = 1;
			}
		}
		for(int i = 0; i < System.Enum.GetValues(typeof(UnlockUI)).Length; i++)
		{
			TutorialItem tUI = PlayerProfile.gameData.tutorial.GetUnlockUI((UnlockUI)i);
			if(tUI != null && tUI.state == 0)
			{
				m_checkTutorialsCount++;
				ManagerNetwork.instance.TutorialSetValue(tUI.key, 1, delegate()
					{
						m_checkTutorialsCount--;
						if(m_checkTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					}, delegate(string error)
					{
						m_checkTutorialsCount--;
						if(m_checkTutorialsCount == 0 && endOfCheatCode != null)
						{
							endOfCheatCode();
						}
					});
				tUI.state = 1;
			}
		}
		m_checkTutorialsCount--;
		if(m_checkTutorialsCount == 0 && endOfCheatCode != null)
		{
			endOfCheatCode();
		}
	}
}
