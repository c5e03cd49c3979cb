// Called when a game-mode button becomes the centred one.
public delegate void CallbackOnCenterMode(MenuGameMode mode);
