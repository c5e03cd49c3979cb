// State of a story map element.
public enum StoryElementState
{
	Locked,
	UnlockedNew,
	Unlocked,
	Completed,
	Collectable,
	Collected,
}
