using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ScreenChampionship : ScreenRaceHUBBase
{
	public static ScreenChampionship instance {get; private set;}

	[Header("Elements:")]
	public Transform m_containerNoCups;
	public Transform m_containerTracks;
	public Transform m_containerSnap;
	bool m_isSnapping = false;
	static bool m_isSnaped;
	Vector3 m_snapTarget;

	[Header("Screen positions:")]
	public float m_snapedPos = 1160.0f;
	public float m_startPos = -50.0f;
	float snapForce = 800.0f;

	public EndlessScrollView m_endlessCoats;
	static Cup m_centeredCup = null;
	Vector3 m_coatsStartPos;
	Vector3 m_coatsTgtPos;

	public UIScrollView m_scrollCoats;
	public UIGrid m_gridCoats;

	public UIGrid m_gridTracks;
	public Transform m_tracksLoading;
	Vector3 m_tracksStartPos;
	Vector3 m_tracksTgtPos;

	public UICenterOnChild m_centerOnChildCoats;

	public ButtonBase m_buttonChampionshipDetails;
	public UISprite m_arrowButtonL;
	public UISprite m_arrowButtonR;

	Dictionary<int, List<TrackEntity>> m_cupsTracks;
	bool m_refreshTracks;

	public override void InitScreen()
	{
		base.InitScreen();

		instance = this;

		m_cupsTracks = new Dictionary<int, List<TrackEntity>>();

		m_coatsStartPos = m_endlessCoats.transform.localPosition;
		m_tracksStartPos = m_containerTracks.localPosition;
	}

	public void SetupChampionship()
	{
		bool championshipUnlocked = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ScreenChampionship);
		bool championshipIsNew = ManagerTutorial.instance.IsUnlockUINew(UnlockUI.ScreenChampionship);

		SetupLockContent(championshipUnlocked, championshipIsNew, ManagerTutorial.instance.GetChampionshipsUnlockLevel());
		if (championshipUnlocked && !championshipIsNew)
		{
			GetCups();
		}

		ScreenManager.NextScreen(typeof(ScreenChampionship));
	}

	Coroutine m_litCoroutine = null;
	void GetCups()
	{
		List<Cup> openCups = null;

		// Only get cups list once
		if (m_cupsTracks.Count == 0 && m_litCoroutine == null)
		{
			openCups = PlayerProfile.gameData.season.GetOpenCups();
			NGUITools.SetActive(m_scrollCoats.gameObject, false);
			NGUITools.SetActive(m_buttonChampionshipDetails.gameObject, false);
			NGUITools.SetActive(m_containerNoCups.gameObject, openCups.Count == 0);
			
			if (openCups.Count > 0)
			{
				ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);
				m_litCoroutine = ManagerNetwork.instance.ListTracks(ManagerNetwork.TracksFilter.Championships, ManagerNetwork.TracksOrder.MostRecent, string.Empty, 1, PlayerProfile.gameData.gameVars.trackListMaxResults, delegate(MsgReturnListTracks result)
				{
					for (int i = 0; i < result.tracks.Count; i++)
					{
						TrackEntity track = result.tracks[i];
						if (!m_cupsTracks.ContainsKey(track.cupId))
						{
							m_cupsTracks.Add(track.cupId, new List<TrackEntity>());
						}
						m_cupsTracks[track.cupId].Add(track);
					}
					ScreenLoadingModal.instance.HideLoadingModal();
					NGUITools.SetActive(m_scrollCoats.gameObject, true);
					NGUITools.SetActive(m_buttonChampionshipDetails.gameObject, true);

					m_litCoroutine = null;
				},
				delegate(string error)
				{
					ScreenLoadingModal.instance.HideLoadingModal();
					NGUITools.SetActive(m_scrollCoats.gameObject, true);
					NGUITools.SetActive(m_buttonChampionshipDetails.gameObject, true);
					m_litCoroutine = null;
				});
			}
		}
		else
		{
			NGUITools.SetActive(m_scrollCoats.gameObject, true);
			NGUITools.SetActive(m_buttonChampionshipDetails.gameObject, true);
		}

		DoSnap(m_isSnaped, true);
		FillCoatsList(openCups);
	}

	void FillCoatsList(List<Cup> listCups)
	{
		if (listCups == null)
			return;

		int indexToCenter = -1;

		m_endlessCoats.BuildScroll(PlayerProfile.gameData.gameVars.trackListMaxResults);

		for (int i = 0; i < listCups.Count; i++)
		{
			Cup cup = listCups[i];
			ChampionshipData data = new ChampionshipData(cup, OnCenterCoat, OnClickCoat);
			m_endlessCoats.m_itemDatas.Add(data);
			if (m_centeredCup != null && m_centeredCup.id == data.cup.id)
				indexToCenter = i;
		}

		m_endlessCoats.RefreshLoopScrollView();
		if (indexToCenter >= 0)
		{
			m_buttonChampionshipDetails.m_label.text = m_centeredCup.name;
			m_endlessCoats.CenterOnItem(indexToCenter);
		}
	}

	void FillTracksList(int cupId)
	{
		List<TrackEntity> listTracks;
		if (!m_cupsTracks.TryGetValue(cupId, out listTracks))
			listTracks = new List<TrackEntity>();
		List<Transform> cells = m_gridTracks.GetChildList();

		for (int i = 0; i < cells.Count; i++)
		{
			TrackChampionshipElement element = cells[i].GetComponent<TrackChampionshipElement>();
			element.transform.name = (i + 1).ToString("D2") + "_track";

			if (i < listTracks.Count)
			{
				element.SetupTrackChampionship(listTracks[i]);
			}
			else
			{
				element.SetupTrackChampionship();
			}
		}

		m_gridTracks.Reposition();
		m_gridTracks.repositionNow = true;

		NGUITools.SetActive(m_gridTracks.gameObject, true);
		NGUITools.SetActive(m_tracksLoading.gameObject, false);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Red);
		ScreenTopBar.instance.SetupTopBar(TopBarMode.AllButtons, TopBarState.Cups);
		ScreenTopBar.instance.EnableButtonHome(false);
		ScreenGameModeBar.instance.SetupGameModeBar();
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();
	}

	void DoSnap(bool snaped, bool instant)
	{
		m_isSnaped = snaped;
		
		m_arrowButtonL.flip = m_isSnaped ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
		m_arrowButtonR.flip = m_isSnaped ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;

		float snapedPos = m_snapedPos * m_containerSnap.localScale.x;
		float startPos = m_startPos;
		m_snapTarget = new Vector3(m_containerSnap.localPosition.x, m_isSnaped ? snapedPos : startPos, m_containerSnap.localPosition.z);
		m_coatsTgtPos = new Vector3(m_coatsStartPos.x, m_isSnaped ? m_coatsStartPos.y + snapForce : m_coatsStartPos.y, m_coatsStartPos.z);
		m_tracksTgtPos = new Vector3(m_tracksStartPos.x, m_isSnaped ? m_tracksStartPos.y : m_tracksStartPos.y - snapForce, m_tracksStartPos.z);

		if (instant)
		{
			m_containerSnap.localPosition = m_snapTarget;
			m_endlessCoats.transform.localPosition = m_coatsTgtPos;
			m_containerTracks.localPosition = m_tracksTgtPos;
			NGUITools.SetActive(m_containerTracks.gameObject, m_isSnaped);
			NGUITools.SetActive(m_gridTracks.gameObject, false);
			NGUITools.SetActive(m_tracksLoading.gameObject, m_isSnaped);
			NGUITools.SetActive(m_endlessCoats.gameObject, !m_isSnaped);
		}
		else
		{
			if(m_isSnaped)
			{
				NGUITools.SetActive(m_containerTracks.gameObject, true);
				NGUITools.SetActive(m_gridTracks.gameObject, false);
				NGUITools.SetActive(m_tracksLoading.gameObject, true);
			}
			else
			{
				NGUITools.SetActive(m_endlessCoats.gameObject, true);
			}
		}
		m_refreshTracks = m_isSnaped;
		m_isSnapping = !instant;
	}

	void Update()
	{
		m_centerOnChildCoats.enabled = m_uiWindow.IsInteractable;
		
		if (m_isSnapping)
		{
			m_containerSnap.localPosition = NGUIMath.SpringLerp(m_containerSnap.localPosition, m_snapTarget, 10.0f, RealTime.deltaTime);
			m_endlessCoats.transform.localPosition = NGUIMath.SpringLerp(m_endlessCoats.transform.localPosition, m_coatsTgtPos, 8.0f, RealTime.deltaTime);
			m_containerTracks.localPosition = NGUIMath.SpringLerp(m_containerTracks.localPosition, m_tracksTgtPos, 8.0f, RealTime.deltaTime);

			if ((m_containerSnap.localPosition - m_snapTarget).sqrMagnitude < 0.1f &&
				(m_endlessCoats.transform.localPosition - m_coatsTgtPos).sqrMagnitude < 0.1f &&
				(m_containerTracks.localPosition - m_tracksTgtPos).sqrMagnitude < 0.1f
				)
			{
				m_isSnapping = false;
				NGUITools.SetActive(m_endlessCoats.gameObject, !m_isSnaped);
				NGUITools.SetActive(m_containerTracks.gameObject, m_isSnaped);
			}
		}

		if(m_refreshTracks && m_cupsTracks.Count > 0)
		{
			m_refreshTracks = false;
			FillTracksList(m_centeredCup.id);
		}
		

		var swipes = Input.touches.Where(p =>
									p.phase == TouchPhase.Moved);
		foreach (var swipe in swipes)
		{
			if (!m_isSnapping && m_scrollCoats.currentMomentum.x == 0)
			{
				if (swipe.deltaPosition.y > 1.0f)
				{
					DoSnap(true, false);
				}
				else if (swipe.deltaPosition.y < -1.0f)
				{
					DoSnap(false, false);
				}
			}
		}
	}

	public void OnClickCoat(CoatChampionshipElement coat)
	{
		if (!instance.m_uiWindow.IsInteractable) return;

		if (coat.IsCentered)
		{
			OnPressButtonSnap();
		}
		else
		{
			m_centerOnChildCoats.CenterOn(coat.transform);
			OnCenterCoat(coat);
		}
	}

	public void OnCenterCoat(CoatChampionshipElement coat)
	{
		m_centeredCup = coat.m_cup;
		m_buttonChampionshipDetails.m_label.text = m_centeredCup.name;
	}

	public override void OnPressTrackSelector(TrackEntity entity)
	{
		if (!instance.m_uiWindow.IsInteractable) return;

		base.OnPressTrackSelector(entity);
	}

	public override void OnPressButtonUnlockMode()
	{
		if (!instance.m_uiWindow.IsInteractable) return;

		NGUITools.SetActive(m_lockedContainer.gameObject, false);
		NGUITools.SetActive(m_unlockedContainer.gameObject, true);

		GetCups();
		ManagerTutorial.instance.CheckUnlockUI(UnlockUI.ScreenChampionship, false);
		ScreenGameModeBar.instance.UpdateButtons();
	}

	public void OnPressButtonSnap()
	{
		if (!instance.m_uiWindow.IsInteractable) return;

		if (m_scrollCoats.currentMomentum.x != 0) 
			return;
		DoSnap(!m_isSnaped, false);
	}

	public void OnPressButtonDetails()
	{
		if (!instance.m_uiWindow.IsInteractable) return;

		ScreenDialogCup.instance.SetupDialogCup(m_centeredCup);
	}

	public void OnPressButtonStandings()
	{
	}
}
