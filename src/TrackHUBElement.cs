/*
 * A grid cell for a hub track with a loaded view and a placeholder view. UpdateData takes
 * TrackHUBData: a null track shows the placeholder, and otherwise the track is shown with the
 * given callback. Tracks with status 1 re-fetch their screenshot every Update and show a default
 * texture until it exists; other tracks get their screenshot once. Pressing the cell passes the
 * stored track to the callback.
 */
using System;

using UnityEngine;

public delegate void OnPressTrack(TrackEntity track);

public class TrackHUBElement : GridElementBase
{

	private OnPressTrack onPressTrack;
	[Header("Elements:")]
	public Transform m_loadedContent;
	public Transform m_unloadedContent;
	public UITexture m_portrait;
	public UILabel m_titleLabel;
	public UILabel m_authorLabel;
	public UILabel m_descLabel;
	public Transform m_ratingContainer;
	public UILabel m_ratingLabel;

	private TrackEntity m_track;
	private bool m_getScreenshot;

	internal void SetupTrackHUBElement()
	{
		NGUITools.SetActive(m_loadedContent.gameObject, false);
		NGUITools.SetActive(m_unloadedContent.gameObject, true);
	}

	internal void SetupTrackHUBElement(TrackEntity track, bool myTracks, OnPressTrack callback = null)
	{
		// Re-setup is skipped when the same track id is already in the loaded view, so the
		// callback also stays unchanged.
		if (m_track != null && track != null && m_track.id == track.id && m_loadedContent.gameObject.activeSelf)
			return;
		
		NGUITools.SetActive(m_loadedContent.gameObject, true);
		NGUITools.SetActive(m_unloadedContent.gameObject, false);
		
		onPressTrack = callback;
		m_track = track;
		if (track.status == 1)
		{
			m_getScreenshot = true;
		}
		else
		{
			m_getScreenshot = false;
			Texture2D screenshot = track.GetScreenshotTexture();
			if (screenshot != null)
			{
				m_portrait.mainTexture = screenshot;
			}
			else
			{
				m_portrait.mainTexture = Resources.Load("Textures/track_ss_default", typeof(Texture2D)) as Texture2D;
			}
		}

		string lastPlayedText = string.Empty;
		
		// updated must be an integer string of seconds, since int.Parse throws otherwise.
		if(!myTracks && track.updated!=null && track.updated.Length>0){
			TimeSpan ts = TimeSpan.FromSeconds(int.Parse (track.updated));
			lastPlayedText = g_Misc.GetTimeElapsedString(ts);
		}


		m_titleLabel.text = track.name!=null ? track.name : string.Empty;
		m_authorLabel.text = track.author!=null ? track.author : string.Empty;
		
		NGUITools.SetActive(m_descLabel.gameObject, !myTracks);
		// The text reads "1 play" or "5 plays", and zero plays gives empty text.
		string playsText = track.plays>0 ? track.plays + " play" + (track.plays>1 ? "s" : string.Empty) : string.Empty;
		m_descLabel.text = playsText + "\n" + lastPlayedText;
				
		m_ratingLabel.text = track.GetRating() + "%";
		
		NGUITools.SetActive(m_ratingContainer.gameObject, !myTracks);
	}
	
	void Update()
	{
		if (m_getScreenshot)
		{
			Texture2D screenshot = ManagerScreenshot.GetScreenshotTex2D(m_track.id);
			if (screenshot != null)
			{
				m_portrait.mainTexture = screenshot;
			}
			else
			{
				m_portrait.mainTexture = Resources.Load("Textures/track_ss_default", typeof(Texture2D)) as Texture2D;
			}
		}
	}

	public override void UpdateData(object updateData)
	{
		if (updateData is TrackHUBData)
		{
			TrackHUBData data = updateData as TrackHUBData;
			if (data.track == null)
			{
				SetupTrackHUBElement();
			}
			else
			{
				SetupTrackHUBElement(data.track, false, data.callback);
			}
		}
	}

	public void OnPressButtonTrack(){
		if (onPressTrack != null && m_track != null)
		{
			onPressTrack(m_track);
		}
	}
}
