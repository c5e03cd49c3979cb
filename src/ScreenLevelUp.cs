/*
 * Animates player XP filling toward the next level, then asks the server to apply the level-up. It
 * follows the same SetupEarnedXP, SetupLevelUp, Update and state flow as the league screen, with
 * these differences: labels show progress within the current level, an XP boost label may appear,
 * and the continue blocker is live from the start so a tap can skip the count. After a successful
 * level-up, any XP left over reruns SetupLevelUp and keeps counting into the next level, so
 * several level-ups chain. From TapToContinue, a tap moves on to a trophy, chest, league-up or
 * home screen.
 */
using UnityEngine;
using System;

public class ScreenLevelUp : ScreenLevelUpBase
{

  internal static ScreenLevelUp instance { get; private set; }

  /// <summary>
  /// Static so SetupEarnedXP can fill it before enabling. During counting it holds the XP not yet
  /// counted.
  /// </summary>
  internal static int m_earnedXP = 0;
  /// <summary>
  /// Set only for fresh XP that SetupLevelUp must still add to info.xp. It is cleared once added.
  /// </summary>
  static bool m_addXPToSave;

  #region OVERRIDE METHODS

  public override void InitScreen()
  {
    instance = this;

    if (m_blockerWidget != null)
    {
      m_blockerWidget.onButtonClick += OnPressContinue;
    }
  }

  public override void SetupEarnedXP(int earnedXP = 0)
  {
    if (earnedXP > 0)
    {
      m_earnedXP = earnedXP;
      m_addXPToSave = true;
    }
    else
    {
      // Here curXP holds the recorded level, not XP. Example: level 5 starts at 2000 XP, saved xp
      // is 2600, and the saved XP converts to a level above 5, so 600 is shown.
      var curXP = PlayerProfile.gameData.info.level;
      var currLevel = PlayerProfile.gameData.info.ConvertXPToPlayerLevel(PlayerProfile.gameData.info.xp);

      if (currLevel > curXP)
      {
        var earnedLevelUpXp = PlayerProfile.gameData.info.ConvertPlayerLevelToXP(curXP);
        m_earnedXP = PlayerProfile.gameData.info.xp - earnedLevelUpXp;
      }

      m_addXPToSave = false;
    }
  }

  public override void SetupLevelUp()
  {
    m_containerTween.transform.localScale = Vector3.zero;

    // Active from the start so a tap during CountXp reaches OnPressContinue and skips the count.
    NGUITools.SetActive(m_blockerWidget.gameObject, true);
    NGUITools.SetActive(m_xpCountContainer.gameObject, false);
    NGUITools.SetActive(m_setMessage.gameObject, false);

    m_uiPortrait.SetupUIPortrait(PlayerProfile.gameData.info);

    var xpBoost = PlayerProfile.gameData.season.GetXPBoost(PlayerProfile.gameData.info.league);
    m_xpBoostLabel.text = string.Format(Localization.Get("General_XPBoost"), xpBoost);
    // The boost label is shown only when the boost is above 1.
    NGUITools.SetActive(m_xpBoostLabel.gameObject, xpBoost > 1);

    // XP at which the current level begins. The labels subtract it to show progress within the
    // level: start 2000, next 3000 and current 2300 read "300 / 1000". Max(0, …) keeps the display
    // from going negative.
    m_currLevelXp = PlayerProfile.gameData.info.ConvertPlayerLevelToXP(PlayerProfile.gameData.info.level);

    if (m_state == LevelUpState.Null)
    {
      m_totalEarnedXP = m_earnedXP;

      NGUITools.SetActive(m_levelUpContainer.gameObject, false);

      if (m_addXPToSave)
      {
        m_addXPToSave = false;
        m_curXp = PlayerProfile.gameData.info.xp;
        PlayerProfile.gameData.info.xp += m_totalEarnedXP;
      }
      else
      {
        // In replay, counting starts at the start of the current level.
        m_curXp = m_currLevelXp;
      }

      m_oldXp = (int)m_curXp;
    }

    m_nextLevelXp = PlayerProfile.gameData.info.ConvertPlayerLevelToXP(PlayerProfile.gameData.info.level + 1);
    // The target is capped at the next level's threshold, so any extra XP is counted after the
    // level-up.
    m_tgtXp = Mathf.Min(m_nextLevelXp, ((int)m_curXp + m_earnedXP));
    // If a level-up is available, counting ends in LevelUp instead of TapToContinue.
    m_newLevelUp = PlayerProfile.gameData.info.LevelUpsAvail() > 0;

    m_titleLabel.text = "[b]" + Localization.Get("GameOver_Congratulations");
    m_levelLabel.text = "[b]" + Localization.Get("General_Level") + " " + PlayerProfile.gameData.info.level;
    m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString(Mathf.Max(0, (int)m_curXp - m_currLevelXp)), g_Misc.PointsToString(m_nextLevelXp - m_currLevelXp));
    m_xpBarFill.fillAmount = PlayerProfile.gameData.info.GetAmountToNextPlayerLevelUp(PlayerProfile.gameData.info.level, (int)m_curXp);

    m_state = LevelUpState.ShowXp;
    EnterLevelUpState(m_state);
  }

  protected override void OnEnable()
  {
    base.OnEnable();

    ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);

    NGUITools.SetActive(m_continueLabel.gameObject, false);

    SetupLevelUp();
  }

  protected override void EnterLevelUpState(LevelUpState newState)
  {
    m_state = newState;

    switch (m_state)
    {
      case LevelUpState.ShowXp:
        {
          if (m_earnedXP > 0)
          {
            m_xpEarnedAmountLabel.text = "+" + m_earnedXP;

            NGUITools.SetActive(m_xpCountContainer.gameObject, true);

            m_containerTween.enabled = true;
            m_containerTween.PlayForward();

            m_exitStateTimer = 2.0f;
          }
          else
          {
            Debug.LogError("zero XP!");
          }
        }
        break;
      case LevelUpState.CountXp:
        {

        }
        break;
      case LevelUpState.LevelUp:
        {
          if (m_newLevelUp)
          {
            m_newLevelUp = false;
          }

          NGUITools.SetActive(m_levelUpContainer.gameObject, true);
          NGUITools.SetActive(m_setMessage.gameObject, false);

          SendLevelToServer();

          ManagerSounds.Play("Player level up");

          // The level logged is level + 1, because the level-up is only applied in the server
          // callback.
          ManagerAnalytics.LogPlayerLevelUp(PlayerProfile.gameData.info.level + 1, PlayerProfile.gameData.info.league, null);
        }
        break;
      case LevelUpState.TapToContinue:
        {
          NGUITools.SetActive(m_continueLabel.gameObject, true);
          NGUITools.SetActive(m_blockerWidget.gameObject, true);
        }
        break;
    }
  }

  protected override void Update()
  {
    var deltaTime = Time.deltaTime;
    switch (m_state)
    {
      case LevelUpState.ShowXp:
        {
          // The timer guard makes the switch to CountXp fire once.
          if (m_exitStateTimer >= 0)
          {
            m_exitStateTimer -= deltaTime;
            if (m_exitStateTimer < 0)
            {
              EnterLevelUpState(LevelUpState.CountXp);
            }
          }
        }
        break;

      case LevelUpState.CountXp:
        {
          m_curXp = g_Misc.InterpolPoints(m_curXp, m_tgtXp, 4.0f, deltaTime);

          // Gives the XP still to count. With total 600, old 2700 and current 3000, 300 is left.
          m_earnedXP = m_totalEarnedXP - (((int)m_curXp) - m_oldXp);
          m_xpEarnedAmountLabel.text = "+" + m_earnedXP;

          m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString(Math.Max(0,(int)m_curXp - m_currLevelXp)), g_Misc.PointsToString(m_nextLevelXp - m_currLevelXp));
          m_xpBarFill.fillAmount = PlayerProfile.gameData.info.GetAmountToNextPlayerLevelUp(PlayerProfile.gameData.info.level, (int)m_curXp);

          // Truncated ints are compared, so the float does not need to reach the target exactly.
          if ((int)m_curXp == (int)m_tgtXp)
          {
            NGUITools.SetActive(m_xpCountContainer.gameObject, false);

            if (m_newLevelUp)
            {
              EnterLevelUpState(LevelUpState.LevelUp);
            }
            else
            {
              EnterLevelUpState(LevelUpState.TapToContinue);
            }
          }
        }
        break;

      case LevelUpState.LevelUp:
        {
        }
        break;
    }
  }

  public override void SendLevelToServer()
  {
    ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

    // On success the level is raised locally, both level bounds and labels are refreshed, and the
    // unlock UI is updated. An error moves to TapToContinue with the level unchanged.
    ManagerNetwork.instance.LevelUp(
      (PlayerInfo info) =>
      {
        ScreenLoadingModal.instance.HideLoadingModal(false);

        PlayerProfile.gameData.info.LevelUp();
        m_currLevelXp = PlayerProfile.gameData.info.ConvertPlayerLevelToXP(PlayerProfile.gameData.info.level);
        m_nextLevelXp = PlayerProfile.gameData.info.ConvertPlayerLevelToXP(PlayerProfile.gameData.info.level + 1);

        m_titleLabel.text = "[b]" + Localization.Get("GameOver_Congratulations");
        m_levelLabel.text = "[b]" + Localization.Get("General_Level") + " " + PlayerProfile.gameData.info.level;
        m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString(Math.Max(0, (int)m_curXp - m_currLevelXp)), g_Misc.PointsToString(m_nextLevelXp - m_currLevelXp));
        m_xpBarFill.fillAmount = PlayerProfile.gameData.info.GetAmountToNextPlayerLevelUp();

        ManagerTutorial.instance.UpdateUnlockUI();

        // Leftover XP from the capped count starts another round. m_state is not Null here, so
        // m_curXp, m_oldXp and the total are kept. In the example, 300 left at 3000 gives a new
        // target of min(next, 3300), and counting resumes.
        if (m_earnedXP > 0)
        {
          SetupLevelUp();
        }
        else
        {
          EnterLevelUpState(LevelUpState.TapToContinue);
        }
      },
      (error) =>
      {
        ScreenLoadingModal.instance.HideLoadingModal(false);
        EnterLevelUpState(LevelUpState.TapToContinue);
      }
      );
  }

  #endregion

  #region UI METHODS

  public override void OnPressContinue()
  {
    if (!m_uiWindow.IsInteractable)
    {
      return;
    }

    switch(m_state)
    {
      // A tap during counting jumps to the target and recomputes what is left, then moves to the
      // same next state Update would have chosen.
      case LevelUpState.CountXp:
        {
          m_curXp = m_tgtXp;

          m_earnedXP = m_totalEarnedXP - (((int)m_curXp) - m_oldXp);

          m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString(Math.Max(0, (int)m_curXp - m_currLevelXp)), g_Misc.PointsToString(m_nextLevelXp - m_currLevelXp));
          m_xpBarFill.fillAmount = PlayerProfile.gameData.info.GetAmountToNextPlayerLevelUp(PlayerProfile.gameData.info.level, (int)m_curXp);

          NGUITools.SetActive(m_xpCountContainer.gameObject, false);

          if (m_newLevelUp)
          {
            EnterLevelUpState(LevelUpState.LevelUp);
          }
          else
          {
            EnterLevelUpState(LevelUpState.TapToContinue);
          }
        }
        break;
      case LevelUpState.TapToContinue:
        {
          // Pending screens take priority in this order: the new trophy, then the new chest, then
          // the home or league flow.
          if(ScreenRaceRewardsTrophy.m_newTrophy != null)
          {
            ScreenManager.NextScreen(typeof(ScreenRaceRewardsTrophy));
          }
          else if (ScreenRaceRewardsChest.m_newChest != null)
          {
            ScreenManager.NextScreen(typeof(ScreenRaceRewardsChest));
          }
          else
          {
            if (!ScreenGameModeBar.instance.BackToHome())
            {
              // A pending tier-up opens the league screen in replay mode (0 points). This relies
              // on ScreenLeagueUp.InitScreen having set its instance.
              if (PlayerProfile.gameData.season.LeagueUpAvail(PlayerProfile.gameData.info.league) > 0)
              {
                ScreenLeagueUp.instance.SetupEarnedXP(0);
                ScreenManager.NextScreen(typeof(ScreenLeagueUp));
              }
              else
              {
                ScreenGameModeBar.instance.SetupGameModeBar();
              }
            }

            // This screen is removed only on the final branch. The trophy and chest branches leave
            // it and its state as they are.
            ScreenManager.RemoveScreen(typeof(ScreenLevelUp));

            m_state = LevelUpState.Null;
          }
        }
        break;
    }
  }

  #endregion

}
