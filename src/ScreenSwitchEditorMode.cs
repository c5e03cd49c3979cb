/*
 * Editor mode switcher that is hidden, collapsed to the current mode's button, or expanded to list
 * every mode button. Each mode click first saves the track. Clicking the current mode expands or
 * collapses the list. Another mode records its index, opens that editor's screen or nav mode, and
 * collapses. m_selButtonIndex ties button position to mode: 0 road, 1 scenery, 2 theme, 3 object,
 * 4 picture.
 */
using UnityEngine;

public class ScreenSwitchEditorMode : ScreenBase
{
	public SwitchEditorModeState	m_state;

	[Header("Elements:")]
	public GameObject				m_container;
	public UISprite					m_background;
	public UIGrid					m_buttonsGrid;
	public Transform[]				m_buttonsTrans;
	/// <summary>
	/// Negative means no mode is selected, which hides the switcher entirely.
	/// </summary>
	internal int					m_selButtonIndex;

	//--------------------------------------------------------------
	internal static ScreenSwitchEditorMode	instance {get; private set;}

	//--------------------------------------------------------------
	//-- SCREENS -------------------------------------------------
	//--------------------------------------------------------------
	public override void InitScreen()
	{
		instance = this;
	}
	internal override void ScreenEnable ()
	{
		base.ScreenEnable();
		// Reopening shows the collapsed view when a mode is selected.
		SetupSwitchEditorMode(m_selButtonIndex >= 0 ? SwitchEditorModeState.OneButton : SwitchEditorModeState.NoButtons);
	}
	[ContextMenu("Adjust grid")]
	public void AdjustGrid()
	{
		// Context menu action in the editor that re-runs the layout for the current state.
		SetupSwitchEditorMode(m_state);
	}
	internal void SetupSwitchEditorMode(SwitchEditorModeState state)
	{
		m_state = state;
		switch(m_state)
		{
			case SwitchEditorModeState.NoButtons:
				NGUITools.SetActive(m_background.gameObject, false);
				SetButtonsVisible(false);
				break;
			case SwitchEditorModeState.OneButton:
				// Collapsed: background sized for one button, and the current screen's widget
				// shown again.
				m_background.height = 228;
				NGUITools.SetActive(m_background.gameObject, true);
				SetButtonsVisible(false);
				if(ScreenManager.instance.current != null) NGUITools.SetActive(ScreenManager.instance.current.m_widget.gameObject, true);;
				break;
			case SwitchEditorModeState.AllButtons:
				m_background.height = 1128;
				NGUITools.SetActive(m_background.gameObject, true);
				SetButtonsVisible(true);
				SetButtonsOrder();
				// Expanded: the current screen's widget is hidden while the full list is open.
				if(ScreenManager.instance.current != null) NGUITools.SetActive(ScreenManager.instance.current.m_widget.gameObject, false);;
				break;
		}
	}
	internal void SetButtonsVisible(bool vis)
	{
		for(int i = 0; i < m_buttonsTrans.Length; i++)
		{
			// With vis false, OneButton leaves only the selected index visible and NoButtons hides
			// all; AllButtons shows every button.
			bool isVisible = m_state == SwitchEditorModeState.AllButtons || (m_state == SwitchEditorModeState.OneButton && m_selButtonIndex == i);
			NGUITools.SetActive(m_buttonsTrans[i].gameObject, vis || isVisible);
		}
		m_buttonsGrid.Reposition();
	}
	internal void SetButtonsOrder()
	{
		for(int i = 0; i < m_buttonsTrans.Length; i++)
		{
			// With five buttons and selection 2 the names become 1_button, 2_button, 00_button,
			// 4_button, 5_button before the grid is repositioned.
			m_buttonsTrans[i].gameObject.name = m_selButtonIndex == i ? "00_button" : (i + 1).ToString() + "_button";
		}
		m_buttonsGrid.Reposition();
	}
	//---------------------------------------------------------------------
	// EVENTS
	//---------------------------------------------------------------------
	public void OnSwitchEditModeClicked()
	{
        // Clicks are ignored while the window is not interactable.
        if(!m_uiWindow.IsInteractable) return;

		if(m_state == SwitchEditorModeState.AllButtons) OnCloseClicked();
		else SetupSwitchEditorMode(SwitchEditorModeState.AllButtons);
	}
	public void OnRoadClicked()
	{
        if(!m_uiWindow.IsInteractable) return;

		// Saves before any switch so edits are kept when the editor changes.
		SaveTrackChanges();
		if(m_selButtonIndex == 0)
		{
			if(m_state == SwitchEditorModeState.AllButtons) OnCloseClicked();
			else SetupSwitchEditorMode(SwitchEditorModeState.AllButtons);
		}
		else
		{
            // The index is set before OnCloseClicked so the collapsed view shows the new mode's
            // button.
            m_selButtonIndex = 0;
			ScreenManager.NextScreen(typeof(ScreenRoadEditor), null);
			OnCloseClicked();
		}
	}
	public void OnSceneryClicked()
	{
        if(!m_uiWindow.IsInteractable) return;

		SaveTrackChanges();
		if(m_selButtonIndex == 1)
		{
			if(m_state == SwitchEditorModeState.AllButtons) OnCloseClicked();
			else SetupSwitchEditorMode(SwitchEditorModeState.AllButtons);
		}
		else
		{
            m_selButtonIndex = 1;
			ScreenManager.NextScreen(typeof(ScreenSceneryEditor), null);
			OnCloseClicked();
		}
	}
	public void OnThemeClicked()
	{
        if(!m_uiWindow.IsInteractable) return;

		SaveTrackChanges();
		if(m_selButtonIndex == 2)
		{
			if(m_state == SwitchEditorModeState.AllButtons) OnCloseClicked();
			else SetupSwitchEditorMode(SwitchEditorModeState.AllButtons);
		}
		else
		{
			m_selButtonIndex = 2;
			// Theme and picture stay on the track nav editor and change its mode instead of
			// opening a screen.
			ScreenTrackNavEditor.instance.SetupNavEditor(NavEditorMode.Theme);
			OnCloseClicked();
		}
	}
	public void OnObjectClicked()
	{
        if(!m_uiWindow.IsInteractable) return;

		SaveTrackChanges();
		if(m_selButtonIndex == 3)
		{
			if(m_state == SwitchEditorModeState.AllButtons) OnCloseClicked();
			else SetupSwitchEditorMode(SwitchEditorModeState.AllButtons);
		}
		else
		{
            m_selButtonIndex = 3;
			ScreenManager.NextScreen(typeof(ScreenObjectsEditor), null);
			OnCloseClicked();
		}
	}
	public void OnPictureClicked()
	{
        if(!m_uiWindow.IsInteractable) return;

		SaveTrackChanges();
		if(m_selButtonIndex == 4)
		{
			if(m_state == SwitchEditorModeState.AllButtons) OnCloseClicked();
			else SetupSwitchEditorMode(SwitchEditorModeState.AllButtons);
		}
		else
		{
			m_selButtonIndex = 4;
			ScreenTrackNavEditor.instance.SetupNavEditor(NavEditorMode.Picture);
			OnCloseClicked();
		}
	}
	public void OnCloseClicked()
	{
        if(!m_uiWindow.IsInteractable) return;

		// Same collapse rule as ScreenEnable.
		SetupSwitchEditorMode(m_selButtonIndex >= 0 ? SwitchEditorModeState.OneButton : SwitchEditorModeState.NoButtons);
	}
	private void SaveTrackChanges()
	{
		TrackSaver.SaveTrack(TrackBehaviour.instance);
	}
}
