/*
 * Animates the player's season points filling toward the next league tier and, when a tier-up is
 * pending, asks the server to apply it and shows the reward dialog. SetupEarnedXP runs before the
 * screen is shown and stores the points to display in static fields. SetupLevelUp, called from the
 * base OnEnable, captures the starting value, adds fresh points to the season save if needed, and
 * enters ShowXp. Update then moves through ShowXp, CountXp and LevelUp or TapToContinue.
 * OnPressContinue leaves from TapToContinue and resets the state to Null so the next showing
 * starts over.
 */
using UnityEngine;

public class ScreenLeagueUp : ScreenLevelUpBase
{

  internal static ScreenLeagueUp instance { get; private set; }

  /// <summary>
  /// Static so SetupEarnedXP can fill it before the screen is enabled. During CountXp it is
  /// overwritten with the points not yet counted, so it shrinks as the bar fills.
  /// </summary>
  internal static int m_earnedPoints = 0;
  /// <summary>
  /// True only for fresh points that SetupLevelUp must still add to season.curPoints. It is cleared
  /// once they are added, so a second setup never adds them twice.
  /// </summary>
  static bool m_addPointsToSave;

  #region OVERRIDE METHODS

  public override void InitScreen()
  {
    instance = this;

    // Taps on the blocker go to OnPressContinue. The blocker is hidden in SetupLevelUp and shown
    // again only in TapToContinue.
    if (m_blockerWidget != null)
    {
      m_blockerWidget.onButtonClick += OnPressContinue;
    }
  }

  public override void SetupEarnedXP(int earnedPoints = 0)
  {
    // A positive argument means new points that are not saved yet. Zero means the points are
    // already saved and only a pending tier-up is replayed.
    if (earnedPoints > 0)
    {
      m_earnedPoints = earnedPoints;
      m_addPointsToSave = true;
    }
    else
    {
      var curXP = PlayerProfile.gameData.info.league;
      var currLevel = PlayerProfile.gameData.season.ConvertSeasonPointsToPlayerLeague(PlayerProfile.gameData.season.curPoints);

      // When the saved points convert to a higher league than the recorded one, the amount above
      // the recorded league's minimum is shown. Example: league 2 with minPoints 1000 and
      // curPoints 1300 gives 300. Otherwise m_earnedPoints keeps its previous value.
      if (currLevel > curXP)
      {
        var earnedLevelUpXp = PlayerProfile.gameData.season.GetLeague(curXP).minPoints;
        m_earnedPoints = PlayerProfile.gameData.season.curPoints - earnedLevelUpXp;
      }

      m_addPointsToSave = false;
    }
  }

  public override void SetupLevelUp()
  {
    m_containerTween.transform.localScale = Vector3.zero;

    NGUITools.SetActive(m_blockerWidget.gameObject, false);
    NGUITools.SetActive(m_xpCountContainer.gameObject, false);
    NGUITools.SetActive(m_setMessage.gameObject, false);

    m_uiPortrait.SetupUIPortrait(PlayerProfile.gameData.info);

    // The starting values are captured only when no showing is in progress. Otherwise m_curXp
    // stays where the previous count left it.
    if (m_state == LevelUpState.Null)
    {
      m_totalEarnedXP = m_earnedPoints;

      NGUITools.SetActive(m_levelUpContainer.gameObject, false);

      if (m_addPointsToSave)
      {
        m_addPointsToSave = false;
        // m_curXp keeps the value from before the award so the count animates from there, while
        // the save gets the new total at once.
        m_curXp = PlayerProfile.gameData.season.curPoints;
        PlayerProfile.gameData.season.curPoints += m_totalEarnedXP;
      }
      else
      {
        // In replay, counting starts at the current league's minimum, so the 300 from the example
        // above runs from 1000 upward.
        m_curXp = PlayerProfile.gameData.season.leagues[PlayerProfile.gameData.info.league].minPoints;
      }

      m_oldXp = (int)m_curXp;
    }

    m_nextLevelXp = PlayerProfile.gameData.season.GetTotalPointsNextLeague(PlayerProfile.gameData.info.league);
    // The target is capped at the next tier's threshold. With current 1000, earned 300 and next
    // 1200, the bar stops at 1200.
    m_tgtXp = Mathf.Min(m_nextLevelXp, ((int)m_curXp + m_earnedPoints));
    m_newLevelUp = PlayerProfile.gameData.season.LeagueUpAvail(PlayerProfile.gameData.info.league) > 0;

    m_titleLabel.text = "[b]" + Localization.Get("GameOver_Congratulations");
    // The tier key uses league + 1 padded to two digits, so league 0 reads "Season_Tier_01".
    m_levelLabel.text = "[b]" + Localization.Get("Season_Tier_" + (PlayerProfile.gameData.info.league + 1).ToString("D2"));
    m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString((int)m_curXp), g_Misc.PointsToString(m_nextLevelXp));
    m_xpBarFill.fillAmount = PlayerProfile.gameData.season.GetAmountToNextPlayerLeagueUp(PlayerProfile.gameData.info.league, (int)m_curXp);

    m_state = LevelUpState.ShowXp;
    EnterLevelUpState(m_state);
  }

  protected override void EnterLevelUpState(LevelUpState newState)
  {
    m_state = newState;

    switch (m_state)
    {
      case LevelUpState.ShowXp:
        {
          if (m_earnedPoints > 0)
          {
            m_xpEarnedAmountLabel.text = "+" + m_earnedPoints;

            NGUITools.SetActive(m_xpCountContainer.gameObject, true);

            m_containerTween.enabled = true;
            m_containerTween.PlayForward();

            // Update counts this two-second timer down and then switches to CountXp.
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

          // The league only changes if the server call succeeds.
          SendLevelToServer();

          ManagerSounds.Play("Player level up");

          ManagerAnalytics.LogPlayerLeagueUp(PlayerProfile.gameData.info.league + 1, PlayerProfile.gameData.info.level);
        }
        break;
      case LevelUpState.TapToContinue:
        {
          // Showing the blocker is what lets a tap reach OnPressContinue.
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
          // Once the timer drops below zero this branch stops running, so the switch to CountXp
          // happens only once.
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

          // Gives the points still to count. With total 300, old 1000 and current 1150, it shows
          // +150.
          m_earnedPoints = m_totalEarnedXP - (((int)m_curXp) - m_oldXp);
          m_xpEarnedAmountLabel.text = "+" + m_earnedPoints;

          m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString((int)m_curXp), g_Misc.PointsToString(m_nextLevelXp));
          m_xpBarFill.fillAmount = PlayerProfile.gameData.season.GetAmountToNextPlayerLeagueUp(PlayerProfile.gameData.info.league, (int)m_curXp);

          // Both values are truncated to int, so the float does not need to land exactly on the
          // target.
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

    // On success the league advances, the threshold and labels are refreshed, reward tokens are
    // added and the reward dialog opens. Success leaves m_state at LevelUp. An error moves to
    // TapToContinue with the league unchanged.
    ManagerNetwork.instance.LeagueUp(
      result =>
      {
        ScreenLoadingModal.instance.HideLoadingModal(false);

        PlayerProfile.gameData.info.league = PlayerProfile.gameData.season.LeagueUp(PlayerProfile.gameData.info.league);
        m_nextLevelXp = PlayerProfile.gameData.season.GetTotalPointsNextLeague(PlayerProfile.gameData.info.league);

        m_titleLabel.text = "[b]" + Localization.Get("GameOver_Congratulations");
        m_levelLabel.text = "[b]" + Localization.Get("Season_Tier_" + (PlayerProfile.gameData.info.league + 1).ToString("D2"));
        m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString((int)m_curXp), g_Misc.PointsToString(m_nextLevelXp));
        m_xpBarFill.fillAmount = PlayerProfile.gameData.season.GetAmountToNextPlayerLeagueUp(PlayerProfile.gameData.info.league);

        PlayerProfile.gameData.pocket.tokens += result.LeagueRewards.tokens;

        ScreenDialogLeagueUp.instance.SetupDialogLeagueUp(result.LeagueRewards);
      },
      error =>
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
    // Taps are ignored while the window cannot be interacted with.
    if (!m_uiWindow.IsInteractable)
    {
      return;
    }

    if (m_state == LevelUpState.TapToContinue)
    {
      // If BackToHome returns false, the game mode bar is set up instead.
      if (!ScreenGameModeBar.instance.BackToHome())
      {
        ScreenGameModeBar.instance.SetupGameModeBar();
      }

      // Setting the state to Null makes the next SetupLevelUp capture fresh starting values.
      m_state = LevelUpState.Null;
    }
  }

  #endregion
}
