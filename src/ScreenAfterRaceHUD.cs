/*
 * Plays a localized finish banner with two scale tweens and an alpha tween, then after 1.5 seconds
 * hides the banner and closes its own screen through ScreenManager. InitScreen publishes the
 * static instance, and Awake switches the label and tweens off so nothing shows until
 * ActivateFinishMsg is called.
 */
using UnityEngine;

public class ScreenAfterRaceHUD : ScreenBase
{ 
	internal static	ScreenAfterRaceHUD	instance	{ get; private set; }

	public UILabel		finishMsg;

	public TweenScale	finishMsgAnim;
	public TweenScale	finishMsgAnim2;
	public TweenAlpha	finishMsgAlphaAnim;

    #region Unity callback methods




    #endregion Unity callback methods

    #region Public methods

    public override void InitScreen()
    {
        instance = this;
    }

	void Awake()
	{
        DeactivateFinishMsg();
	}

	public void ActivateFinishMsg()
	{
		finishMsg.enabled = true;

		finishMsgAlphaAnim.enabled = true;
		// Rewinding before PlayForward makes a second activation restart each tween from its first
		// frame instead of from where it stopped.
		finishMsgAlphaAnim.ResetToBeginning();
		finishMsgAlphaAnim.PlayForward();
		
		finishMsgAnim.enabled = true;
		finishMsgAnim.ResetToBeginning();
		finishMsgAnim.PlayForward();
		
		finishMsgAnim2.enabled = true;
		finishMsgAnim2.ResetToBeginning();
		finishMsgAnim2.PlayForward();
		
		finishMsg.text = Localization.Get("Grid_Finish", true);

		// Invoke finds both methods by their string names, so renaming either method silently
		// stops the delayed hide or close.
		Invoke("DeactivateFinishMsg", 1.5f);
		Invoke("DeactivateScreen", 1.5f);
	}
	
	void DeactivateFinishMsg()
	{
		finishMsg.enabled = false;
		finishMsgAnim.enabled = false;
		finishMsgAnim2.enabled = false;
		finishMsgAlphaAnim.enabled = false;
	}

	void DeactivateScreen()
	{
		ScreenManager.CloseScreen(typeof(ScreenAfterRaceHUD));
	}

    #endregion Public methods

    #region Private methods



    #endregion Private methods
}
