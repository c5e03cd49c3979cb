// Called when the previous-page button of a track list is pressed.
public delegate void OnPressPrevButton();
