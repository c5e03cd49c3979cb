/*
 * Offers like and dislike buttons for a track. SetupRating stores the cup and track and clears
 * both glows. A press sends either the maximum star count or zero, highlights the chosen button,
 * and calls the finish callback without waiting for the server reply.
 */
using UnityEngine;

public class UIRating : MonoBehaviour 
{
	private OnRatingFinish m_onRatingFinish;
	public ButtonRate m_buttonLike;
	public ButtonRate m_buttonUnlike;

	int m_trackId;
	int m_cupId;

	// Use this for initialization
	void Start () 
	{
		EventDelegate.Set(m_buttonLike.m_button.onClick, () =>
		{
			RateCallback(true);	
		});

		EventDelegate.Set(m_buttonUnlike.m_button.onClick, () =>
		{
			RateCallback(false);
		});
	}

	// Rate was pressed. Post the cup id and the rating.
	void RateCallback(bool like)
	{
		// NETWORK
		ManagerNetwork.instance.PlayerSendRating(
		    m_cupId,
		    m_trackId,
		    (like) ? PlayerProfile.gameData.gameVars.trackRatingMaxStars : 0,
		    () => 
			{
				// Analytics are logged only when the server accepts the rating; errors are
				// ignored.
				ManagerAnalytics.LogRaceHubLevelRated(m_trackId.ToString(), like, PlayerProfile.gameData.info);
            },
		    (string error) => {}
        );

		m_buttonLike.SetGlowVis(like);
		m_buttonUnlike.SetGlowVis(!like);

		if (m_onRatingFinish != null)
			m_onRatingFinish();
	}

	public void SetupRating(int cupId, int trackId, OnRatingFinish callback)
	{
		m_trackId = trackId;
		m_cupId = cupId;

		m_buttonLike.SetGlowVis(false);
		m_buttonUnlike.SetGlowVis(false);

		m_onRatingFinish = callback;
	}
}
