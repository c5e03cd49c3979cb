// Called when the track rating widget is done.
public delegate void OnRatingFinish();
