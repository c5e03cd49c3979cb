// Music set played by ManagerMusic.
public enum SongType
{
	None,
	MainMenu,
	Gameplay,
}
