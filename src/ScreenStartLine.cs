/*
 * Race start and lap overlay driven by a state machine polled in LateUpdate. It goes from Null to
 * Intro when the game mode starts, showing the track title and fading in the light chosen by
 * SetupSignal. Once play begins it enters Start, and after that each change of the target kart's
 * lap brings up a lap message. On the last lap it shows the final lap text and stays there. Each
 * signal renderer gets its own material copy in InitScreen, so tints change per light.
 */
using UnityEngine;

public class ScreenStartLine : ScreenBase
{
	[Header("Elements:")]
	public Transform	m_introContainer;

	public UILabel		m_labelTop;
	public UILabel		m_labelBottom;

	public Transform	m_lapsMessageContainer;
	public UILabel		m_labelCenter;

	private StartLineState m_state;
	private int m_curLapValue;

	public Transform[]	m_signalTransform;
	private Material[]	m_signalMaterials;
	/// <summary>
	/// Index of the light being lit: -1 means none, and a value equal to the light count turns them
	/// all green.
	/// </summary>
	private int       	m_curSignalOn = -1;
	private float		m_signalAlpha;

	public Color		m_signalGreenColor;
	public Color		m_signalRedColor;
	//--------------------------------------------------------------
	internal static ScreenStartLine instance { get; private set; }

	//--------------------------------------------------------------
	//-- SCREENS -------------------------------------------------
	//--------------------------------------------------------------
	public override void InitScreen()
	{
		instance = this;
		m_signalMaterials = new Material[m_signalTransform.Length];
		for(int i = 0; i < m_signalTransform.Length; i++)
		{
			// Copying the shared material means setting _TintColor on one light leaves the others
			// and the asset unchanged.
			m_signalMaterials[i]									= new Material(m_signalTransform[i].GetComponent<Renderer>().sharedMaterial);
			m_signalTransform[i].GetComponent<Renderer>().material	= m_signalMaterials[i];
		}
	}
	internal override void ScreenEnable()
	{
		base.ScreenEnable();
	}
	internal override void ScreenDisable ()
	{
		base.ScreenDisable();
		// Back to Null so the intro can run again the next time the screen opens; the lights
		// return to red with zero alpha.
		m_state = StartLineState.Null;
		foreach(Material mtrl in m_signalMaterials)
		{
			mtrl.SetColor("_TintColor", new Color(m_signalRedColor.r, m_signalRedColor.g, m_signalRedColor.b, 0));
		}
	}
    void LateUpdate()
	{
		UpdateStartLineState();
	}
	private void UpdateStartLineState()
	{
		// Nothing runs until the HUD has a target kart with an entity, since the states read its
		// lap and place.
		if(ScreenRaceHUD.instance.m_kartTarget == null || ScreenRaceHUD.instance.m_kartTarget.entity == null) return;
		switch(m_state)
		{
			case StartLineState.Null:
				if(GameModeBase.GameModeStatus == GameModeState.Starting) EnterStartLineState(StartLineState.Intro);
				break;
			case StartLineState.Intro:
				if(GameModeBase.GameModeStatus == GameModeState.Playing)
				{
					EnterStartLineState(StartLineState.Start);
				}
				else if(GameModeBase.GameModeStatus == GameModeState.Starting)
				{
					// Fades the current light in at four alpha per second, fully visible after a
					// quarter second; indices outside the array, including -1 and the all-green
					// index, are skipped.
					if(m_curSignalOn < m_signalMaterials.Length && m_curSignalOn >= 0)
					{
						Color color = m_signalMaterials[m_curSignalOn].GetColor("_TintColor");
						m_signalAlpha += Time.deltaTime * 4;
						color.a = Mathf.Min(m_signalAlpha, 1.0f);
						m_signalMaterials[m_curSignalOn].SetColor("_TintColor", color);
					}
				}
				break;
			case StartLineState.Start:
				// m_curLapValue was stored when the state was entered, so any lap change, such as
				// 0 to 1, triggers the message.
				if(m_curLapValue != ScreenRaceHUD.instance.m_kartTarget.entity.lap)
				{
					EnterStartLineState(StartLineState.Message);
				}
				break;
			case StartLineState.Laps:
				if(m_curLapValue != ScreenRaceHUD.instance.m_kartTarget.entity.lap)
				{
					EnterStartLineState(StartLineState.Message);
				}
				break;
			case StartLineState.Message:
				// With three laps in total, lap 2 switches to FinalLap, which no case leaves.
				if(ScreenRaceHUD.instance.m_kartTarget.entity.lap == GameModeBase.Instance.LapsTotal - 1)
				{
					EnterStartLineState(StartLineState.FinalLap);
				}
				else
				{
					// While in Message the text is rewritten every frame; place 1 gets the good
					// message formatted with the profile's game name.
					bool isFirst		= ScreenRaceHUD.instance.m_kartTarget.entity.place == 1;
					m_labelCenter.text	= isFirst ? string.Format(Localization.Get("StartLine_Message_Good"), PlayerProfile.gameData.info.gameName) : Localization.Get("StartLine_Message_Bad");
				}
				break;
		}
	}
	private void EnterStartLineState(StartLineState newState)
	{
		// Both guards log and return without changing state, so the caller's next frame tries
		// again.
		if(ScreenRaceHUD.instance.m_kartTarget == null || ScreenRaceHUD.instance.m_kartTarget.entity == null) { Debug.LogError("ScreenRaceHUD.instance.m_kartTarget ERROR!"); return; }
		if(TrackBehaviour.instance.entity == null) { Debug.LogError("TrackBehaviour.instance.entity ERROR!"); return; }
		m_state 		= newState;
		// Stores the lap at entry so Start, Laps and Message can detect the next change.
		m_curLapValue 	= ScreenRaceHUD.instance.m_kartTarget.entity.lap;
		switch(newState)
		{
			case StartLineState.Intro:
				if(TrackBehaviour.instance.entity.status == (int)TrackStatus.Story)
				{
					// Story tracks show a world key built from skin + 1 in two digits (skin 0
					// gives 01) and the stage from the selected level index; other tracks show
					// their name and author.
					m_labelTop.text		= Localization.Get("General_Name_World" + (TrackBehaviour.instance.entity.skin + 1).ToString("D2"));
					m_labelBottom.text	= Localization.Get("General_Stage") + " " + (ScreenStory.SelectedLevelIndex + 1).ToString("D2");
				}
				else
				{
					m_labelTop.text		= TrackBehaviour.instance.entity.name;
					m_labelBottom.text	= TrackBehaviour.instance.entity.author;
				}
				foreach(Material mtrl in m_signalMaterials)
				{
					mtrl.SetColor("_TintColor", new Color(m_signalRedColor.r, m_signalRedColor.g, m_signalRedColor.b, 0));
				}
				break;
			case StartLineState.Start:
				m_labelCenter.text = Localization.Get("StartLine_Start");
				break;
			case StartLineState.Laps:
				// Clamps the shown lap to the total, so a lap past the end still reads as, for
				// example, 3/3.
				m_labelCenter.text = "Laps " + string.Format("{0}/{1}", Mathf.Min(ScreenRaceHUD.instance.m_kartTarget.entity.lap, GameModeBase.Instance.LapsTotal), GameModeBase.Instance.LapsTotal);
				break;
			case StartLineState.Message:
				break;
			case StartLineState.FinalLap:
				m_labelCenter.text = Localization.Get("StartLine_FinalLap");
				break;
		}
		// The intro container shows only in Intro; the lap message container shows in every other
		// state.
		NGUITools.SetActive(m_introContainer.gameObject, 			newState == StartLineState.Intro);
		NGUITools.SetActive(m_lapsMessageContainer.gameObject, 	!(newState == StartLineState.Intro));
	}
	public void SetupSignal(int curSignalIndex)
	{
		m_curSignalOn 	= curSignalIndex;
		m_signalAlpha 	= 0;
		// An index equal to the light count means all lights turn the configured green.
		if(m_curSignalOn == m_signalMaterials.Length)
		{
			foreach(Material mtrl in m_signalMaterials)
			{
				mtrl.SetColor("_TintColor", m_signalGreenColor);
			}
		}
	}
	public void ResetScreenLine()
	{
		m_state 				= StartLineState.Null;
		m_curSignalOn			= -1;
		m_signalAlpha 			= 0;
		// Labels fall back to empty when no track has been selected.
		m_labelTop.text			= ManagerTrack.m_lastSelectedTrack != null ? ManagerTrack.m_lastSelectedTrack.name   : string.Empty;
		m_labelBottom.text		= ManagerTrack.m_lastSelectedTrack != null ? ManagerTrack.m_lastSelectedTrack.author : string.Empty;
		NGUITools.SetActive(m_introContainer.gameObject, true);
		NGUITools.SetActive(m_lapsMessageContainer.gameObject, false);
		foreach(Material mtrl in m_signalMaterials)
		{
			mtrl.SetColor("_TintColor", new Color(m_signalRedColor.r, m_signalRedColor.g, m_signalRedColor.b, 0));
		}
	}
	public void SetupScreenLine()
	{
		// Resets before opening so no state from an earlier race is shown.
		ResetScreenLine();
		ScreenManager.OpenScreen(typeof(ScreenStartLine), false);
	}
}
