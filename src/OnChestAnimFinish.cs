// Called when a chest animation has finished.
public delegate void OnChestAnimFinish();
