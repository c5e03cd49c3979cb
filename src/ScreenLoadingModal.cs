/*
 * Shows a loading overlay that can include track artwork and details, and can start an
 * asynchronous scene load a few frames after it opens. Both setup overloads set the background
 * alpha and show or hide the track container. They open the screen through ScreenManager only
 * while its show counter is zero, and HideLoadingModal closes it only while the counter is
 * positive. Update counts m_ignoreFrame down and calls SceneManager.LoadSceneAsync when the count
 * reaches zero.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

internal class ScreenLoadingModal : ScreenBase
{ 
    internal static ScreenLoadingModal	instance	{ get; private set; }

	[Header("Elements:", order = 1)]
    public UISprite m_background;

	[Header("Track Loading:", order = 1)]
	public Transform	m_trackContainer;
	public UITexture m_trackTexture;
	public UILabel m_trackTitle;
	public UILabel m_trackAuthor;

	/// <summary>
	/// Static, so a pending track display set by the scene overload is shared by every instance and
	/// is shown once by the next alpha-overload call, which then clears it.
	/// </summary>
	private static bool m_isTrackLoading = false;
	private static Texture m_trackTexture2D;

    private int m_ignoreFrame = -1;
    private int m_sceneIndex = -1;

    #region Public methods

    public override void InitScreen()
    {
        instance = this;
    }

    #endregion Public methods

    #region Internal methods

	internal void SetupScreenLoadingModal(float alpha = 0.5f, bool instant = false)
	{
		NGUITools.SetActive(m_trackContainer.gameObject, m_isTrackLoading);

		if(m_isTrackLoading)
		{
			m_isTrackLoading = false;
			SetTrackInfo();
		}

		m_background.alpha = alpha;

		// The instant path activates the object directly and bypasses ScreenManager and its show
		// counter.
		if(instant) { this.gameObject.SetActive(true); return; }

		if(m_uiWindow.m_currShowCounter == 0)
			ScreenManager.OpenScreen(typeof(ScreenLoadingModal));
	}

    internal void SetupScreenLoadingModal(int sceneIndex, Texture trackTexture = null)
    {
        m_isTrackLoading = trackTexture != null;
		NGUITools.SetActive(m_trackContainer.gameObject, m_isTrackLoading);

        if (m_isTrackLoading)
        {
            m_trackTexture2D = trackTexture;
            SetTrackInfo();
        }

		m_background.alpha = 1.0f;
            
		if (m_uiWindow.m_currShowCounter == 0)
			ScreenManager.OpenScreen(typeof(ScreenLoadingModal));

        // A negative index only shows the modal and does not load a scene.
        if (sceneIndex >= 0)
        {
            m_sceneIndex = sceneIndex;
            // Update checks for zero before it decrements, so from 5 it runs five frames (5 to 1),
            // loads on the sixth, and then stops at -1. The load therefore fires once per setup.
            m_ignoreFrame = 5;
        }
    }

	private void SetTrackInfo()
	{
		if (ManagerTrack.m_lastSelectedTrack.status == 2)
		{
			// Status 2 builds localization keys from one-based, two-digit numbers: skin 0 gives
			// "General_Name_World01", and level index 4 gives stage "05".
			m_trackTitle.text = Localization.Get("General_Name_World" + (ManagerTrack.m_lastSelectedTrack.skin + 1).ToString("D2"));
			m_trackAuthor.text = Localization.Get("General_Stage") + " " + (ScreenStory.SelectedLevelIndex + 1).ToString("D2");
		}
		else
		{
			m_trackTitle.text = ManagerTrack.m_lastSelectedTrack.name;
			m_trackAuthor.text = ManagerTrack.m_lastSelectedTrack.author;
		} 
		
		m_trackTexture.mainTexture = m_trackTexture2D;

	}

    void Update()
    {
        if (m_ignoreFrame == 0)
        {
            if (m_sceneIndex == 3)
            {
                ScreenManager.SaveFallbackScreen();
            }

            SceneManager.LoadSceneAsync(m_sceneIndex); 
        }
        if (m_ignoreFrame >= 0)    m_ignoreFrame--;
    }

    internal void HideLoadingModal(bool instant = false)
	{
		// As in setup, the instant path deactivates the object without going through
		// ScreenManager.
		if(instant) { this.gameObject.SetActive(false); return; }

        if (m_uiWindow.m_currShowCounter > 0 )
            ScreenManager.CloseScreen(typeof(ScreenLoadingModal));
    }

	internal override void ScreenEnable()
	{
		base.ScreenEnable();
	}
	
	internal override void OnStartBeingInteractable()
	{
		base.OnStartBeingInteractable();
	}

    internal override void ScreenDisable()
	{
		base.ScreenDisable();
	}
    
    #endregion Internal methods
}
