/*
 * Shows the end-of-race results and drives what follows them. A static results list, set by the
 * static SetupResults, is merged with the player's new time, sorted and drawn as rows. A small
 * state machine then runs. Non-private tracks go to SendResults, which posts the race to the
 * server. The server reply decides the rewards start screen, whether to show story stars or a
 * track rating, and when the player may continue. The continue callback fires at most once per
 * setup: from a tap in TapToContinue or from the rating callback. After that the state becomes
 * Null.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class ScreenResults : ScreenBase
{
	public delegate void OnPressContinue();
	private OnPressContinue onPressContinue;
	
	public delegate void OnPressRestart();
	private OnPressRestart onPressRestart;

	internal static ScreenResults instance { get; private set; }
	internal ResultsState m_state;
	
	[Header("Elements:")]
	public UILabel m_loadingLabel;
	public UILabel m_placeLabel;
	public TweenAlpha m_newRecordTween;
	public UIGrid m_gridResults;
	public Transform m_continueLabelContainer;
	public UILabel m_continueLabel;

	[Header("Story:")]
	public Transform m_starsStoryContainer;
	public Transform[] m_starsStory;

	[Header("HUB:")]
	public UIRating m_ratingContainer;
	
	/// <summary>
	/// Static and shared: the static SetupResults fills it before the instance SetupResults merges
	/// the player into it.
	/// </summary>
	private static List<RaceResults> m_results;
	private TrackStatus m_trackStatus;
	
	public override void InitScreen()
	{
		instance = this;
		
		m_blockerWidget.onButtonClick += OnPressButtonContinue;
	}
	
	public static void SetupResults(List<RaceResults> results)
	{
		m_results = results;
	}

	public static List<RaceResults> GetResults()
	{
		return m_results;
	}

	#region RESULTS

	/// <summary>
	/// Kept from the submitted results so the RateTrack state can rate the same cup and track; -1
	/// when nothing was sent.
	/// </summary>
	private int m_cupId = -1;
	private int m_trackId = -1;

	public void SetupResults(int myTimeMilliseconds, OnPressContinue callback)
	{
		onPressContinue = callback;

		NGUITools.SetActive(m_newRecordTween.gameObject, false);
		NGUITools.SetActive(m_continueLabelContainer.gameObject, false);
		NGUITools.SetActive(m_starsStoryContainer.gameObject, false);
		NGUITools.SetActive(m_ratingContainer.gameObject, false);

		// With no last-selected track, the status stays Private, which skips the upload.
		m_trackStatus = TrackStatus.Private;
		if(ManagerTrack.m_lastSelectedTrack != null)
		{
			m_trackStatus = (TrackStatus)ManagerTrack.m_lastSelectedTrack.status;
		}

		if(m_results != null)
		{
			bool hasWinning = false;
			for(int i = 0; i < m_results.Count; i++)
			{
				// The player's row is found by token. The record badge shows only when the new
				// time beats the stored one. Example: stored 62000, new 48000 shows the badge. The
				// stored time is replaced either way.
				if(m_results[i].PlayerInfo.token == PlayerProfile.gameData.info.token)
				{
					hasWinning = true;
					NGUITools.SetActive(m_newRecordTween.gameObject, (m_results[i].RaceTime > myTimeMilliseconds));
					
					m_results[i].RaceTime = myTimeMilliseconds;
					// Sorting ascending by time puts the fastest first, e.g. [50000 other, 48000
					// me] becomes [48000 me, 50000 other]. The field now holds the new sorted
					// list.
					m_results = m_results.OrderBy(rc => rc.RaceTime).ToList();
					break;
				}
			}

			// A player with no row gets one added before sorting.
			if(!hasWinning)
			{
				m_results.Add(new RaceResults(PlayerProfile.gameData.info, myTimeMilliseconds, null, null));
				m_results = m_results.OrderBy(rc => rc.RaceTime).ToList();
			}
		}

		if(ScreenRaceHUD.instance.m_kartTarget != null)
		{
			m_placeLabel.text = ScreenRaceHUD.instance.m_kartTarget.entity.place.ToString();
		}

		FillResultsList();
		EnterResultsState((m_trackStatus != TrackStatus.Private) ? ResultsState.SendResults : ResultsState.TapToContinue);

		ScreenManager.OpenScreen(typeof(ScreenResults));
	}

	private void EnterResultsState(ResultsState newState)
	{
		m_state = newState;
		switch(m_state)
		{
			
			case ResultsState.SendResults:
			{
				NGUITools.SetActive(m_loadingLabel.gameObject, true);

				if(ManagerNetwork.m_sendResultDataStack != null)
				{
					// Without a kart entity the place falls back to 3, which plays the defeat
					// sound.
					int place = 3;
					if(KartBehaviour.instance != null && KartBehaviour.instance.entity != null)
					{
						place = KartBehaviour.instance.entity.place;
					}

					m_cupId = ManagerNetwork.m_sendResultDataStack.cupId;
					m_trackId = ManagerNetwork.m_sendResultDataStack.trackId;

					ManagerSounds.Play("End race finish line");
					if(place == 1)
					{
						ManagerSounds.Play("End race finish victory", 1.0f);
					}
					else
					{
						ManagerSounds.Play("End race finish defeat", 1.0f);
					}
					
					// Story tracks send no record. The pending data is cleared right after the
					// request is made, so re-entering this state cannot submit the same race
					// twice.
					ManagerNetwork.instance.SendRaceResults(ManagerNetwork.m_sendResultDataStack.cupId, ManagerNetwork.m_sendResultDataStack.trackId, place, (m_trackStatus == TrackStatus.Story) ? null : ManagerNetwork.m_sendResultDataStack.record, new SendRaceResultsOk((MsgReturnSendRaceResults result)=>
					{
						GameModeBase.Instance.ReportGhostErrors(result.RaceId);

						ScreenRaceRewardsTrophy.m_newTrophy = null;
						ScreenRaceRewardsChest.m_newChest = result.NewChest;
						ScreenRaceRewardsChest.m_newChestSlotTarget = PlayerProfile.gameData.slots.GetFirstEmptySlot();
						ScreenLevelUp.instance.SetupEarnedXP(result.XP);

						// The chest update is requested only when an empty slot index was found
						// and the new chest has a positive ready time.
						if(ScreenRaceRewardsChest.m_newChestSlotTarget > -1 && result.NewChest != null && result.NewChest.readyOn > 0)
						{
							ManagerNetwork.instance.ManagePlayerChests(ScreenRaceRewardsChest.m_newChestSlotTarget + 1, (Slots slots)=>
							{
								PlayerProfile.gameData.slots.chests = slots.chests;
								PlayerProfile.gameData.slots.RefreshTimers();
							},
							(string error)=>
							{
							});
						}
						
						if(result.StoryResult != null)
						{
							// A trophy id of "0" or empty is treated as no trophy.
							if(result.StoryResult.NewTrophy != null && result.StoryResult.NewTrophy.id != "0" && result.StoryResult.NewTrophy.id != string.Empty)
							{
								PlayerProfile.gameData.trophyRoom.AddTrophy(result.StoryResult.NewTrophy);
								ScreenRaceRewardsTrophy.m_newTrophy = result.StoryResult.NewTrophy;

								if(result.NewChest != null)
								{
									ManagerAnalytics.LogInstantChestReceived("StoryStage", ManagerAnalytics.ChestTypeNameConverter(result.NewChest.type), 1, result.NewChest.theme);
								}
							}
							else if(result.NewChest != null)
							{
								ManagerAnalytics.LogTimedChestReceived("StoryStage", ManagerAnalytics.ChestTypeNameConverter(result.NewChest.type), 1, result.NewChest.theme);
							}

							PlayerProfile.gameData.storyMode.SaveLevel(TrackBehaviour.instance.entity.id, result.StoryResult.StarsNow);

							if(result.StoryResult.StoryNPCs != null && result.StoryResult.StoryNPCs.Count > 0)
							{
								PlayerProfile.gameData.storyMode.storyNPCs = result.StoryResult.StoryNPCs;
							}
						}

						// The next start screen is picked in priority order: level-up XP, then a
						// trophy, then a chest, then back to the hub, track selector or story
						// screen the player came from.
						if(ScreenLevelUp.m_earnedXP > 0)
						{
							ScreenManager.SetStartScreen(typeof(ScreenLevelUp));
						}
						else if(ScreenRaceRewardsTrophy.m_newTrophy != null)
						{
							ScreenManager.SetStartScreen(typeof(ScreenRaceRewardsTrophy));
						}
						else if(ScreenRaceRewardsChest.m_newChest != null)
						{
							ScreenManager.SetStartScreen(typeof(ScreenRaceRewardsChest));
						}
						else if(ScreenManager.fallbackScreen is ScreenRaceHUB)
						{
							ScreenManager.SetStartScreen(typeof(ScreenRaceHUB));
						}
						else if(ScreenManager.fallbackScreen is ScreenMyTrackSelector)
						{
							ScreenManager.SetStartScreen(typeof(ScreenMyTrackSelector));
						}
						else if(ScreenManager.fallbackScreen is ScreenStory)
						{
							ScreenManager.SetStartScreen(typeof(ScreenStory));
						}

						NGUITools.SetActive(m_loadingLabel.gameObject, false);
						// Story tracks with a story result show stars, which end in TapToContinue.
						// Other tracks go to RateTrack when the server asks for a vote.
						if(m_trackStatus == TrackStatus.Story && result.StoryResult != null)
						{
							SetupStoryStarsAnim(result.StoryResult);
						}
						else
						{
							if(result.AskForVote > 0)
							{
								EnterResultsState(ResultsState.RateTrack);
							}
							else
							{
								EnterResultsState(ResultsState.TapToContinue);
							}
						}

						ManagerTutorial.instance.UpdateUnlockUI();
					}),
					(string error)=>
					{
						NGUITools.SetActive(m_loadingLabel.gameObject, false);
						EnterResultsState(ResultsState.TapToContinue);
					});
					ManagerNetwork.m_sendResultDataStack = null;
				}
				else
				{
					m_cupId = -1;
					m_trackId = -1;
					NGUITools.SetActive(m_loadingLabel.gameObject, false);
					EnterResultsState(ResultsState.TapToContinue);
				}
			}
			break;

			case ResultsState.StoryStars:
			{
				// Stars are set before this state is entered, so it passes straight on to waiting
				// for a tap.
				EnterResultsState(ResultsState.TapToContinue);
			}
			break;

			case ResultsState.RateTrack:
			{
				NGUITools.SetActive(m_continueLabelContainer.gameObject, true);
				NGUITools.SetActive(m_ratingContainer.gameObject, true);

				m_continueLabel.text = Localization.Get("RateTrack_Title");

				m_ratingContainer.SetupRating(m_cupId, m_trackId, ()=>
				{
					// The state check makes the rating callback fire the continue callback at most
					// once.
					if(m_state != ResultsState.Null)
					{
						if(onPressContinue != null)
						{
							onPressContinue();
						}
						m_state = ResultsState.Null;
					}
				});
			}
			break;

			case ResultsState.TapToContinue:
			{
				NGUITools.SetActive(m_continueLabelContainer.gameObject, true);
				NGUITools.SetActive(m_loadingLabel.gameObject, false);
				m_continueLabel.text = Localization.Get("General_TapToContinue");
			}
			break;
		}
	}

	private void FillResultsList()
	{
		foreach (Transform child in m_gridResults.transform)
		{
			// The "zz_ender" child is kept while every other row is destroyed.
			if(child.name != "zz_ender")
			{
				Destroy(child.gameObject);
			}
		}
		
		if(m_results != null)
		{
			for(int i = 0; i < m_results.Count; i++)
			{
				GameObject recordGO = NGUITools.AddChild(m_gridResults.gameObject, PrefabManager.PrefabEntity.trackPlayerElementRecord);
				Transform recordTransf = recordGO.transform;

				// Row names are zero-padded, so index 0 is named "01_recordTab".
				recordTransf.name = (i+1).ToString("D2")+"_recordTab";
				
				recordTransf.GetComponent<TrackPlayerElementRecord>().SetupTrackPlayerElementRecord(i, m_results[i].PlayerInfo, (i+1), m_results[i].RaceTime);
			}
			
			m_gridResults.repositionNow = true;
		}
		else
		{
			// Without shared results, the table shows only the best ghost time as the local player
			// in first place.
			KartStateRecorder ghostRecord = TrackBehaviour.instance.entity.ghosts.GetGhostRecord(TrackBehaviour.instance.entity.ghosts.GetBestRecordIndex());
			if(ghostRecord != null)
			{
				// Seconds become milliseconds, so 62.5 becomes 62500. A zero or negative time adds
				// no row.
				int ghostTime = (int)(ghostRecord.GetTotalTime()*1000);
				if(ghostTime > 0)
				{
					GameObject recordGO = NGUITools.AddChild(m_gridResults.gameObject, PrefabManager.PrefabEntity.trackPlayerElementRecord);
					recordGO.transform.GetComponent<TrackPlayerElementRecord>().SetupTrackPlayerElementRecord(0, PlayerProfile.gameData.info, (1), ghostTime);
				}
			}
		}
	}

	private void SetupStoryStarsAnim(StoryResult storyResult)
	{
		NGUITools.SetActive(m_starsStoryContainer.gameObject, true);
		for(int i = 0; i < m_starsStory.Length; i++)
		{
			// Shows the first StarsNow stars; with three stars and StarsNow 2, the first two show.
			NGUITools.SetActive(m_starsStory[i].gameObject, (i < storyResult.StarsNow));
		}
		EnterResultsState(ResultsState.StoryStars);
	}

	#endregion

	#region INPUTS

	public void OnPressButtonContinue()
	{
		if(!m_uiWindow.IsInteractable) return;
		
		// Taps do nothing while results are still sending or a rating is pending. Setting Null
		// afterwards ignores further taps.
		if(m_state == ResultsState.TapToContinue)
		{
			if(onPressContinue != null)
			{
				onPressContinue();
			}
			m_state = ResultsState.Null;
		}
	}

	public void OnPressButtonRestart()
	{
		if(!m_uiWindow.IsInteractable) return;
		
		if(onPressRestart != null)
		{
			onPressRestart();
		}
	}

	#endregion

	private Dictionary<string, object> BuildLevelData(string mode = "", int level = 0, int place = 0)
	{
		// Packs the mode, level and place under the keys "Mode", "Level" and "Place".
		Dictionary<string, object> custom_parameter = new Dictionary<string, object>();
		custom_parameter.Add("Mode", mode);  
		custom_parameter.Add("Level", level);
		custom_parameter.Add("Place", place);
		return custom_parameter;
	}

}
