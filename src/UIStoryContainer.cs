/*
 * Shows the story-mode lives panel. Each frame it reads the lives count, countdown and fill ratio
 * from the player profile, and enables the refill button only while lives are below the maximum.
 * It then redraws the bar and time label through Set. RefillStoryLives runs the token purchase
 * flow behind the button and is static, so it can be called without an instance.
 */
using UnityEngine;

public class UIStoryContainer : MonoBehaviour
{
    public ButtonBase m_refillButton;
    public Transform m_visualButton;
    public UILabel m_timeLabel;
    public UILabel m_livesLabel;
    public UISprite m_barFill;
    public UISprite m_barBG;
    /// <summary>
    /// Fill ratio from 0 to 1, overwritten every frame in Update from the profile.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float m_barStatus = 0.5f;
    public float m_seconds = 15 * 60; // 15 min

    /// <summary>
    /// Bar widths in pixels between which the fill is interpolated. m_barWidthFull is recomputed
    /// each frame from the background.
    /// </summary>
    public int m_barWidthFull = 444;
    public int m_barWidthEmpty = 96;
    public float status { get { return m_barStatus; } set { m_barStatus = value; } }

    protected void Set(bool fulllives)
    {
        if (m_barFill != null)
        {
            // For example, a background 484 wide gives a full width of 444. With empty at 96 and
            // status 0.5, the fill is 96 + 0.5 × 348 = 270.
            m_barFill.width = (int)Mathf.Lerp(m_barWidthEmpty, m_barWidthFull, m_barStatus);
        }
        if (m_timeLabel != null)
        {
            // When lives are full, the countdown is replaced by the "full" text.
            m_timeLabel.text = fulllives ? Localization.Get("Lives_Full") :
                                            g_Misc.GetRemainingTimeString((int)m_seconds);
        }
    }

    protected virtual void Update()
    {
        // Keeps the fill 40 pixels narrower than the background, even after the background is
        // resized.
        m_barWidthFull = m_barBG.width - 40;
        // A count at or above the maximum counts as full, so a count above the maximum also
        // disables refilling.
        bool fulllives = PlayerProfile.gameData.storyMode.livesCount >= PlayerProfile.gameData.gameVars.livesStoryMax;

        #region Check Button State
        // The enabled state is written only when it needs to change, and the visual button then
        // follows it.
        if (m_refillButton.m_button.isEnabled && fulllives)
        {
            m_refillButton.m_button.isEnabled = false;
        }
        else if (!m_refillButton.m_button.isEnabled && !fulllives)
        {
            m_refillButton.m_button.isEnabled = true;
        }

        #region Check Input Mode
        if (m_visualButton.gameObject.activeSelf && !m_refillButton.m_button.isEnabled)
        {
            NGUITools.SetActive(m_visualButton.gameObject, false);
        }
        else if (!m_visualButton.gameObject.activeSelf && m_refillButton.m_button.isEnabled)
        {
            NGUITools.SetActive(m_visualButton.gameObject, true);
        }
        #endregion

        #endregion

        if (m_livesLabel != null)
        {
            m_livesLabel.text = PlayerProfile.gameData.storyMode.livesCount.ToString();
        }
        // Countdown and fill are read before Set, so Set draws this frame's values.
        m_seconds = PlayerProfile.gameData.storyMode.GetLivesBarCountdownSeconds();
        m_barStatus = PlayerProfile.gameData.storyMode.GetLivesBarFill();

        Set(fulllives);
    }

    public virtual void OnPressMainButton()
    {
        if (!ScreenManager.instance.current.m_uiWindow.IsInteractable)
        {
            return;
        }

        RefillStoryLives();
    }

    public static void RefillStoryLives()
    {
        DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, string.Format(Localization.Get("Lives_Refill_Tokens"),
                                            PlayerProfile.gameData.products.livesSystem.refillLivesStory),
            (bool op) =>
            {
                if (op)
                {
                    // The local balance is checked before the server is contacted. With too few
                    // tokens, the modals close and the token store opens instead.
                    if (PlayerProfile.gameData.pocket.tokens >= PlayerProfile.gameData.products.livesSystem.refillLivesStory)
                    {
                        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

                        ManagerNetwork.instance.PlayerRefillLives(ManagerNetwork.RefillLivesMode.StoryMode,
                            (MsgReturnPlayerRefillLives result) =>
                            {
                                // Tokens are deducted and lives refilled locally only after the
                                // server call succeeds. On error, the loading modal is hidden and
                                // an error dialog is shown.
                                PlayerProfile.gameData.pocket.tokens -= PlayerProfile.gameData.products.livesSystem.refillLivesStory;

                                PlayerProfile.gameData.storyMode.RefillLives();

                                ManagerAnalytics.LogTokensSpent(TokenSinkType.LivesRefill, PlayerProfile.gameData.products.livesSystem.refillLivesStory, "WorldsUnlocked_" + ManagerAnalytics.WorldLevelNameConverter(PlayerProfile.gameData.storyMode.GetTotalWorldsUnlocked()));

                                ScreenLoadingModal.instance.HideLoadingModal(false);
                            },
                            (string error) =>
                            {
                                ScreenLoadingModal.instance.HideLoadingModal(false);

                                DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("ErrorDialog_Connection_Title") + " " + g_Misc.GetLastErrorMsg(),
                                (bool opt) => { });
                            });
                    }
                    else
                    {
                        ScreenManager.CloseAllModals();
                        ScreenStore.instance.SetupStore(ShopCurrencyType.Tokens, TokenSinkType.LivesRefill);
                    }
                }
                else
                {
                    // When the player declines with no lives left, a lives notification is
                    // offered. It is scheduled at once if TestAlreadyDidNotification returns true;
                    // otherwise it is scheduled only after the player accepts a second dialog.
                    if (PlayerProfile.gameData.storyMode.livesCount == 0)
                    {
                        if (PlayerProfile.TestAlreadyDidNotification(PlayerProfile.LocalNotificationType.Lives))
                        {
                            PlayerProfile.SetLocalNotification(PlayerProfile.LocalNotificationType.Lives);
                        }
                        else
                        {
                            DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("LocalNotification_Ask_Lives"),
                            (bool accept) =>
                            {
                                if (accept)
                                {
                                    PlayerProfile.SetLocalNotification(PlayerProfile.LocalNotificationType.Lives);
                                }
                            });
                        }
                    }
                }
            });
    }
}
