// Called when a championship (or trophy) coat becomes the centred one.
public delegate void OnCenterChampionshipCoat(CoatChampionshipElement coat);
