// Called when the next-page button of a track list is pressed.
public delegate void OnPressNextButton();
