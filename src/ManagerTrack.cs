// The track last chosen in a track list, read by the details, loading, start-line and results screens.
public static class ManagerTrack
{
	public static TrackEntity m_lastSelectedTrack;
}
