// Phase of the level-up and league-up screens.
public enum LevelUpState
{
	Null,
	ShowXp,
	CountXp,
	LevelUp,
	TapToContinue,
}
