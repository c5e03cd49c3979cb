// What RetrieveRaceResults asks the server for; sent as the number M.
public enum RetrieveRaceResultsMode
{
	TopTen = 0,
	GhostData = 1,
	AIData = 2,
	RetrieveTrackResults = 3,
}
