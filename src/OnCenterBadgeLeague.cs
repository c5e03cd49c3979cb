// Called when a league badge becomes the centred one.
public delegate void OnCenterBadgeLeague(int league);
