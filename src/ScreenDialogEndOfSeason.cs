/*
 * Announces an ended season. Setup takes the first valid ended season, stores it in
 * ScreenSeasonRewards.m_endedSeason, shows its name and the coat of its first trophy, and opens
 * the dialog. Collect checks that stored season for remaining rewards, moves on to the rewards
 * screen when any exist, and closes this dialog in both cases.
 */
using UnityEngine;

public class ScreenDialogEndOfSeason : ScreenDialogEndOfBase
{
	#region Implementation of ScreenBase
	
	internal static ScreenDialogEndOfSeason instance { get; private set; }
	
	public override void InitScreen()
	{
		instance = this;
	}
	
	#endregion
	
	public void SetupDialogEndOfSeason()
	{		
		EndedSeason season = PlayerProfile.gameData.season.GetFirstValidEndedSeason() ;
		m_title.text = season.name;
		ScreenSeasonRewards.m_endedSeason = season;
		// This fallback id is used when the season lists no trophies.
		string trophyId = "0";
		if (season.rewards.trophies.Count == 0){				
			Debug.LogError("NO SEASON TROPHIES!?");
		}
		else{
			trophyId = season.rewards.trophies[0];
		}
		TrophyRoom.Trophy trophy = PlayerProfile.gameData.trophyRoom.GetTrophyById(trophyId);
		m_coat.SetupTrophyCoat(trophy, null, null);
		ScreenManager.OpenScreen(typeof(ScreenDialogEndOfSeason));
	}

	public override void OnPressCollect() 
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		if(PlayerProfile.gameData.season.HaveSeasonRewardsToCollect(ScreenSeasonRewards.m_endedSeason))
		{
			ScreenManager.NextScreen(typeof(ScreenSeasonRewards));
		}
		else{
			Debug.LogError("ERRO");
		}
		ScreenManager.CloseScreen(typeof(ScreenDialogEndOfSeason));
	}

	public override void OnPressClose() 
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		ScreenManager.CloseScreen(typeof(ScreenDialogEndOfSeason));
	}
}
