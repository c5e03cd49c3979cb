// Called when the garage has been saved.
public delegate void OnSaveGarage();
