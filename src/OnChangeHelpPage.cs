// Called when a help page becomes the centred one.
public delegate void OnChangeHelpPage(int pageIndex);
