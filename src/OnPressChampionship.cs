// Called when a championship (or trophy) coat is pressed.
public delegate void OnPressChampionship(CoatChampionshipElement coat);
