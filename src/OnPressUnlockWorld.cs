// Called when the unlock-world button of the story dialog is pressed.
public delegate void OnPressUnlockWorld();
