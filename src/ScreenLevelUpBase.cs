/*
 * Holds the shared UI references, counters and virtual hooks for the XP and league count-up
 * screens, which drive the state machine themselves. OnEnable sets the purple background, hides
 * the continue label and calls SetupLevelUp. ScreenDisable hides the background and rewinds the
 * pop-in tween so the next showing starts from zero scale.
 */
using UnityEngine;

public class ScreenLevelUpBase : ScreenMain
{
  /// <summary>
  /// Null means no showing is in progress, and SetupLevelUp captures fresh starting values only in
  /// that state.
  /// </summary>
  internal LevelUpState m_state;

  [Header("Elements:")]
  public TweenScale m_containerTween;
  public Transform m_levelUpContainer;
  public Transform m_xpCountContainer;
  public Transform m_xpMessageContainer;
  public UIPortrait m_uiPortrait;

  [Header("Labels:")]
  public UILabel m_titleLabel;
  public UILabel m_continueLabel;
  public UILabel m_levelLabel;
  public UILabel m_xpBoostLabel;
  public UILabel m_xpAmountLabel;
  public UILabel m_xpEarnedAmountLabel;
  public UILabel m_xpMessageLabel;
  public UISprite m_xpBarFill;

  [Header("Sets:")]
  public Transform m_setXPEarned;
  public Transform m_setMessage;
  public Transform m_FX;

  /// <summary>
  /// Amount earned for the whole showing, fixed at setup and used to compute what is left to count.
  /// </summary>
  protected int m_totalEarnedXP;
  /// <summary>
  /// Start of the current level, which ScreenLevelUp subtracts for its within-level labels.
  /// </summary>
  protected int m_currLevelXp;
  protected int m_nextLevelXp;
  /// <summary>
  /// Value counting started from. Together with the total, it gives the remaining amount.
  /// </summary>
  protected int m_oldXp;

  protected float m_tgtXp;
  /// <summary>
  /// Kept as a float so per-frame interpolation can advance by fractions. It is truncated for the
  /// labels and for the end check.
  /// </summary>
  protected float m_curXp;
  protected float m_exitStateTimer;

  protected bool m_newLevelUp;

  #region OVERRIDE METHODS

  public virtual void SetupEarnedXP(int earnedXP = 0) { }

  public virtual void SetupLevelUp() { }

  protected override void OnEnable()
  {
    base.OnEnable();

    ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);

    NGUITools.SetActive(m_continueLabel.gameObject, false);

    SetupLevelUp();
  }

  internal override void ScreenEnable()
  {
    base.ScreenEnable();
  }

  internal override void ScreenDisable()
  {
    base.ScreenDisable();

    ScreenBackground.instance.HideBackground();

    // Rewinds the tween so the next PlayForward grows the container from the start again.
    m_containerTween.ResetToBeginning();
    m_containerTween.enabled = false;
  }

  protected virtual void EnterLevelUpState(LevelUpState newState) { }

  protected virtual void Update() { }

  public virtual void SendLevelToServer() { }

  #endregion

  #region UI METHODS

  public virtual void OnPressContinue() { }

  #endregion
}
