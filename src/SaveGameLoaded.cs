// Called when the saved login has been loaded: whether it worked and whether the game must restart.
public delegate void SaveGameLoaded(bool status, bool restartGame);
