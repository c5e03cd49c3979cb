using UnityEngine;

/// <summary>
/// Pages through the rewards of one ended cup or season, one item per showing. The cup takes
/// priority when both statics are set. Each SetupSeasonRewards call shows tokens first, then the
/// first trophy, then the first valid instant chest, and removes the shown item from the reward
/// data so the next showing moves on. OnPressContinue either hides the page, or routes to league-up
/// or opening the chest. When nothing is left, it removes the entry locally, tells the server, and
/// on success adds the saved token total to the pocket.
/// </summary>
public class ScreenSeasonRewards : ScreenRaceRewardsBase
{
	// Singleton
	public static ScreenSeasonRewards instance { get; private set; }

	// Elements

	private RewardsState m_state;

	public Transform m_pointsContainer;
	public Transform m_tokensContainer;
	public CoatTrophyElement m_trophy;
	public Transform m_chestContainer;
	public UIChest m_uiChest;

	public UILabel m_rewardName;

	// Static

	public static EndedCup m_endedCup;
	public static EndedSeason m_endedSeason;

	private Chest m_curInstantChest;
	/// <summary>
	/// Token count added to the pocket when a done request to the server succeeds.
	/// </summary>
	private int m_totalTokens;
	/// <summary>
	/// The cup or season that m_totalTokens belongs to, compared by reference.
	/// </summary>
	private object m_tokensOf;

	// Awake ---------------------------
	public override void InitScreen()
	{
		base.InitScreen();

		instance = this;
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();
	}


	protected override void OnEnable()
	{
		base.OnEnable();

		SetupSeasonRewards();

		m_containerTween.enabled = true;
		m_containerTween.PlayForward();
	}

	// Populate ---------------------------
	public void SetupSeasonRewardsFallback()
	{
		if (PlayerProfile.gameData.season.HaveCupRewardsToCollect(ScreenSeasonRewards.m_endedCup) ||
			PlayerProfile.gameData.season.HaveSeasonRewardsToCollect((ScreenSeasonRewards.m_endedSeason)))
		{
			if (PlayerProfile.gameData.season.HaveSeasonPointsToCollect(ScreenSeasonRewards.m_endedCup))
			{
				EndedCup cup = ScreenSeasonRewards.m_endedCup;
				// The cup is cleared and removed from the local list before the request, so a
				// failed request only sends the player home.
				ScreenSeasonRewards.m_endedCup = null;
				PlayerProfile.gameData.season.endedCups.Remove(cup);

				ManagerNetwork.instance.EndedCupDone(cup.id.ToString(),
					delegate(MsgReturnEndedCupDone result)
					{
						
						ScreenLeagueUp.instance.SetupEarnedXP(cup.rewards.seasonPoints);
						cup.rewards.seasonPoints = 0;
						PlayerProfile.gameData.pocket.tokens += m_totalTokens;

						ScreenManager.NextScreen(typeof(ScreenLeagueUp));
					},
					delegate(string errorCode)
					{
						ScreenGameModeBar.instance.BackToHome();
					}
				);
			}
			else
			{
				ScreenManager.NextScreen(typeof(ScreenSeasonRewards));
			}
		}
		else
		{
			ScreenGameModeBar.instance.BackToHome();
		}
	}

	public void SetupSeasonRewards()
	{
		m_curInstantChest = null;
		// The cup is read before the season. If both are null, tokens is 0 and the lists are null.
		int tokens = ScreenSeasonRewards.m_endedCup != null ? ScreenSeasonRewards.m_endedCup.rewards.tokens : ScreenSeasonRewards.m_endedSeason != null ? ScreenSeasonRewards.m_endedSeason.rewards.tokens : 0;
		// The tokens page zeroes the rewards' tokens: the total is kept for the collect of the same cup or season.
		object rewarded = (object)ScreenSeasonRewards.m_endedCup ?? ScreenSeasonRewards.m_endedSeason;
		// Example: the first page of a cup worth 50 tokens stores that cup and 50. After the token
		// page zeroes the count, later calls read 0, but the total stays 50 because the cup is the
		// same object.
		if (rewarded != m_tokensOf)
		{
			m_tokensOf = rewarded;
			m_totalTokens = tokens;
		}
		var trophies = ScreenSeasonRewards.m_endedCup != null ? ScreenSeasonRewards.m_endedCup.rewards.trophies : ScreenSeasonRewards.m_endedSeason != null ? ScreenSeasonRewards.m_endedSeason.rewards.trophies : null;
		var instantChests = ScreenSeasonRewards.m_endedCup != null ? ScreenSeasonRewards.m_endedCup.rewards.instantChests : ScreenSeasonRewards.m_endedSeason != null ? ScreenSeasonRewards.m_endedSeason.rewards.instantChests : null;
		var validInstantChests = instantChests != null ? PlayerProfile.gameData.season.GetValidInstantChests(instantChests) : null;

		m_title.text = "[b]" + (m_endedCup != null ? Localization.Get("Cup_Rewards") : Localization.Get("Season_Rewards"));

		// Only one reward kind is shown per call, in the order tokens, then trophies, then chests.
		if (tokens > 0)
		{
			m_state = RewardsState.Tokens;
			m_rewardName.text = tokens + " Tokens";
			if (ScreenSeasonRewards.m_endedCup != null)
				ScreenSeasonRewards.m_endedCup.rewards.tokens = 0;
			else if (ScreenSeasonRewards.m_endedSeason != null)
				ScreenSeasonRewards.m_endedSeason.rewards.tokens = 0;
			
		}
		else if (trophies != null && trophies.Count > 0)
		{
			m_state = RewardsState.Trophies;
			var trophy = PlayerProfile.gameData.trophyRoom.GetTrophyById(trophies[0]);
			m_trophy.SetupTrophyCoat(trophy, null, null);
			m_rewardName.text = trophy.name;
			// Removing the trophy from the list makes the next call show the following one.
			trophies.RemoveAt(0);
		}
		else if (validInstantChests != null && validInstantChests.Count > 0)
		{
			m_state = RewardsState.Chests;
			m_curInstantChest = validInstantChests[0];
			
			foreach (Transform child in m_chestContainer.transform)
			{
				Destroy(child.gameObject);
			}
			
			string chestType = m_curInstantChest != null ? m_curInstantChest.type : "T1";
			string chestTheme = m_curInstantChest != null ? m_curInstantChest.theme : string.Empty;
			
			GameObject chestPrefab = Resources.Load("Chests/" + chestType + "/Chest") as GameObject;
			
			m_uiChest = NGUITools.AddChild(m_chestContainer.gameObject, chestPrefab).GetComponent<UIChest>();
			g_Misc.SetLayer(m_uiChest.transform, LayerManager.UI_Orthographic);
			m_uiChest.ChangeTheme(m_curInstantChest.theme);
			m_rewardName.text = m_curInstantChest.GetLocalizedName();
			// The first entry is removed from both the raw list and the filtered list.
			instantChests.RemoveAt(0);
			validInstantChests.RemoveAt(0);
		}

		// The points container is always hidden here. Only the container that matches m_state is
		// shown.
		NGUITools.SetActive(m_pointsContainer.gameObject, false);
		NGUITools.SetActive(m_tokensContainer.gameObject, m_state == RewardsState.Tokens);
		NGUITools.SetActive(m_trophy.gameObject, m_state == RewardsState.Trophies);
		NGUITools.SetActive(m_chestContainer.gameObject, m_state == RewardsState.Chests);
	}

	// Events ---------------------------
	public override void OnPressContinue()
	{
		if (m_uiWindow.IsInteractable == false) return;

		// Reset flags
		if (m_endedCup != null)
		{
			if (PlayerProfile.gameData.season.HaveCupRewardsToCollect(m_endedCup))
			{
				// While the cup still has rewards and the page is not a chest, every path below
				// returns. A chest page falls through and opens the chest.
				if (m_state != RewardsState.Chests)
				{
					// Once only season points are left, the cup is finished on the server, and
					// league-up shows the points as XP.
					if (PlayerProfile.gameData.season.HaveSeasonPointsToCollect(m_endedCup))
					{
						EndedCup cup = m_endedCup;
						m_endedCup = null;
						PlayerProfile.gameData.season.endedCups.Remove(cup);

						ManagerNetwork.instance.EndedCupDone(cup.id.ToString(),
							delegate(MsgReturnEndedCupDone result)
							{
								// A cup of type "DAILY" is logged as a daily cup source. Any other
								// type is logged as weekly.
								TokenSourceType trueSource = cup.type == "DAILY" ? TokenSourceType.DailyCupResult : TokenSourceType.WeeklyCupResult;
								ManagerAnalytics.LogTokensReceived(trueSource, ManagerAnalytics.ConvertCupPlacesToGroups(cup.rewards.place), m_totalTokens);
								ScreenLeagueUp.instance.SetupEarnedXP(cup.rewards.seasonPoints);
								cup.rewards.seasonPoints = 0;
								PlayerProfile.gameData.pocket.tokens += m_totalTokens;

								ScreenManager.NextScreen(typeof(ScreenLeagueUp));
							},
							delegate(string errorCode)
							{
								ScreenGameModeBar.instance.BackToHome();
							}
						);
					}
					else
					{
						// More items are left: the page is hidden and its tween rewound.
						SetVisible(false, false, false, true);
						m_containerTween.ResetToBeginning();
						m_containerTween.enabled = false;
					}
					return;
				}
			}
			else
			{
				// Nothing is left to collect. The cup is removed locally at once and the tokens
				// are added only if the server reply succeeds. A failure does nothing.
				PlayerProfile.gameData.season.endedCups.Remove(m_endedCup);

				EndedCup cup = m_endedCup;
				ManagerNetwork.instance.EndedCupDone(cup.id.ToString(),
					delegate(MsgReturnEndedCupDone result)
					{
						TokenSourceType trueSource = cup.type == "DAILY" ? TokenSourceType.DailyCupResult : TokenSourceType.WeeklyCupResult;
						ManagerAnalytics.LogTokensReceived(trueSource, cup.rewards.place.ToString(), m_totalTokens);
						PlayerProfile.gameData.pocket.tokens += m_totalTokens;
					},
					delegate(string errorCode)
					{
					}
				);
				m_endedCup = null;
			}
		}
		else if (m_endedSeason != null)
		{
			// Same flow for a season, without the league-up step.
			if (PlayerProfile.gameData.season.HaveSeasonRewardsToCollect(m_endedSeason))
			{
				if (m_state != RewardsState.Chests)
				{
					SetVisible(false, false, false, true);
					m_containerTween.ResetToBeginning();
					m_containerTween.enabled = false;
					return;
				}
			}
			else
			{
				PlayerProfile.gameData.season.endedSeasons.Remove(m_endedSeason);

				EndedSeason season = m_endedSeason;
				ManagerNetwork.instance.EndedSeasonDone(season.id.ToString(),
					delegate(MsgReturnEndedSeasonDone result)
					{
						ManagerAnalytics.LogTokensReceived(TokenSourceType.SeasonEnd, season.name, m_totalTokens);
						PlayerProfile.gameData.pocket.tokens += m_totalTokens;
					},
					delegate(string errorCode)
					{
					}
				);
				m_endedSeason = null;
			}
		}
		
		// A chest page opens the chest. Any other page clears both statics and goes home.
		if (m_state == RewardsState.Chests && m_curInstantChest != null)
		{
			ScreenMyChests.OpenInstantChest(m_curInstantChest);
		}
		else
		{
			m_endedCup = null;
			m_endedSeason = null;
			ScreenGameModeBar.instance.BackToHome();
		}
	}
}
