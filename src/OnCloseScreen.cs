// Called when a screen has closed.
public delegate void OnCloseScreen();
