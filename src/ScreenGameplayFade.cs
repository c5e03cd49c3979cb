/*
 * Drives a full-screen sprite's alpha through a small phase machine: FadeOut opens the screen and
 * ramps alpha along fadeOutCurve, FadeIn ramps it along fadeInCurve, and Update advances whichever
 * fade is running by frame time. When normalized time reaches 1 the stored callback runs, then the
 * phase moves to the target phase unless the callback already started another fade. Entering
 * Invisible closes the screen through ScreenManager. EnterPhase calls LeavePhase first, which
 * snaps alpha to the end value of the fade being left.
 */
using UnityEngine;

internal class ScreenGameplayFade : ScreenBase
{ 
	internal static	ScreenGameplayFade	instance;


	public delegate void FadeComplete();

	enum FadePhase
	{
		Invisible,
		FadeIn,
		Visible,
		FadeOut
	}

	public UISprite m_background;

	private FadeComplete	callback;

	private float animAmount	= 0.0f;
	private float fadeTime		= 0.0f;
	public	AnimationCurve	fadeInCurve;
	public	AnimationCurve	fadeOutCurve;
	
	
	private FadePhase currPhase;
	private FadePhase tgtPhase;


	void Start()
	{
		NGUITools.UpdateWidgetCollider(m_background.gameObject);
	}

	public void FadeOut(float fadeTime, FadeComplete callback, bool toInvisible = false)
	{
		EnterPhase(FadePhase.FadeOut);
		// Clamped to at least 0.01 seconds because Update divides by it, so a request of 0
		// finishes on the first frame longer than 0.01 s.
		this.fadeTime = Mathf.Max(0.01f,fadeTime);
		this.callback = callback;
		// With toInvisible false the fade-out ends in Visible, which leaves the screen open and
		// fully covered; true closes it.
		this.tgtPhase = toInvisible ? FadePhase.Invisible : FadePhase.Visible;
	}
	
	public void FadeIn(float fadeTime, FadeComplete callback = null)
	{
		EnterPhase(FadePhase.FadeIn);
		this.fadeTime = Mathf.Max(0.01f,fadeTime);
		this.callback = callback;
		// A fade-in always ends in Invisible, which closes the screen.
		this.tgtPhase = FadePhase.Invisible;
	}
	
	void Update()
	{
		switch(currPhase)
		{
			case FadePhase.FadeIn:
				animAmount			+= Time.deltaTime;
				float fadeInTime	= animAmount / fadeTime;
				
				m_background.alpha = fadeInCurve.Evaluate(fadeInTime);
				
				if(fadeInTime >= 1.0f)
				{
					if(callback != null)	callback();
					// Skipped if the callback itself started another fade, so the new fade is not
					// replaced by tgtPhase.
					if(currPhase == FadePhase.FadeIn)	EnterPhase(tgtPhase);
				}
				break;
				
			case FadePhase.FadeOut:
			
				animAmount			+= Time.deltaTime;
				float fadeOutTime	= animAmount / fadeTime;
		
				m_background.alpha = fadeOutCurve.Evaluate(fadeOutTime);
				
				if(fadeOutTime >= 1.0f)
				{
					if(callback != null)	callback();
                    if(currPhase == FadePhase.FadeOut)	EnterPhase(tgtPhase);
				}
				break;
		}
	}

	
	private void EnterPhase(FadePhase nextPhase)
	{
		LeavePhase(nextPhase);
		
		currPhase = nextPhase;
		
		switch(currPhase)
		{
			case FadePhase.FadeOut:
				ScreenManager.OpenScreen(typeof(ScreenGameplayFade));
				animAmount		= 0.0f;
				m_background.alpha	= 0.0f;
				fadeTime		= Mathf.Max(0.01f,fadeTime);
				break;
				
			case FadePhase.FadeIn:
				animAmount			= 0.0f;
				m_background.alpha		= 1.0f;
				fadeTime			= Mathf.Max(0.01f,fadeTime);
				break;
				
			case FadePhase.Invisible:
				ScreenManager.CloseScreen(typeof(ScreenGameplayFade));
				break;
		}
	}
	
	/// <summary>
	/// Sets alpha to the end value of the fade being left: 1 after a fade-out and 0 after a
	/// fade-in.
	/// </summary>
	private void LeavePhase(FadePhase nextPhase)
	{
		switch(currPhase)
		{
			case FadePhase.FadeOut:
				animAmount		= 0.0f;
				m_background.alpha	= 1.0f;
				break;
				
			case FadePhase.FadeIn:
				animAmount			= 0.0f;
				m_background.alpha		= 0.0f;
				break;
		}
	}

    #region Public methods

    public override void InitScreen()
    {
        instance = this;
    }

    #endregion Public methods
}
