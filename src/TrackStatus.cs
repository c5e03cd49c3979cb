// Where a track lives, kept as the int TrackEntity.status: 0 local and private, 1 published on the server, 2 a story stage. The other names are the race-result views of the same numbers: a private track is valid for local ghosts, a published one sends new results with its ghost, a story stage sends results without saving.
public enum TrackStatus
{
	Private = 0,
	Published = 1,
	Story = 2,
	draft = Private,
	Valid = Private,
	New = Published,
	ValidWithNoSave = Story,
}
