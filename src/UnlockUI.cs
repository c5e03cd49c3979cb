// Screens and buttons unlocked by the tutorial, stored on the server by name and walked by index from 0.
public enum UnlockUI
{
	ScreenRaceHUB,
	ScreenMyTracks,
	ScreenChampionship,
	ButtonProfile,
	ButtonMenu,
	ButtonChests,
	ButtonGarage,
	ButtonSeason,
	Cauldron,
}
