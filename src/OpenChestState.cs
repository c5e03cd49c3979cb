// Phase of the open-chest screen.
public enum OpenChestState
{
	Null,
	EnterChest,
	TapToOpen,
	ChestAnim,
	ScrollSnap,
	ShowItem,
	TapToContinue,
}
