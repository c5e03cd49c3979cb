/*
 * Shows a hub track's details: author, plays, age and rating. Private tracks get publish, edit and
 * delete buttons; published tracks get a top-ten records list. SetupTrackDetails fills the labels
 * and starts a network fetch. Its handle, m_rrrCoroutine, also marks whether results are still
 * wanted. Update shrinks the panel for private tracks. Playing routes a published track through a
 * ghost-data fetch into race mode, a track with an invalidCode to an editor prompt, and any other
 * track into testing mode. Publishing runs checks first, then saves the track remotely.
 */
using System;
using UnityEngine;
using Code.GameModes;

public class ScreenHUBTrackDetails : TrackDetailsBase
{
	[Header("Grid:")]
	public UIGrid 				m_gridRecords;

	public UIButton				m_buttonPublish;
	public UIButton				m_buttonEdit;
	public UIButton				m_buttonDelete;

	[Header("Containers:")]
	public Transform			m_scrollContainer;
	public Transform			m_loadingContainer;

	public UIWidget				m_scaleContainer;

	static internal ScreenHUBTrackDetails instance
	{ get; private set; }

	/// <summary>
	/// The full container height is captured once in InitScreen; Update scales from it.
	/// </summary>
	float				m_heightFull;
	bool				m_updateAnchors;
	/// <summary>
	/// Cleared while the publish confirmation is up, which freezes the panel height until the next
	/// SetupTrackDetails sets it again.
	/// </summary>
	bool				m_resizeWindow = true;
	/// <summary>
	/// Handle of the running results fetch; null means no results are wanted, and the success
	/// callback checks it.
	/// </summary>
	Coroutine			m_rrrCoroutine;

	public override void InitScreen ()
	{
		instance = this;
		m_heightFull = m_scaleContainer.height;
	}

	public override void SetupTrackDetails (TrackEntity track)
	{	
		base.SetupTrackDetails(track);

		m_resizeWindow = true;
		NGUITools.SetActive(m_loadingContainer.gameObject, false);

		string secsElapsed 	= String.Empty;
		// Tracks that are not published, or have an empty updated field, show no elapsed time. The
		// field is parsed as a count of seconds.
		if (track.status == (int)TrackStatus.Published && track.updated.Length > 0)
		{
			TimeSpan t1				= TimeSpan.FromSeconds (int.Parse(track.updated));
			secsElapsed				= g_Misc.GetTimeElapsedString(t1);
		}
		
		// 0 plays gives an empty string, 1 gives "1 play", and 3 gives "3 plays", each ending in a
		// newline.
		string sPlays = track.plays > 0 ? track.plays + " play" + (track.plays > 1 ? "s \n" : " \n"): string.Empty;
		// Elapsed time is only shown for tracks with cupId 0.
		m_trackDesc.text 		 = track.author + "\n" + sPlays + (track.cupId != 0 ? String.Empty : secsElapsed);
		m_trackRating.text		 = track.GetRating() + "%";

		NGUITools.SetActive(m_buttonPublish.gameObject, track.status == (int)TrackStatus.Private);
		NGUITools.SetActive(m_buttonEdit.gameObject, track.status == (int)TrackStatus.Private);
		NGUITools.SetActive(m_trackDesc.gameObject, track.status != (int)TrackStatus.Private);
		NGUITools.SetActive(m_buttonDelete.gameObject, track.status == (int)TrackStatus.Private);
		NGUITools.SetActive(m_scrollContainer.gameObject, track.status == (int)TrackStatus.Published);
		FillRankingPlayersList((TrackStatus)track.status);
	}

	internal override void ScreenDisable ()
	{
		base.ScreenDisable ();
		if (m_rrrCoroutine != null)
		{
			StopCoroutine(m_rrrCoroutine);
			m_rrrCoroutine = null;
		}
	}

	protected override void Update ()
	{
		base.Update();
		if (m_trackSelected != null && m_resizeWindow)
		{
			// Private tracks use 45% of the full height, so a full height of 800 becomes 360.
			int newHeight = (int)(m_heightFull * (m_trackSelected.status == (int)TrackStatus.Private ? 0.45f : 1.0f));
			if (m_scaleContainer.height != newHeight)
			{
				m_scaleContainer.height = newHeight;
				m_updateAnchors = true;
			}

			// The height changes at once, but anchors are only reset once the window is
			// interactable; m_updateAnchors keeps the reset pending across frames.
			if (instance.m_uiWindow.IsInteractable == false)
				return;
			
			if (m_updateAnchors)
			{
				m_updateAnchors = false;
				m_scaleContainer.ResetAnchors();
				m_scaleContainer.ResetAndUpdateAnchors();	
			}
		}
	}

	#region NET  results networking

	void FillRankingPlayersList (TrackStatus trackStatus)
	{
		foreach (Transform tr in m_gridRecords.transform)
		{
			// Every grid child except the "zz_ender" entry is destroyed.
			if (tr.name != "zz_ender")
				Destroy (tr.gameObject);
		}

		if (trackStatus != TrackStatus.Published)
		{
			// Non-published tracks set the record time to -1 and fetch nothing.
			ScreenRaceHUD.m_recordTime = -1;
			return;
		}
		
		NGUITools.SetActive(m_loadingContainer.gameObject, true);
		
		m_rrrCoroutine = ManagerNetwork.instance.RetrieveRaceResults(m_trackSelected.cupId, 
		                                                   m_trackSelected.id, 
		                                                   RetrieveRaceResultsMode.TopTen,
		   												   (fb, payload) =>
		{
			// If ScreenDisable has already cleared the handle, late results are discarded.
			if (m_rrrCoroutine == null)
			{ return; }
			 
			if (fb != null)
			{
				// The record is the first entry's race time, or 0 for an empty list.
				ScreenRaceHUD.m_recordTime = fb.Count > 0 ? fb[0].RaceTime : 0;
				for (int i = 0; i < fb.Count; i++)
				{
					Transform newElement = NGUITools.AddChild(m_gridRecords.gameObject, PrefabManager.PrefabEntity.trackPlayerElementRecord).transform;
					// Zero-padded names keep alphabetical order equal to rank order, and all of
					// them sort before "zz_ender".
					newElement.name = i.ToString("D2") + "_player";
					newElement.GetComponent<TrackPlayerElementRecord>().SetupTrackPlayerElementRecord(i, fb[i].PlayerInfo, i + 1, fb[i].RaceTime);
				}
				m_gridRecords.repositionNow = true;
				
				NGUITools.SetActive(m_loadingContainer.gameObject, false);
				NGUITools.SetActive(m_loading.gameObject, false);
				
				NGUITools.SetActive(m_buttonPlay.gameObject, true);
			}

			// A null result list still clears the handle but leaves the grid empty and the loading
			// state as it was.
			m_rrrCoroutine = null;
		},
	   	er =>
		{
			NGUITools.SetActive(m_loadingContainer.gameObject, false);
			string errorTitle = Localization.Get("ErrorDialog_Connection_Title");
			
			// Errors containing E50 or E51 get the invalid-data title instead of the connection
			// title. Dismissing the dialog closes this panel.
			if (er.Contains("E50") || er.Contains("E51"))
			{
				errorTitle 	 = Localization.Get("Track_InvalidData");
			}
			
			DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
	                                            string.Empty,                                    
	                                            errorTitle + g_Misc.GetLastErrorMsg(),
				                                 op =>
	                                             {
															OnPressButtonClose();
												 });

				m_rrrCoroutine = null;
		});
	}

	#endregion

	#region  Button delegates

	void PlayTrack ()
	{
		if (m_trackSelected.status == (int)TrackStatus.Published)
		{
			ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

			ManagerNetwork.instance.RetrieveRaceResults (m_trackSelected.cupId, 
			                                   m_trackSelected.id, 
			                                   RetrieveRaceResultsMode.GhostData, 
			                                   (fb, response) => 
			{
				// The ticket cost is deducted only once ghost data arrive successfully; the
				// response payload is kept on the profile.
				PlayerProfile.gameData.pocket.tickets 	-= m_trackSelected.tickets;
				PlayerProfile.gameData.lastPayload 		 = response;

				ScreenResults.SetupResults(fb);
				StorageManager.SetTrackGhostsStr(m_trackSelected.id, fb, true);

				ScreenLoadingModal.instance.HideLoadingModal(false);
				
				ManagerMusic.m_songType = SongType.None;
				GameModeFactory.CreateRaceMode(m_trackSelected);
				StorageManager.SaveLoadedTrack();

				ScreenLoadingModal.instance.SetupScreenLoadingModal(3, m_texture.mainTexture);
				ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);

				// Cup tracks (cupId above 0) also consume a season life.
				if (m_trackSelected.cupId > 0)
				{
					PlayerProfile.gameData.season.ConsumeLives();
				}
			},
			(er) => 
			{
				ScreenLoadingModal.instance.HideLoadingModal(false);
				DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
				                                string.Empty,
				                                "Conection Error! " + g_Misc.GetLastErrorMsg(),
				                                op => 
				{
				});
			});
		}
		else
		if (m_trackSelected.invalidCode != 0)
		{
			DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation,
			                                	   string.Empty,
		                                		   Localization.Get("Editor_InvalidTrack") + "\nERROR: " + m_trackSelected.invalidCode + "\n" + Localization.Get("General_GoToEditor"),
			                                  	   op => 
			{
				if (op)
					OnPressEditTrack();
			});
		}
		else
		{
			// A valid unpublished track starts testing mode with no results passed in.
			ManagerMusic.m_songType = SongType.None;
			ScreenResults.SetupResults(null);
			GameModeFactory.CreateTestingMode(m_trackSelected);
			ScreenLoadingModal.instance.SetupScreenLoadingModal(3, m_texture.mainTexture);
		}
	}

	public void OnPressEditTrack ()
	{
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
		ManagerMusic.m_songType = SongType.None;

		Debug.Log("Open " + m_trackSelected.id);
		GameModeFactory.CreateEditMode(m_trackSelected);

		ScreenLoadingModal.instance.HideLoadingModal(false);
		ScreenLoadingModal.instance.SetupScreenLoadingModal(3, null);
	}
	
	public override void OnPressPlayTrack ()
	{
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		// A cup track with no lives left opens the ticket refill flow instead of playing.
		// OnPressPlayTrackTickets skips this check.
		if (m_trackSelected.cupId > 0 && PlayerProfile.gameData.season.livesCount <= 0)
		{
			ManagerAnalytics.LogOutOfTicketsScreenDisplayed(null);
			UICupContainer.RefillOnlineCupsTickets();
		}
		else
		{
			PlayTrack();
		}
	}

	public override void OnPressPlayTrackTickets ()
	{
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		PlayTrack();
	}

	public void OnPressPublishTrack ()
	{	
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		// Publishing requires, in order, no invalid code, a screenshot and at least one play by
		// the owner. Each failure offers a way to fix it and returns.
		if (m_trackSelected.invalidCode != 0)
		{
			DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation,
			                                	   string.Empty,
			                                	   Localization.Get("Editor_InvalidTrack") + "\nERROR: " + m_trackSelected.invalidCode + "\n" + Localization.Get("General_GoToEditor"),
			                                	   op => 
			{
				if (op)
					OnPressEditTrack();
			});
			return;
		}

		if (m_trackSelected.screenshot == null)
		{
			DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation,
			                                	   string.Empty,
			                                       Localization.Get("Editor_MissingThumbnail"),
			                                	   op => 
			{
				if (op)
					OnPressEditTrack();
			});
			return;
		}

		if(m_trackSelected.yourPlays <= 0)
		{
			DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation,
			                                	   string.Empty,
			                                       Localization.Get("Editor_NeedPlay"),
			                                	   op => 
			{
				if (op)
					OnPressPlayTrack();
			});
			return;
		}

		Debug.Log("Publish track");

		m_resizeWindow = false;
		DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation,
		                                    string.Empty,
		                                    "publish track?",
		                                    op => 
		{
			if (op)
			{
				ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
				// The status is set to Published before saving so the saved track carries it. It
				// is reverted to Private if the save fails.
				m_trackSelected.status = (int)TrackStatus.Published;
				
				ManagerNetwork.instance.SaveTrack (m_trackSelected,
				                                   trackId =>
				{
					NGUITools.SetActive(m_buttonPublish.gameObject, false);
					NGUITools.SetActive(m_buttonEdit.gameObject, false);
					NGUITools.SetActive(m_buttonDelete.gameObject, false);

					ScreenLoadingModal.instance.HideLoadingModal(false);
					ScreenMyTrackSelector.instance.CreateTracks(TabTrackFilter.Private);
					ScreenManager.CloseScreen(typeof(ScreenHUBTrackDetails), true);

					ManagerAnalytics.LogTrackPublished();

					DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
			                                        	   string.Empty,
			                                        	   Localization.Get("HUB_TrackPublished_Msg"),
			                                               ok => 
					{
											
					});
				},
				error =>
				{
					ScreenLoadingModal.instance.HideLoadingModal(false);
					m_trackSelected.status = (int)TrackStatus.Private;
				});
			}
		});
	}

	public void OnPressRemove ()
	{
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation,
		                                "Track",
		                                "Remove track?",
		                                op => 
		{
			if (op)
			{	
				// Deletes the track from storage, rebuilds the private track list and closes the
				// panel.
				StorageManager.DeleteTrack (m_trackSelected.id);
				ScreenMyTrackSelector.instance.CreateTracks(TabTrackFilter.Private);
				ScreenManager.CloseScreen(typeof(ScreenHUBTrackDetails), true);
			}
		});
	}

	#endregion

	public override void OnPressButtonClose ()
	{
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		ScreenManager.CloseScreen(typeof(ScreenHUBTrackDetails), true);
	}
}
