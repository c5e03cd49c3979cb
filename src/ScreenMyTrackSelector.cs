/*
 * Hub screen listing the player's own tracks under three tabs: private tracks read from local
 * storage, and published and favorite tracks fetched from the server. InitScreen registers the
 * tabs. ScreenEnable applies the tutorial lock and loads the private tab when unlocked. Every
 * input handler ignores presses while the window is not interactable, and the add button stores a
 * new local track and starts edit mode on it.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;

public class ScreenMyTrackSelector: ScreenRaceHUBBase
{
	internal static ScreenMyTrackSelector instance { get; private set; }

	public override void InitScreen()
	{
		base.InitScreen();

		instance = this;
		
		List<TabFilter> filters = new List<TabFilter>()
		{
			new TabFilter(Localization.Get("MyTracks_PrivateTracks"), (int)TabTrackFilter.Private, OnPressTabHUBFilter),
			new TabFilter(Localization.Get("MyTracks_PublishedTracks"), (int)TabTrackFilter.Published, OnPressTabHUBFilter),
			new TabFilter(Localization.Get("MyTracks_FavoriteTracks"), (int)TabTrackFilter.Favorite, OnPressTabHUBFilter),
		};
		m_hubSystem.Init(filters);
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
				
		ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Orange);
		ScreenTopBar.instance.SetupTopBar(TopBarMode.AllButtons, TopBarState.HUB, true);
		ScreenTopBar.instance.EnableButtonHome(false);
		ScreenGameModeBar.instance.SetupGameModeBar();
	}
	
	//////////////////////////////////////////////////////////////
	/// UPDATES
	//////////////////////////////////////////////////////////////
	internal override void ScreenEnable()
	{
		// Tracks load only when the screen is unlocked and its unlock is no longer new; otherwise
		// only the lock content set up from these flags and the editor unlock level is shown.
		bool isUnlocked = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ScreenMyTracks);
		bool isNew = ManagerTutorial.instance.IsUnlockUINew(UnlockUI.ScreenMyTracks);

		SetupLockContent(isUnlocked, isNew, ManagerTutorial.instance.GetEditorUnlockLevel());

		if(isUnlocked && !isNew)
		{
			CreateTracks(TabTrackFilter.Private);
		}

		base.ScreenEnable();
	}

	public void SetupMyTrackSelector()
	{
		ScreenManager.NextScreen(typeof(ScreenMyTrackSelector));
	}

	public override void CreateTracks (TabTrackFilter filter)
	{
		// Private tracks come from local storage with status 0; every other filter is requested
		// from the server, newest first.
		int status = filter == TabTrackFilter.Private ? 0 : 1;
		if (filter == TabTrackFilter.Private)
		{
			m_hubSystem.SetupTrackHUBLocal(StorageManager.FindTracksByStatus(status), filter, OnPressTrackSelector);
		}
		else
		{
			m_hubSystem.GetTracksFromServer(filter, ManagerNetwork.TracksOrder.MostRecent, string.Empty, OnPressTrackSelector);
		}
	}

	//////////////////////////////////////////////////////////////
	/// INPUTS
	//////////////////////////////////////////////////////////////

	public override void OnPressTabHUBFilter(int filterId)
	{
		if (!instance.m_uiWindow.IsInteractable)
		{
			return;
		}

		base.OnPressTabHUBFilter(filterId);
	}
	
	public override void OnPressTrackSelector(TrackEntity entity)
	{
		if (!instance.m_uiWindow.IsInteractable)
		{
			return;
		}

		base.OnPressTrackSelector(entity);
	}
	
	/// <summary>
	/// Swaps the lock view for the track content and loads the private tab, as ScreenEnable does
	/// for a screen already unlocked.
	/// </summary>
	public override void OnPressButtonUnlockMode()
	{
		if (!instance.m_uiWindow.IsInteractable)
		{
			return;
		}

		NGUITools.SetActive(m_lockedContainer.gameObject, false);
		NGUITools.SetActive(m_unlockedContainer.gameObject, true);
		CreateTracks(TabTrackFilter.Private);
		ManagerTutorial.instance.CheckUnlockUI(UnlockUI.ScreenMyTracks);
		ScreenGameModeBar.instance.UpdateButtons();
	}

	public override void OnPressButtonBack()
	{
		if (!instance.m_uiWindow.IsInteractable)
		{
			return;
		}

		base.OnPressButtonBack();
	}

	
	public void OnButtonPressedAdd()
	{
		if (!instance.m_uiWindow.IsInteractable)
		{
			return;
		}

		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
		
		// Clears the last selected track before a new one is stored and handed to edit mode. The
		// short modal is then replaced by a second SetupScreenLoadingModal call that this method
		// never hides.
		ManagerTrack.m_lastSelectedTrack = null;
		TrackEntity trackEntity = StorageManager.AddNewTrack();
		GameModeFactory.CreateEditMode(trackEntity);
				
		ScreenLoadingModal.instance.HideLoadingModal(false);
		ScreenLoadingModal.instance.SetupScreenLoadingModal(3, null);
	}
}
