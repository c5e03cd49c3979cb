// Called when the input blocker's time is over.
public delegate void BlockInputExit();
