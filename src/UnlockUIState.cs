// State of an unlockable UI element, kept as TutorialItem.state (2 is final).
public enum UnlockUIState
{
	Locked = 0,
	New = 1,
	Unlocked = 2,
}
