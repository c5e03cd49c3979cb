/*
 * Tutorial overlay that stops game time to teach steering and then drifting. Each
 * SetupTutorialControls call advances a static counter that picks the lesson type. If the screen
 * is not shown it opens with time stopped; if it is shown it closes. Update watches the kart
 * controller flags, advances m_curState, and closes the screen at once or after a delay.
 * ResetStuff restarts the counter and state.
 */
using UnityEngine;

public class ScreenTutorialControls : ScreenBase
{
	public Transform m_steerContainer;
	public UILabel m_steerLabel;
	public Transform m_driftContainer;
	
	internal TutorialControlType m_curType;
	internal TutorialControlState m_curState ;

	private float m_exitTimer = -1f;

	/// <summary>
	/// Static, so the lesson count outlives any one instance until ResetStuff clears it.
	/// </summary>
	private static int countCollider = 0;
	
	//--------------------------------------------------------------
	internal static ScreenTutorialControls instance {get; private set; }
	
	//--------------------------------------------------------------
	//-- SCREENS -------------------------------------------------
	//--------------------------------------------------------------
	public override void InitScreen()
	{
		instance = this;
		ManagerAnalytics.LogTutorialEvent("FirstGameStart", string.Empty, true);
	}
	
	public void SetupTutorialControls(){
		countCollider++;
		// The counter is cast straight to TutorialControlType, so the n-th call selects the type
		// whose value is n.
		m_curType = (TutorialControlType)countCollider;

		// Audio pause is the opposite of current visibility: paused when opening, unpaused when
		// closing.
		ManagerMusic.IsGamePaused 	= !m_uiWindow.IsOnScreen;
		ManagerSounds.IsGamePaused 	= !m_uiWindow.IsOnScreen;
		
		if (m_uiWindow.IsOnScreen) {
			CloseTutorialControls ();
		} else {
			// A timeScale of zero freezes game time until the close path sets it back to 1.
			Time.timeScale = 0f;
			
			if((ControlMode)PlayerProfile.gameData.config.GetControlMode() == ControlMode.Touchscreen)
			{
				m_steerLabel.text = m_curType == TutorialControlType.Steer ? Localization.Get("Tutorial_SlideToSteer") : Localization.Get("Tutorial_SlideToDrift");
			}
			else
			{
				m_steerLabel.text = m_curType == TutorialControlType.Steer ? Localization.Get("Tutorial_PressToSteer") : Localization.Get("Tutorial_PressToDrift");
			}
			
			ScreenManager.OpenScreen(typeof(ScreenTutorialControls), false);
		}
	}

	public void CloseTutorialControls(float timer = -1f)
	{
		// A pending delayed close takes priority; further calls are ignored until it fires.
		if(m_exitTimer >= 0) return; //ignore if timer already exists

		// A zero or negative timer closes at once, and only if the screen is shown.
		if (timer <= 0f) {
			if (m_uiWindow.IsOnScreen) {
				ScreenManager.CloseScreen(typeof(ScreenTutorialControls), false);
				Time.timeScale = 1f;
			}
		} else {
			m_exitTimer = timer;
		}
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();
		ManagerMusic.IsGamePaused 	= true;
		ManagerSounds.IsGamePaused 	= true;
	}
	internal override void ScreenDisable ()
	{
		base.ScreenDisable();
		ManagerMusic.IsGamePaused 	= false;
		ManagerSounds.IsGamePaused 	= false;
	}
	private void Update()
	{
		//update timer to close controls
		if(m_exitTimer >= 0)
		{
			// While a delayed close is pending, state updates are skipped; once the timer drops
			// below zero the close runs without a timer.
			m_exitTimer -= ManagerTime.GetRealTime();
			if(m_exitTimer < 0)
			{
				CloseTutorialControls();
			}
			return;
		}

		UpdateTutorialState();
	}
	private void UpdateTutorialState()
	{
		switch(m_curType)
		{
			case TutorialControlType.Steer:
				if(m_curState == TutorialControlState.SlideToSteer)
				{
					// Any turn completes the steer lesson: it is logged, the state moves on to
					// HoldToDrift for the next lesson, and the screen closes after a 1 second
					// timer.
					if(ScreenKartController.m_isTurningR || ScreenKartController.m_isTurningL)
					{
						ManagerAnalytics.LogTutorialEvent("FirstGame" , TutorialControlType.Steer.ToString(), true);
						m_curState = TutorialControlState.HoldToDrift;
						CloseTutorialControls(1f);

						return;
					}
				}
				break;
			case TutorialControlType.Drift:
				// The drift lesson switches between holding and sliding as drifting starts or
				// stops, and finishes only when drifting while turning right.
				if(m_curState == TutorialControlState.HoldToDrift)
				{
					if(ScreenKartController.m_isDrifting)
					{
						m_curState = TutorialControlState.SlideToDrift;
					}
				}
				else if(m_curState == TutorialControlState.SlideToDrift)
				{
					if(!ScreenKartController.m_isDrifting)
					{
						m_curState = TutorialControlState.HoldToDrift;
					}
					else if(ScreenKartController.m_isTurningR)
					{
						CloseTutorialControls();
						ManagerAnalytics.LogTutorialEvent("FirstGame", TutorialControlType.Drift.ToString(), true);
						return;
					}
				}
				break;
		}
		
		// The steer hint shows in either slide state; the drift hint shows only while waiting for
		// the hold in the drift lesson.
		NGUITools.SetActive(m_steerContainer.gameObject, m_curState == TutorialControlState.SlideToSteer || m_curState == TutorialControlState.SlideToDrift);
		NGUITools.SetActive(m_driftContainer.gameObject, m_curType == TutorialControlType.Drift && m_curState == TutorialControlState.HoldToDrift);
		// Controls are shown for any type other than Null; the second flag is set only for the
		// drift lesson.
		ScreenKartController.instance.currControllerSetup.SetVisibility(m_curType != TutorialControlType.Null, m_curType == TutorialControlType.Drift, false, false, false);
	}
	
	public void ResetStuff()
	{
		m_curType = TutorialControlType.Null;
		m_curState = TutorialControlState.SlideToSteer;
		countCollider = 0;
	}
}
