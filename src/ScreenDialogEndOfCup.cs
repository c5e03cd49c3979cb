/*
 * Announces an ended cup. SetupDialogEndOfCup takes the first valid ended cup, stores it in
 * ScreenSeasonRewards.m_endedCup, shows its name and first trophy coat, and opens the dialog.
 * OnPressCollect reads that stored cup, so Setup must run first. When rewards remain it queues the
 * rewards screen, and the dialog closes either way.
 */
using UnityEngine;

public class ScreenDialogEndOfCup : ScreenDialogEndOfBase
{
	#region Implementation of ScreenBase
	
	internal static ScreenDialogEndOfCup instance { get; private set; }
	
	public override void InitScreen()
	{
		instance = this;
	}
	
	#endregion
	
	public void SetupDialogEndOfCup()
	{
		EndedCup cup = PlayerProfile.gameData.season.GetFirstValidEndedCup() ;
		if (cup == null) {
			Debug.LogError("Ended Cup Error!!! NO VALID ENDED CUPS!");
			return;
		}
		ScreenSeasonRewards.m_endedCup = cup;
		
		m_title.text = cup.name;
		// When the cup lists no trophies, the id "0" is looked up instead.
		string trophyId = "0";
		if (cup.rewards.trophies.Count == 0){				
			Debug.LogError("NO CUP TROPHIES!?");
		}
		else{
			trophyId = cup.rewards.trophies[0];
		}
		TrophyRoom.Trophy trophy = PlayerProfile.gameData.trophyRoom.GetTrophyById(trophyId);
		m_coat.SetupTrophyCoat(trophy, null, null);
		ScreenManager.OpenScreen(typeof(ScreenDialogEndOfCup));
	}
	
	public override void OnPressCollect() 
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		if(PlayerProfile.gameData.season.HaveCupRewardsToCollect(ScreenSeasonRewards.m_endedCup))
		{
			ScreenManager.NextScreen(typeof(ScreenSeasonRewards));
		}
		else{
			Debug.LogError("HaveCupRewardsToCollect == FALSE");

		}
		ScreenManager.CloseScreen(typeof(ScreenDialogEndOfCup));
	}
	
	public override void OnPressClose() 
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		ScreenManager.CloseScreen(typeof(ScreenDialogEndOfCup));
	}
}
