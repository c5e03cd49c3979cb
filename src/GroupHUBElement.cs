/*
 * Builds a titled group of track buttons. It sizes the container by column count, replaces the
 * grid's children with one track element per entry, and relays each track press to the caller's
 * callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroupHUBElement : GridElementBase
{
	private OnPressTrack onPressTrack = null;
	[Header("Elements:")]
	public UILabel m_titleLabel;
	public UIGrid m_grid;
	#region PUBLIC METHODS

	internal void SetupGroupHUBElement(string title, List<TrackEntity> tracks, bool myTracks, OnPressTrack callback = null)
	{
		onPressTrack = callback;

		m_titleLabel.text = title;
		// Two rows, rounded up: 5 tracks give 3 columns and a width of 10920.
		int columns = (tracks.Count + 1) / 2;

		m_masterContainer.width = 3640 * columns;

		// Clear grid
		foreach (Transform child in m_grid.transform)
		{
			Destroy(child.gameObject);
		}

		for(int i = 0; i < tracks.Count; i++)
		{
			Transform hudTrack = NGUITools.AddChild(m_grid.gameObject, PrefabManager.PrefabEntity.trackHUBElement).transform;
			// Zero-padded index, e.g. 3 becomes 03_Track.
			hudTrack.name = i.ToString("D2") + "_Track";
			TrackHUBElement itemOptions = hudTrack.GetComponent<TrackHUBElement>();
			itemOptions.SetupTrackHUBElement(tracks[i], myTracks, OnPressButtonTrack);
		}

		m_grid.repositionNow = true;
	}

	private void OnPressButtonTrack(TrackEntity track)
	{
		if(onPressTrack != null)
		{
			((OnPressTrack)onPressTrack)(track);
		}
	}

	#endregion
}
