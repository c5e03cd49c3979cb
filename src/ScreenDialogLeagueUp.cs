/*
 * Celebrates a league promotion. Setup logs the received tokens and each instant chest to
 * analytics, shows the title, the next tier's name and the player portrait, stores the rewards in
 * ScreenLeagueRewards.m_leagueRewards, and opens the dialog. Collect moves on to the rewards
 * screen only when tokens or chests are present, and closes this dialog either way.
 */
using UnityEngine;

public class ScreenDialogLeagueUp : ScreenDialogEndOfBase
{
	#region Inspector properties

	[Header ("Elements")]
	public UIPortrait m_uiPortrait;

	#endregion
	
	#region Implementation of ScreenBase
	
	internal static ScreenDialogLeagueUp instance { get; private set; }
	
	public override void InitScreen()
	{
		instance = this;
	}
	
	#endregion
	
	public void SetupDialogLeagueUp(MsgReturnSeasonLeagueUp.Rewards rewards)
	{
		ManagerAnalytics.LogTokensReceived(TokenSourceType.LeagueUp, PlayerProfile.gameData.info.league.ToString(),rewards.tokens);
		foreach (var chest in rewards.instantChests) {
			// Each chest is logged separately with a count of 1.
			ManagerAnalytics.LogInstantChestReceived(TokenSourceType.LeagueUp.ToString(), ManagerAnalytics.ChestTypeNameConverter(chest.type), 1, chest.theme);
		}
		
		m_title.text = "[b]" + Localization.Get("LeagueUp_Title");
		// The tier key uses league + 1, zero-padded; for example, league 2 gives "Season_Tier_03".
		m_desc.text = "[b]" + Localization.Get("Season_Tier_"+(PlayerProfile.gameData.info.league+1).ToString("D2"));
		m_uiPortrait.SetupUIPortrait(PlayerProfile.gameData.info);
		ScreenLeagueRewards.m_leagueRewards = rewards;
		ScreenManager.OpenScreen(typeof(ScreenDialogLeagueUp));
	}
	
	public override void OnPressCollect() 
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		if( ScreenLeagueRewards.m_leagueRewards.tokens > 0 || ScreenLeagueRewards.m_leagueRewards.instantChests.Count > 0 )
		{
			ScreenManager.NextScreen(typeof(ScreenLeagueRewards));
		}
		else{
			Debug.LogError("ScreenDialogLeagueUp ERROR! -> No Rewards to collect");
		}
		ScreenManager.CloseScreen(typeof(ScreenDialogLeagueUp));
	}
	
	public override void OnPressClose() 
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		ScreenManager.CloseScreen(typeof(ScreenDialogLeagueUp));
	}
}
