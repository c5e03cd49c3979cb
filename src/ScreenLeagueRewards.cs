/*
 * Shows season league rewards one at a time from the shared m_leagueRewards: tokens first, then
 * instant chests, one per showing. Each reward is consumed as it is set up: the token count is
 * zeroed and the shown chest is removed from the list. OnPressContinue either hides the screen to
 * show the next reward, opens the current chest, or moves on to the league-up screen or home.
 * SetupLeagueRewardsFallback decides whether this screen is needed at all.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenLeagueRewards : ScreenRaceRewardsBase
{
    public static ScreenLeagueRewards instance { get; private set; }

    private RewardsState m_state = RewardsState.Tokens;

    public Transform m_tokensContainer;
    public Transform m_chestContainer;
    public UIChest m_uiChest;
    public UILabel m_rewardName;

    /// <summary>
    /// Shared reward data, consumed by SetupLeagueRewards and cleared once nothing is left.
    /// </summary>
    public static MsgReturnSeasonLeagueUp.Rewards m_leagueRewards;

    private Chest m_curInstantChest = null;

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

        this.SetupLeagueRewards();
        m_containerTween.enabled = true;
        m_containerTween.PlayForward();
    }

    /// <summary>
    /// Opens this screen only if tokens or chests remain; otherwise clears the data and goes to the
    /// league-up screen when points were earned, else home.
    /// </summary>
    public void SetupLeagueRewardsFallback()
    {
        if ((m_leagueRewards != null && (m_leagueRewards.tokens > 0 || m_leagueRewards.instantChests.Count > 0)))
        {
            ScreenManager.NextScreen(typeof(ScreenLeagueRewards));
        }
        else
        {
            m_leagueRewards = null;
            if (ScreenLeagueUp.m_earnedPoints > 0)
            {
                ScreenManager.NextScreen(typeof(ScreenLeagueUp));
            }
            else if (!ScreenGameModeBar.instance.BackToHome())
            {
                ScreenGameModeBar.instance.SetupGameModeBar();
            }
        }
    }

    public void SetupLeagueRewards()
    {
        m_curInstantChest = null;

        int tokensReward = m_leagueRewards != null ? m_leagueRewards.tokens : 0;
        List<Chest> chestsReward = m_leagueRewards != null ? m_leagueRewards.instantChests : null;

        m_title.text = Localization.Get("Season_Rewards");

        if (tokensReward > 0)
        {
            m_state = RewardsState.Tokens;
            m_rewardName.text = tokensReward + " Tokens";
            // Zeroed so the next setup moves on to the chests.
            m_leagueRewards.tokens = 0;
        }
        else if (chestsReward != null && chestsReward.Count > 0)
        {
            m_state = RewardsState.Chests;
            m_curInstantChest = chestsReward[0];
            foreach (Transform child in m_chestContainer.transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            string type = m_curInstantChest != null ? m_curInstantChest.type : "T1";
            string theme = m_curInstantChest != null ? m_curInstantChest.theme : string.Empty;
            // The prefab path is built from the chest type.
            GameObject chestPrefab = Resources.Load("Chests/" + type + "/Chest") as GameObject;
            this.m_uiChest = NGUITools.AddChild(m_chestContainer.gameObject, chestPrefab).GetComponent<UIChest>();
            g_Misc.SetLayer(this.m_uiChest.transform, LayerManager.UI_Orthographic);
            this.m_uiChest.ChangeTheme(m_curInstantChest.theme);

            m_rewardName.text = m_curInstantChest.GetLocalizedName();
            // Removes the shown chest, so later setups show the next one.
            chestsReward.RemoveAt(0);
        }

        // If no reward was set up, m_state keeps its previous value.
        NGUITools.SetActive(m_tokensContainer.gameObject, m_state == RewardsState.Tokens);
        NGUITools.SetActive(m_chestContainer.gameObject, m_state == RewardsState.Chests);
    }

    public override void OnPressContinue()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        // When rewards remain and tokens were shown, the screen is hidden and its tween reset; the
        // next OnEnable runs SetupLeagueRewards for the next reward.
        if (m_leagueRewards.tokens > 0 || m_leagueRewards.instantChests.Count > 0)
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
            m_leagueRewards = null;
        }

        // Opens the shown chest, keeping m_leagueRewards so that any remaining chests can still be
        // shown.
        if (m_state == RewardsState.Chests && m_curInstantChest != null)
        {
            ScreenMyChests.OpenInstantChest(m_curInstantChest);
        }
        else
        {
            m_leagueRewards = null;
            if (ScreenLeagueUp.m_earnedPoints > 0)
            {
                ScreenManager.NextScreen(typeof(ScreenLeagueUp));
            }
            else if (!ScreenGameModeBar.instance.BackToHome())
            {
                ScreenGameModeBar.instance.SetupGameModeBar();
            }
        }
    }
}
