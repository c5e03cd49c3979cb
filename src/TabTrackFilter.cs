// Track list tabs; the tab id is the number. Published to Trending follow ManagerNetwork.TracksFilter (the race hub's tabs are 1, 2 and 5) and Null is TabSystem's "no tab" (-1). New and Finished are not tabs: the profile passes them as track status numbers (0 local, 1 published).
public enum TabTrackFilter
{
	Null = -1,
	Published = 0,
	Daily = 1,
	Featured = 2,
	Story = 3,
	Favorite = 4,
	Trending = 5,
	Private = 6,
	New = 0,
	Finished = 1,
}
