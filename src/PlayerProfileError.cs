// Error callback of the server calls: the error code (e.g. "E06", "E00:<message>", "Offline").
public delegate void PlayerProfileError(string error);
