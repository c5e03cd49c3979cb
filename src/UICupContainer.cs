/*
 * Drives the championship lives panel. Each frame, Update reads the season's lives count,
 * countdown and bar fill and hands them to the base panel through Set. It also disables refilling
 * while lives are at the cup maximum. Pressing the main button opens a confirmation that spends
 * tokens on a server-side refill, sends the player to the token store when tokens are short, or,
 * on cancel with no lives left, arranges a tickets notification.
 */
using UnityEngine;

public class UICupContainer : UIStoryContainer 
{
	/// <summary>
	/// Updates the lives display.
	/// </summary>
	protected override void Update()
	{
		// The full bar is 40 units narrower than its background, so a 300-wide background gives a
		// 260-wide bar.
		m_barWidthFull = m_barBG.width - 40;

		// True at or above the cup maximum, so a count above the cap also counts as full.
		var livesMax = PlayerProfile.gameData.season.livesCount >= PlayerProfile.gameData.gameVars.livesCupsMax;

		// The flag is only written when it disagrees with livesMax, so a full count disables
		// refilling and any lower count re-enables it.
		if (m_refillButton.m_button.isEnabled && livesMax)
			m_refillButton.m_button.isEnabled = false;
		else if (!m_refillButton.m_button.isEnabled && !livesMax)
			m_refillButton.m_button.isEnabled = true;

		// The visual button's active state follows the refill button's enabled state set just
		// above.
		if (m_visualButton.gameObject.activeSelf && !m_refillButton.m_button.isEnabled)	//visual change
			NGUITools.SetActive(m_visualButton.gameObject, false);
		else if (!m_visualButton.gameObject.activeSelf && m_refillButton.m_button.isEnabled)
			NGUITools.SetActive(m_visualButton.gameObject, true);


		if (m_livesLabel != null)
			m_livesLabel.text = PlayerProfile.gameData.season.livesCount.ToString();

		m_seconds = PlayerProfile.gameData.season.GetLivesBarCountdownSeconds();
		m_barStatus = PlayerProfile.gameData.season.GetLivesBarFill();

		Set(livesMax);
	}

	public override void OnPressMainButton()
	{
		// Presses are ignored while the current screen's window is not interactable.
		if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
			return;

		RefillOnlineCupsTickets();
	}

	/// <summary>
	/// Static and stateless on the panel side; every value it reads and changes lives in
	/// PlayerProfile, so other screens can call it directly.
	/// </summary>
	public static void RefillOnlineCupsTickets()
	{
		DialogGeneric.SetupDialogGenericStatic(
		    DialogType.Confirmation,
		    string.Empty,
		    string.Format(Localization.Get("Tickets_Refill_Tokens", true), PlayerProfile.gameData.products.livesSystem.refillLivesOnlineCups),
		    (bool op) => {
			if (op)
			{
					// The refill goes ahead only when the pocket holds at least the refill price
					// in tokens.
					if (PlayerProfile.gameData.pocket.tokens >= PlayerProfile.gameData.products.livesSystem.refillLivesOnlineCups)
					{
						// SHOW LOADING
						ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);

				    // Tokens and lives are changed only in the success callback, so a failed
				    // request leaves both untouched; the loading modal is hidden on both paths.
				    ManagerNetwork.instance.PlayerRefillLives(
				        ManagerNetwork.RefillLivesMode.Championships,
				        (MsgReturnPlayerRefillLives result) => {

							// Consume
					        PlayerProfile.gameData.pocket.tokens -= PlayerProfile.gameData.products.livesSystem.refillLivesOnlineCups;
                            PlayerProfile.gameData.season.RefillLives();

                            ManagerAnalytics.LogTokensSpent(
                                TokenSinkType.TicketsRefill,
                                PlayerProfile.gameData.products.livesSystem.refillLivesOnlineCups,
                                "PlayerLeague_" + ManagerAnalytics.LeagueLevelNameConverter(PlayerProfile.gameData.info.league)
                            );
							// HIDE LOADING
							ScreenLoadingModal.instance.HideLoadingModal();
						},
						(string error) => {
							// HIDE LOADING
							ScreenLoadingModal.instance.HideLoadingModal();
							DialogGeneric.SetupDialogGenericStatic(
							    DialogType.Information,
							    string.Empty,
							    Localization.Get("ErrorDialog_Connection_Title", true) + " " + g_Misc.GetLastErrorMsg(),
							    (bool opt) => {} );
						}
				    );
					}
					else     // Go to STORE
					{
						// Not enough tokens, so all modals are closed before the token store
						// opens, tagged with the tickets-refill sink.
						ScreenManager.CloseAllModals();
						ScreenStore.instance.SetupStore(ShopCurrencyType.Tokens, TokenSinkType.TicketsRefill);
					}
			}
			else if (PlayerProfile.gameData.season.livesCount == 0)
				{
					// Tasks doesn't have been popup yet
					if (PlayerProfile.TestAlreadyDidNotification(PlayerProfile.LocalNotificationType.Tickets) == false)
					{
						// On cancel with zero lives, the first time asks before scheduling the
						// tickets notification; once already asked, the notification is scheduled
						// without a prompt.
						DialogGeneric.SetupDialogGenericStatic(
						    DialogType.Confirmation,
						    string.Empty,
						    Localization.Get("LocalNotification_Ask_Tickets", true),
						    (bool op2) => 
						{
							if (op2)
								PlayerProfile.SetLocalNotification(PlayerProfile.LocalNotificationType.Tickets);
						}
						);
					}
					else
						PlayerProfile.SetLocalNotification(PlayerProfile.LocalNotificationType.Tickets);
				}
			}
		);
	}
}
