/*
 * Shows a championship track card. The track overload activates the card and fills the name and
 * ticket marker; if the player has played, it also fills the record place and time. It then flags
 * the screenshot and profile picture for fetching. LateUpdate polls both until they are available
 * and uses a default track texture meanwhile. The parameterless overload hides the card and
 * switches to the locked view.
 */
using UnityEngine;

public class TrackChampionshipElement : MonoBehaviour
{
	[Header("Elements")]
	public Transform	m_lockedContainer;
	public Transform	m_unlockedContainer;

	public Transform	m_ticketsContainer;
	
	public Transform	m_recordContainer;
	public UILabel		m_recordTime;
	public UILabel 		m_recordPos;
	
	public UILabel		m_trackName;
	public UITexture	m_trackTexture;
	public UITexture 	m_playerTexture;

	bool m_getScreenshot;
	bool m_getFBPicture;
	TrackEntity m_track;

	public void SetupTrackChampionship(TrackEntity track){
		NGUITools.SetActive(gameObject, true);
		
		m_track = track;
		m_getScreenshot = true;

		m_trackName.text = track.name!=null ? track.name : string.Empty;

		NGUITools.SetActive(m_ticketsContainer.gameObject, track.tickets>0);

		NGUITools.SetActive(m_lockedContainer.gameObject, false);
		NGUITools.SetActive(m_unlockedContainer.gameObject, true);
		
		NGUITools.SetActive(m_recordContainer.gameObject, track.yourPlays>0);
		if(track.yourPlays>0){
			// The place is zero-padded to three digits, so 7 shows as 007.
			m_recordPos.text = track.cupPlace.ToString ("D3");
			
			System.TimeSpan ts = System.TimeSpan.FromMilliseconds(track.cupBestTime);
			
			// cupBestTime is in milliseconds and shows as minutes:seconds.hundredths; 83456 ms
			// gives 01:23.45. Hours are not shown.
			m_recordTime.text = string.Format("{0:D2}:{1:D2}.{2:D2}",
				ts.Minutes,
				ts.Seconds,
				ts.Milliseconds/10);

			m_getFBPicture = true;
		}
	}

	public void SetupTrackChampionship(){
		NGUITools.SetActive(gameObject, false);
		
		NGUITools.SetActive(m_lockedContainer.gameObject, true);
		NGUITools.SetActive(m_unlockedContainer.gameObject, false);
	}

	void LateUpdate(){
		if(m_getScreenshot){
			Texture2D screenshot = ManagerScreenshot.GetScreenshotTex2D(m_track.id);
			if(screenshot!=null){
				m_getScreenshot = false;
				m_trackTexture.mainTexture = screenshot;
			}
			else{
				m_trackTexture.mainTexture = Resources.Load("Textures/track_ss_default", typeof(Texture2D)) as Texture2D;
			}
		}
		if(m_getFBPicture){
			ManagerFacebook.User fbUser = PlayerProfile.gameData.info.GetFbUser();
			if(fbUser!=null){
				Texture2D tex = fbUser.GetPictureTex2D();
				// Polling stops only once a non-null picture that differs from the current one
				// arrives.
				if(tex!=null && tex != m_playerTexture.mainTexture){
					m_getFBPicture = false;
					m_playerTexture.mainTexture = tex;
				}
			}
		}
	}
	
	public void OnPressButtonTrack(){
		if (m_track != null)
		{
			ManagerTrack.m_lastSelectedTrack = m_track;
			// The details screen opens only if it is not already being shown.
			if (ScreenHUBTrackDetails.instance.m_uiWindow.m_currShowCounter == 0)
			{
				ScreenManager.OpenScreen(typeof(ScreenHUBTrackDetails), true);
			}
		}
	}
}
