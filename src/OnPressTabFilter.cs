// Called when a tab of a tab bar is pressed, with the tab's filter id.
public delegate void OnPressTabFilter(int filterId);
